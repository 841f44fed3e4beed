namespace SourceCode.Forms
{
	public partial class Error
	{
		protected global::System.Web.UI.HtmlControls.HtmlGenericControl MainLogo;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorHeader;

		protected global::System.Web.UI.WebControls.Literal ErrorTitle;

		protected global::System.Web.UI.WebControls.Literal ErrorHTML;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorCode;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl refreshLink;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorDetails;

		protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorStackTrace;

		protected global::System.Web.UI.WebControls.Literal ErrorExcHTML;

		protected global::System.Web.UI.WebControls.Literal ErrorExcHTMLCopy;

		protected global::System.Web.UI.HtmlControls.HtmlInputHidden IsCustomException;
	}
}
