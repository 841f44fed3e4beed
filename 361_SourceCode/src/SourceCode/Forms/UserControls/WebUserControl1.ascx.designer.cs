namespace SourceCode.Forms.UserControls
{
    public partial class WebUserControl1
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NavigationPanel;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AppStudioPC;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AppStudioSearchPane;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AppStudioSearchFormPanel;

        protected global::SourceCode.Forms.Web.Controls.SearchBox SearchText;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AppStudioNavigationPane;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AppStudioTree;

        protected global::SourceCode.Forms.Web.Controls.Grid AppStudioSearchGrid;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl BottomFilterMenuPane;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl BottomFilterMenuPanel;

        protected global::System.Web.UI.HtmlControls.HtmlAnchor AppStudioFilterMenu;
    }
}
