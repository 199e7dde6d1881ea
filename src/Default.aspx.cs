using System;
using System.Configuration;

namespace project2016
{
    /// <summary>
    /// The start - the session gets the connection string and the jurisdiction, then the registration form opens
    /// </summary>
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Session["connectionString"] = ConfigurationManager.ConnectionStrings["connectionString"].ConnectionString;
            Session["JurisdictionName"] = ConfigurationManager.AppSettings["JurisdictionName"].ToString();

            Response.Redirect("~/users/UpdateUser.aspx");
        }
    }
}
