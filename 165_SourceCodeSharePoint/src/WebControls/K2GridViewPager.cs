/*
 * Draws a paging bar for the attached grid as an HTML table with first, previous, next and last
 * arrow links. Each link's onclick either calls the client function K2ClientGridPage with the grid
 * parent's client ID and a zero-based page index, when AllowCallBacks is set, or calls
 * __doPostBack to the grid's ID with a one-based 'Page$n' argument. The current page comes from
 * PageIndex, which the host must set before Render, and the page limit comes from TotalPages,
 * which is kept in view state. The control also handles postbacks of the firstpage, previouspage,
 * nextpage and lastpage commands, though the links it renders do not send those commands.
 */
using System;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;

namespace SourceCode.SharePoint.WebControls
{
    public class K2GridViewPager : SPGridViewPager, IPostBackEventHandler
    {
        private const string FirstPageCommand = "firstpage";
        private const string PreviousPageCommand = "previouspage";
        private const string NextPageCommand = "nextpage";
        private const string LastPageCommand = "lastpage";
        /// <summary>
        /// -1 means no page total has been set. With this value TotalPages &gt; 0 is false, so the
        /// Last link is not drawn, and PageIndex + 1 &lt; -1 is false, so Next is hidden.
        /// </summary>
        private int _totalPages = -1;
        private int _pageIndex;

        public int TotalPages
        {
            get
            {
                // The getter reads view state again on every call, so a value set on an earlier
                // request survives a postback and overrides the field.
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
        /// <summary>
        /// This is a plain zero-based field that is not kept in view state, so it reads 0 on each
        /// request until the host assigns it.
        /// </summary>
        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                _pageIndex = value;
            }
        }
        /// <summary>
        /// Whether to use AJAX based client CallBacks or Page Refresh
        /// </summary>
        public bool AllowCallBacks { get; set; }

        public event EventHandler ClickFirst;
        public event EventHandler ClickLast;

