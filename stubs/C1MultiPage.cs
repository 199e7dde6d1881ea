// Stand-in for ComponentOne's C1MultiPage (not served on NuGet): a C1MultiPage holds C1PageView
// children, and a C1PageView shows its ContentUrl in an iframe. Only the members that the site uses.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace C1.Web.UI.Controls.C1MultiPage
{
    [ParseChildren(false)]
    public class C1MultiPage : WebControl
    {
        public C1MultiPage() : base(HtmlTextWriterTag.Div)
        {
        }
    }

    public class C1PageView : WebControl
    {
        public C1PageView() : base(HtmlTextWriterTag.Div)
        {
        }

        public string ContentUrl { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(ContentUrl))
            {
                writer.Write("<iframe src=\"" + ContentUrl + "\" width=\"100%\" height=\"800\"></iframe>");
            }
        }
    }
}
