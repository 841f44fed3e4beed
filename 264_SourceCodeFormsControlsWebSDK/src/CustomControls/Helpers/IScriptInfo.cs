/*
 * Gives a script file's name, its virtual path and its bundle scope.
 */
namespace SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers
{
	public interface IScriptInfo
	{
		string Name { get; set; }
		string VirtualPath { get; set; }
		BundleType Scope { get; set; }
	}
}
