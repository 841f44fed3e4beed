using SourceCode.Forms.Management;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	/// <summary>
	/// A control type handed in by the custom control service: its package, icon and names.
	/// </summary>
	public class ControlTypeServiceObject
	{
		public string ID { get; set; }

		public bool IsNew { get; set; }

		public string DisplayName { get; set; }

		public string Description { get; set; }

		public FileInfo ZipFile { get; set; }

		public FileInfo Icon { get; set; }
	}
}
