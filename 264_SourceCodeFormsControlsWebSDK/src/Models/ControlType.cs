namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	/// <summary>
	/// The control type an install registered.
	/// </summary>
	public class ControlType
	{
		public string ID { get; set; }

		public string Name { get; set; }
	}
}
