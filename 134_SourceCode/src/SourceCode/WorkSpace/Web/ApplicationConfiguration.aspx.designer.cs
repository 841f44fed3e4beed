namespace SourceCode.WorkSpace.Web
{
	public partial class Administration_ApplicationConfiguration
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected System.Web.UI.HtmlControls.HtmlAnchor UserPreferenceLink;
		protected System.Web.UI.HtmlControls.HtmlInputText txtApplicationName;
		protected System.Web.UI.HtmlControls.HtmlTextArea txtApplicationDescription;
		protected System.Web.UI.HtmlControls.HtmlImage imgShared;
		protected System.Web.UI.HtmlControls.HtmlInputText txtCreatedBy;
		protected System.Web.UI.HtmlControls.HtmlInputText txtCreateDate;
		protected System.Web.UI.HtmlControls.HtmlInputText txtModifiedBy;
		protected System.Web.UI.HtmlControls.HtmlInputText txtModifiedDate;
		protected System.Web.UI.HtmlControls.HtmlInputHidden selectedApp;
	}
}
