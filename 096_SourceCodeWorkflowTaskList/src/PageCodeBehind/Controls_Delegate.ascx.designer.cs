namespace SourceCode.Workflow.TaskList.PageCodeBehind
{
    public partial class Controls_Delegate
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl BodyID_DelegateAssignment;
        protected System.Web.UI.HtmlControls.HtmlGenericControl sectionFeedback;
        protected System.Web.UI.HtmlControls.HtmlGenericControl UnderMe;
        protected System.Web.UI.HtmlControls.HtmlGenericControl InnerHTML;
        protected SourceCode.Workflow.TaskList.Modal.WebModalWindowHelper helper;
        protected Controls_userPicker userPicker1;
        protected System.Web.UI.WebControls.Button btnStart;
        protected System.Web.UI.WebControls.Label ErrorMessage;
        protected System.Web.UI.WebControls.MultiView MultiView1;
        protected System.Web.UI.Control ManageFormTemplatesToolbar;
        protected System.Web.UI.WebControls.Label GoPageTile;
        protected System.Web.UI.WebControls.Label FoPageDescription;
        protected System.Web.UI.HtmlControls.HtmlGenericControl PeopleButtonDiv;
        protected System.Web.UI.HtmlControls.HtmlGenericControl MainButtonDiv;
    }
}
