/*
 * Builds a registration PDF for the alarm number stored in session and shows it in a tab page.
 * Page_Load sends the user away when no alarm number is stored. It reads the template name and a
 * note from app settings, gets a file name and save path from myReports, and has it render the
 * form with the session connection string. A non-empty result points the viewer at the PDF under
 * ../PDFs.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using project2016;
using myReportLocation;
using System.Data.SqlClient;

public class RegForm_RegFormPreview : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.HyperLink aMain;
    protected System.Web.UI.WebControls.HyperLink aUser;
    protected System.Web.UI.WebControls.Label lblNote;
    protected C1.Web.UI.Controls.C1MultiPage.C1PageView ReportView;
    protected C1.Web.UI.Controls.C1MultiPage.C1MultiPage C1MultiPage1;

    protected void Page_Load(object sender, System.EventArgs e)
    {

        //check var
        if ((Session["AlarmNo"] == null) || (Session["AlarmNo"].Equals("")))
        {
            // The redirect sits before the try, so the thread abort that Response.Redirect raises
            // to end the response is not caught and written out as an error.
            Response.Redirect("../users/Default.aspx");
        }

        try
        {
            //read the saved session
            string alarmNo = Session["AlarmNo"].ToString();

            //for AR form
            string licType = "AR";

            //init class
            myReports reports = new myReports();

            //path of the xml
            string xmlFileLocation = Server.MapPath("../RegForm/RegFormTemplates.xml");
            string fileTemplate = System.Configuration.ConfigurationManager.AppSettings["DefaultARRegFormName"].ToString();
            string notes = System.Configuration.ConfigurationManager.AppSettings["NoteAfterRegistering"].ToString();
            lblNote.Text = notes;

            //generate the form
            string webConfigFile = Server.MapPath("../web.config");
            string filename = reports.getFileName(alarmNo);
            string savefilename = reports.getPDFPath(webConfigFile, filename);
            // A missing connectionString session entry throws here and is handled by the catch
            // below.
            string filecreated = reports.RegistrationForm(alarmNo, licType, savefilename, Session["connectionString"].ToString(), xmlFileLocation, fileTemplate);

            // An empty return means no file was made, and the viewer keeps its current URL.
            if (!filecreated.Equals(""))
            {
                //fire the link
                string openpdfhttp = "../PDFs/" + filename + ".pdf";
                ReportView.ContentUrl = openpdfhttp;
            }
        }
        catch (Exception er)
        {
            // Any failure, such as a missing app setting, replaces the page with the message, and
            // Response.End stops the rest of the page from rendering.
            Response.Write("Error = " + er.Message);
            Response.End();
        }

    }

}