        /// <summary>
        /// Raises the <see cref="E:ClickFirst"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClickFirst(EventArgs args)
        {
            // The index is reset only when the grid is a K2GridView, and this happens before
            // handlers run, so they see page 0.
            if (GridViewControl != null && GridViewControl is K2GridView)
                ((K2GridView)GridViewControl).PageIndex = 0;

            if (this.ClickFirst != null)
                ClickFirst(this, args);
        }
        /// <summary>
        /// Raises the <see cref="E:ClickLast"/> event.
        /// </summary>
        /// <param name="args">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnClickLast(EventArgs args)
        {
            if (GridViewControl != null && GridViewControl is K2GridView)
            {
                K2GridView gridView = (K2GridView)GridViewControl;
                // This uses the grid's own TotalPages, not the pager's. With 5 pages the index
                // becomes 4.
                gridView.PageIndex = gridView.TotalPages - 1;
            }

            if (this.ClickLast != null)
                ClickLast(this, args);
        }
        protected override void Render(HtmlTextWriter output)
        {
            // Nothing at all is written when no grid is attached.
            if (GridViewControl != null)
            {
                output.Write("<TABLE width='100%' border='0' cellpadding='0' cellspacing='0' class='ms-bottompaging'>");
                output.Write("<TR><TD class='ms-bottompagingline1'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                output.Write("<TR><TD class='ms-bottompagingline2'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                output.Write("<TR><TD align=center Class='ms-vb' id='bottomPagingCellWPQ2'>");
                output.Write("<table><tr><td>");

                // The two modes number pages differently. With PageIndex 2, the callback Previous
                // link passes 1, which is zero-based, while the postback Previous link passes
                // 'Page$2', which is one-based and points to the same page.
                if (AllowCallBacks)
                {
                    String sender = GridViewControl.Parent.ClientID;
                    // First and Previous get visibility:hidden when PageIndex < 1, so they still
                    // take up their space and the bar's layout does not shift.
                    RenderImage(output, (PageIndex >= 1), "K2ClientGridPage('" + sender + "', 0)", "/_layouts/images/k2/FirstPageArrow.gif", "First Page");
                    RenderImage(output, (PageIndex >= 1), "K2ClientGridPage('" + sender + "' , " + (PageIndex - 1).ToString() + ")", "/_layouts/images/k2/PrevArrow.gif", "Previous Page");
                }
                else
                {
                    RenderImage(output, (PageIndex >= 1), "__doPostBack('" + GridViewId + "','Page$1')", "/_layouts/images/k2/FirstPageArrow.gif", "First Page");
                    RenderImage(output, (PageIndex >= 1), "__doPostBack('" + GridViewId + "','Page$" + (PageIndex).ToString() + "')", "/_layouts/images/k2/PrevArrow.gif", "Previous Page");
                }

                output.Write("</td><td nowrap class='ms-paging'>");
                // The label uses the grid's PageCount, while link visibility uses TotalPages. For
                // example, PageIndex 0 with PageCount 3 shows "Page 1 of 3".
                output.Write(string.Format("Page&nbsp;{0}&nbsp;of&nbsp;{1}", (PageIndex + 1).ToString(), GridViewControl.PageCount.ToString()));
                output.Write("</td><td>");

                if (AllowCallBacks)
                {
                    string sender = GridViewControl.Parent.ClientID;
                    // Next shows only when PageIndex + 1 < TotalPages. With TotalPages 3, index 1
                    // shows it (2 < 3), but index 2 hides it.
                    RenderImage(output, (PageIndex + 1 < TotalPages), "K2ClientGridPage('" + sender + "', " + (PageIndex + 1).ToString() + ")", "/_layouts/images/k2/NextArrow.gif", "Next Page");

                    if (TotalPages > 0)
                    {
                        // The target casts the grid to K2GridView, so in this branch the grid must
                        // be one or the cast throws.
                        RenderImage(output, (PageIndex + 1 < TotalPages), "K2ClientGridPage('" + sender + "', " + (((K2GridView)GridViewControl).TotalPages - 1) + ")", "/_layouts/images/k2/LastPageArrow.gif", "Last Page");
                    }
                }
                else
                {
                    // This is a one-based argument: PageIndex 1 gives 'Page$3', which is the third
                    // page. The Last link below passes 'Page$' plus the grid's TotalPages, which
                    // is also one-based, while the cast needs the grid to be a K2GridView.
                    RenderImage(output, (PageIndex + 1 < TotalPages), "__doPostBack('" + GridViewId + "','Page$" + (PageIndex + 2).ToString() + "')", "/_layouts/images/k2/NextArrow.gif", "Next Page");

                    if (TotalPages > 0)
                    {
                        RenderImage(output, (PageIndex + 1 < TotalPages), "__doPostBack('" + GridViewId + "','Page$" + (((K2GridView)GridViewControl).TotalPages) + "')", "/_layouts/images/k2/LastPageArrow.gif", "Last Page");
                    }
                }
                output.Write("</td></tr></table></TD></TR>");
                output.Write("<TR><TD class='ms-bottompagingline3'><IMG SRC='/_layouts/images/blank.gif' width='1' height='1' alt=''></TD></TR>");
                output.Write("</TABLE>");
            }
        }

        /// <summary>
        /// The trailing "return false" in onclick stops the browser from following href="#" after
        /// the script runs.
        /// </summary>
        private void RenderImage(HtmlTextWriter output, bool isEnabled, string postbackEventArgument, string enabledImageUrl, string toolTip)
        {
            output.Write("<a href=\"#\" ");
            if (!isEnabled)
            {
                output.Write("style=\"visibility:hidden\" ");
            }
            output.Write("onclick=\"");
            output.Write(postbackEventArgument);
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
            // Matching lowercases the argument with the invariant culture, so "FirstPage" and
            // "firstpage" both work. The commands are distinct, so at most one of the separate
            // checks below fires.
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
