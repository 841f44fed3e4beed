/*
 * Applies optional CSS settings during Page_Load to an explorer tree and a bottom filter pane
 * defined in the markup. PanelCssClass is appended to the classes of both panes, and
 * TreeIconCssClass is exposed to client script as a data-treeiconclass attribute on the tree.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.UserControls
{
    public partial class WebUserControl1 : System.Web.UI.UserControl
    {
        public string PanelCssClass { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Makes sure the child controls exist before the tree is looked up by ID.
            this.EnsureChildControls();
            if (!String.IsNullOrEmpty(PanelCssClass))
            {
                HtmlGenericControl appstudioexplorer = this.getExplorerTree();
                // Static mode makes the tree render with its server ID unchanged, but only when
                // PanelCssClass is set.
                appstudioexplorer.ClientIDMode = ClientIDMode.Static;
                String appstudioexplorerClass = appstudioexplorer.Attributes["class"];
                appstudioexplorer.Attributes["class"] = appstudioexplorerClass + " " + PanelCssClass;
                HtmlGenericControl pnlBottomFilterMenu = this.getBottomPanel();
                addClass(pnlBottomFilterMenu, PanelCssClass);
            }

            if (!string.IsNullOrEmpty(TreeIconCssClass))
            {
                getExplorerTree().Attributes["data-treeiconclass"] = TreeIconCssClass;
            }
        }

        public string TreeIconCssClass { get; set; }

        private void addClass(HtmlGenericControl control, String cssClass)
        {
            String controlClass = control.Attributes["class"];
            control.Attributes["class"] = controlClass + " " + cssClass;
        }

        private HtmlGenericControl getBottomPanel()
        {
            return BottomFilterMenuPane;
        }

        private HtmlGenericControl getExplorerTree()
        {
            // Walks AppStudioPC, then AppStudioNavigationPane, then AppStudioTree by ID. If any of
            // them is not found, FindControl returns null and the next chained call throws.
            return (HtmlGenericControl)this.FindControl("AppStudioPC").FindControl("AppStudioNavigationPane").FindControl("AppStudioTree");
        }
    }
}
