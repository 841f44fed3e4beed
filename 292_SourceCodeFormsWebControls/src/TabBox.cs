/*
 * Renders a tab box as a div whose classes reflect tab position, an optional header, CssClass and
 * behaviour, then places the child controls inside it. Children that are Tabs render as the tab
 * strip and the rest as content. The order of tab strip, header and content depends on AlignTabs
 * and on whether HeaderText is set.
 */
using System;
using System.Web.UI;
using System.Web;

namespace SourceCode.Forms.Web.Controls
{
    [ToolboxData(@"<{0}:TabBox runat=server></{0}:TabBox>")]
    public class TabBox : Control
    {
        public TabBox() { }
        public TabBox(string id)
        {
            this.ID = id;
        }

        private TabAlignment _aligntabs;
        public TabAlignment AlignTabs
        {
            get { return _aligntabs; }
            set { _aligntabs = value; }
        }

        private Behaviors _behavior;
        public Behaviors Behavior
        {
            get { return this._behavior; }
            set { this._behavior = value; }
        }

        public string HeaderText
        {
            get;
            set;
        }

        public string CssClass
        {
            get;
            set;
        }

        public bool CssHidden
        {
            get;
            set;
        }

        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            // open tabbox
            writer.Write("<div class=\"tab-box");
            // Any alignment other than top is marked " tabs-bottom".
            writer.Write(this.AlignTabs == TabAlignment.top ? " tabs-top" : " tabs-bottom");
            if (!string.IsNullOrEmpty(this.CssClass))
            {
                writer.Write(" " + this.CssClass);
            }
            if (!string.IsNullOrEmpty(this.HeaderText))
            {
                writer.Write(" with-header");
            }
            // Only Fullsize adds a class; other behaviours add nothing.
            if (this.Behavior == Behaviors.Fullsize)
            {
                writer.Write(" full");
            }
            // Closes the class attribute, then adds an id when ID is not empty.
            writer.Write(string.Format("\"{0}", this.ID != string.Empty ? string.Format(" id=\"{0}\"", this.ID) : string.Empty));
            if (this.CssHidden)
            {
                writer.Write("style=\"display: none\"");
            }
            writer.Write(">");

            #region renderer header text
            // && binds tighter than ||, so this branch covers top without a header and bottom with
            // or without one. It writes the header (possible only for bottom), then every Tabs
            // child, then every other child, keeping each group in its original order.
            if (this.AlignTabs == TabAlignment.top && String.IsNullOrEmpty(this.HeaderText) || this.AlignTabs == TabAlignment.bottom)
            {
                #region header | tabs | content
                if (!String.IsNullOrEmpty(this.HeaderText))
                {
                    writer.Write("<div class=\"tab-box-header\"><div class=\"tab-box-header-l\"></div><div class=\"tab-box-header-c\"><div class=\"tab-box-header-wrapper\">" + HttpUtility.HtmlEncode(this.HeaderText) + "</div></div><div class=\"tab-box-header-r\"></div></div>");
                }

                foreach (Control ctrl in this.Controls)
                {
                    if (ctrl is Tabs)
                        ctrl.RenderControl(writer);
                }

                foreach (Control ctrl in this.Controls)
                {
                    if (!(ctrl is Tabs))
                        ctrl.RenderControl(writer);
                }

                #endregion
            }
            else if (this.AlignTabs == TabAlignment.top && !String.IsNullOrEmpty(this.HeaderText))
            {
                #region tabs | header | content

                // Top with a header puts the tab strip above the header and the content below it.
                foreach (Control ctrl in this.Controls)
                {
                    if (ctrl is Tabs)
                        ctrl.RenderControl(writer);
                }

                writer.Write("<div class=\"tab-box-header\"><div class=\"tab-box-header-l\"></div><div class=\"tab-box-header-c\"><div class=\"tab-box-header-wrapper\">" + HttpUtility.HtmlEncode(this.HeaderText) + "</div></div><div class=\"tab-box-header-r\"></div></div>");

                foreach (Control ctrl in this.Controls)
                {
                    if (!(ctrl is Tabs))
                        ctrl.RenderControl(writer);
                }
                #endregion
            }
            else
            {
                // Any other alignment value renders the children in their own order, with no
                // header.
                RenderChildren(writer);
            }
            #endregion

            // close tabbox
            writer.Write("</div>");
        }
    }
}
