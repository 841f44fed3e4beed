namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers
{
	/// <summary>
	/// A style file of a custom control: its name, virtual path and bundle scope.
	/// </summary>
	public class StyleInfo : IStyleInfo
	{
		public string Name { get; set; }
		public string VirtualPath { get; set; }
		public BundleType Scope { get; set; }
	}
}
