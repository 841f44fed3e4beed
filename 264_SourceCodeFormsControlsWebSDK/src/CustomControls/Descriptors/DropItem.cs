namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors
{
	/// <summary>
	/// One entry of a drop-down property's list.
	/// </summary>
	public class DropItem
	{
	}
}
