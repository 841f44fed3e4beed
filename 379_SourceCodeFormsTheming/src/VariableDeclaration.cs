/*
 * Name/value pair deserialized from the JSON keys "name" and "value".
 */
using Newtonsoft.Json;

namespace SourceCode.Forms.Theming
{
	class VariableDeclaration
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("value")]
		public string Value { get; set; }
	}
}
