/*
 * Command names sent in the command field of each request to the Node.js script.
 */
namespace SourceCode.Forms.Utilities
{
	public static class NodeJsCommand
	{
		public const string MinifyJs = "minifyjs";
		public const string MinifyCss = "minifycss";
	}
}
