namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers
{
	/// <summary>
	/// A script file of a custom control: its name, virtual path and bundle scope.
	/// </summary>
	public class ScriptInfo : IScriptInfo
	{
		public string Name { get; set; }
		public string VirtualPath { get; set; }
		public BundleType Scope { get; set; }
	}
}
