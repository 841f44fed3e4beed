/*
 * Error is the default value, so a result built without a Type counts as an error.
 */
namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	public enum ValidationType
	{
		Error,
		Warning
	}
}
