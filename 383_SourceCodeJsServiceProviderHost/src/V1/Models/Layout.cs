/*
 * Ordered name lists for properties, parameters and configuration, each empty by default.
 */
namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	public class Layout
	{
		public IList<string> Properties { get; set; } = [];
		public IList<string> Parameters { get; set; } = [];
		public IList<string> Configuration { get; set; } = [];
	}
}
