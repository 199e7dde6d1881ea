// Stand-in for AjaxControlToolkit (not served on NuGet): TabContainer, TabPanel and AutoCompleteExtender,
// with only the members that the site uses. A tab header click posts back and raises ActiveTabChanged;
// every panel is rendered (those not active hidden) so that their fields still post.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    [ParseChildren(false)]
    public class TabContainer : WebControl, IPostBackEventHandler
    {
        public event EventHandler ActiveTabChanged;

        public TabContainer() : base(HtmlTextWriterTag.Div)
        {
        }

        public List<TabPanel> Tabs
        {
            get
            {
                List<TabPanel> mTabs = new List<TabPanel>();

                foreach (Control mC in Controls)
                {
                    if (mC is TabPanel) mTabs.Add((TabPanel)mC);
                }

                return mTabs;
            }
        }

        public int ActiveTabIndex
        {
            get { return ViewState["ActiveTabIndex"] == null ? 0 : (int)ViewState["ActiveTabIndex"]; }
            set { ViewState["ActiveTabIndex"] = value; }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            ActiveTabIndex = System.Convert.ToInt32(eventArgument);

            if (ActiveTabChanged != null) ActiveTabChanged(this, EventArgs.Empty);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<TabPanel> mTabs = Tabs;

            writer.Write("<div>");

            for (int i = 0; i < mTabs.Count; i++)
            {
                // In this stub every header click posts back and raises ActiveTabChanged, unlike
                // AjaxControlToolkit, which switches tabs in the browser and posts back only when
                // AutoPostBack is set.
                writer.Write((i > 0 ? " | " : "") + "<a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString(), true) + "\"" +
                    (i == ActiveTabIndex ? " style=\"font-weight: bold\"" : "") + ">" + mTabs[i].HeaderText + "</a>");
            }

            writer.Write("</div>");

            for (int i = 0; i < mTabs.Count; i++)
            {
                mTabs[i].Style["display"] = i == ActiveTabIndex ? "block" : "none";
                mTabs[i].RenderControl(writer);
            }
        }
    }

    [ParseChildren(false)]
    public class TabPanel : WebControl
    {
        public TabPanel() : base(HtmlTextWriterTag.Div)
        {
        }

        public string HeaderText { get; set; }
    }

    public class AutoCompleteExtender : Control
    {
        public string TargetControlID { get; set; }

        public string ServiceMethod { get; set; }

        public int MinimumPrefixLength { get; set; }

        public int CompletionSetCount { get; set; }

        // Posts the typed prefix to the page method and offers its answer in a datalist under the text box
        protected override void Render(HtmlTextWriter writer)
        {
            string mBox = NamingContainer.FindControl(TargetControlID).ClientID;
            string mList = ClientID + "_list";

            // This stub sends a request on every input event, unlike AjaxControlToolkit, which
            // waits CompletionInterval before asking.
            writer.Write("<datalist id=\"" + mList + "\"></datalist><script type=\"text/javascript\">(function () {" +
                "var box = document.getElementById('" + mBox + "'); box.setAttribute('list', '" + mList + "');" +
                "box.addEventListener('input', function () { if (box.value.length < " + MinimumPrefixLength + ") return;" +
                "var x = new XMLHttpRequest(); x.open('POST', location.pathname + '/" + ServiceMethod + "');" +
                "x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');" +
                "x.onload = function () { var l = document.getElementById('" + mList + "'); l.innerHTML = '';" +
                "JSON.parse(x.responseText).d.forEach(function (s) { var o = document.createElement('option'); o.value = s; l.appendChild(o); }); };" +
                "x.send(JSON.stringify({ prefixText: box.value, count: " + CompletionSetCount + ", contextKey: '' })); }); })();</script>");
        }
    }
}
