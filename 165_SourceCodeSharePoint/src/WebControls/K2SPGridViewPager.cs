/*
 * Draws a paging bar for the attached GridView whose four arrow links all post back to this
 * control. Each link uses GetPostBackEventReference with a command string, and RaisePostBackEvent
 * maps that string to the matching OnClick method. Whether a link is shown depends on the grid's
 * PageIndex and PageCount. TotalPages, which is kept in view state, only decides whether the Last
 * link is drawn and which index OnClickLast jumps to. The whole bar is left out when neither
 * Previous nor Next applies.
 */
using System;
using Microsoft.SharePoint.WebControls;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using Microsoft.SharePoint.Security;

namespace SourceCode.SharePoint.WebControls
{
    public class K2SPGridViewPager : SPGridViewPager, IPostBackEventHandler
    {
        private static readonly string FirstPageCommand = "firstpage";
        private static readonly string PreviousPageCommand = "previouspage";
        private static readonly string NextPageCommand = "nextpage";
        private static readonly string LastPageCommand = "lastpage";
        /// <summary>
        /// Until TotalPages is set to a positive value, the Last link is not drawn.
        /// </summary>
        private int _totalPages = -1;

        public int TotalPages
        {
            get
            {
                if (ViewState["TotalPages"] != null)
                    _totalPages = int.Parse(ViewState["TotalPages"].ToString());
                return _totalPages;
            }
            set
            {
                ViewState["TotalPages"] = value;
                _totalPages = value;
            }
        }
        public event EventHandler ClickFirst;
        public event EventHandler ClickLast;

        /// <summary>
        /// Raises the <see cref="E:ClickFirst"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClickFirst(EventArgs args)
        {
            // Unlike K2GridViewPager, this resets the index on any GridView, not only a
            // K2GridView.
            if (GridViewControl != null)
                ((GridView)GridViewControl).PageIndex = 0;

            if (this.ClickFirst != null)
                ClickFirst(this, args);
        }
        /// <summary>
        /// Raises the <see cref="E:ClickLast"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClickLast(EventArgs args)
        {
            if (GridViewControl != null)
                ((GridView)GridViewControl).PageIndex = TotalPages - 1;

            if (this.ClickLast != null)
                ClickLast(this, args);
        }
        protected override void Render(HtmlTextWriter output)
        {
            if (GridViewControl != null)
            {
                // Both flags are false only on a single page. For example, PageIndex 0 with
                // PageCount 1 writes nothing.
                if (this.PreviousPageLinkIsEnabled || this.NextPageLinkIsEnabled)
                {
                    output.Write("<TABLE width='100%' border='0' cellpadding='0' cellspacing='0' class='ms-bottompaging'>");
                    output.Write("<TR><TD class='ms-bottompagingline1'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                    output.Write("<TR><TD class='ms-bottompagingline2'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                    output.Write("<TR><TD align=center Class='ms-vb' id='bottomPagingCellWPQ2'>");
                    output.Write("<table><tr><td>");

                    // First shares Previous's enabled state. The command strings become the
                    // postback arguments that RaisePostBackEvent later compares.
                    RenderImage(output, this.PreviousPageLinkIsEnabled, FirstPageCommand, "/_layouts/images/k2/FirstPageArrow.gif", "First Page");
                    RenderImage(output, this.PreviousPageLinkIsEnabled, PreviousPageCommand, "/_layouts/images/k2/PrevArrow.gif", "Previous Page");

                    output.Write("</td><td nowrap class='ms-paging'>");
                    // Shows a one-based page number: grid PageIndex 2 with PageCount 5 gives "Page
                    // 3 of 5".
                    output.Write(string.Format("Page&nbsp;{0}&nbsp;of&nbsp;{1}", (((GridView)GridViewControl).PageIndex + 1).ToString(), ((GridView)GridViewControl).PageCount.ToString()));
                    output.Write("</td><td>");

                    RenderImage(output,
                        this.NextPageLinkIsEnabled,
                        NextPageCommand,
                        "/_layouts/images/k2/NextArrow.gif", "Next Page");
                    // Last is drawn only when TotalPages > 0, and it is shown or hidden together
                    // with Next.
                    if (TotalPages > 0)
                    {
                        RenderImage(output,
                            this.NextPageLinkIsEnabled,
                            LastPageCommand,
                            "/_layouts/images/k2/LastPageArrow.gif", "Last Page");
                    }
                    output.Write("</td></tr></table></TD></TR>");
                    output.Write("<TR><TD class='ms-bottompagingline3'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                    output.Write("</TABLE>");
                }
            }
        }
        private bool PreviousPageLinkIsEnabled
        {
            get
            {
                // True once the grid is past its first page, that is, when PageIndex > 0.
                return ((GridViewControl != null) && (((GridView)GridViewControl).PageIndex > 0) ? true : false);
            }
        }
        private bool NextPageLinkIsEnabled
        {
            get
            {
                // True while the grid is before its last page. With PageCount 3, index 1 gives
                // true and index 2 gives false.
                return ((GridViewControl != null) && (((GridView)GridViewControl).PageIndex < (((GridView)GridViewControl).PageCount - 1)) ? true : false);
            }
        }
        private void RenderImage(HtmlTextWriter output, bool isEnabled, string postbackEventArgument, string enabledImageUrl, string toolTip)
        {
            output.Write("<a href=\"#\" ");
            if (!isEnabled)
            {
                output.Write("style=\"visibility:hidden\" ");
            }
            output.Write("onclick=\"");
            // ASP.NET builds a __doPostBack call that targets this control's UniqueID with the
            // argument. The page then routes it to this control's IPostBackEventHandler
            // implementation below.
            output.Write(Page.ClientScript.GetPostBackEventReference(this, postbackEventArgument));
            output.Write("; return false;\">");
            output.Write("<img src=\"");
            output.Write(enabledImageUrl);
            output.Write("\" border=\"0\" alt=\"");
            output.Write(toolTip);
            output.Write("\"/>");
            output.Write("</a>");
        }

        #region IPostBackEventHandler Members

        /// <summary>
        /// Raises postback events that are sent from the client to the ASP.NET control, based on the information passed in by the eventArgument parameter.
        /// </summary>
        /// <param name="eventArgument">An optional argument to the event.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="eventArgument"/> is null</exception>
        [SharePointPermission(SecurityAction.Demand, ObjectModel = true)]
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            // A null argument throws. Matching is case-insensitive through the invariant culture,
            // and the four commands map one-to-one onto the OnClick methods.
            if (eventArgument == null) { throw new ArgumentNullException("eventArgument"); }
            EventArgs e = new EventArgs();
            if (eventArgument.ToLower(CultureInfo.InvariantCulture).Equals(FirstPageCommand))
            {
                this.OnClickFirst(e);
            }
            if (eventArgument.ToLower(CultureInfo.InvariantCulture).Equals(NextPageCommand))
            {
                this.OnClickNext(e);
            }
            if (eventArgument.ToLower(CultureInfo.InvariantCulture).Equals(PreviousPageCommand))
            {
                this.OnClickPrevious(e);
            }

            if (eventArgument.ToLower(CultureInfo.InvariantCulture).Equals(LastPageCommand))
            {
                this.OnClickLast(e);
            }
        }

        #endregion
    }
}
