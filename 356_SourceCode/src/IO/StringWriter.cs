using System.Globalization;

namespace SourceCode.IO
{
	/// <summary>
	/// A string writer that formats with the invariant culture, so markup built in it does not follow the request's culture.
	/// </summary>
	public class StringWriter : System.IO.StringWriter
	{
		public StringWriter()
			: base(CultureInfo.InvariantCulture)
		{
		}
	}
}
