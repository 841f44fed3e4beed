using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Global Json Serializer settings
	/// </summary>
	public static class GlobalJsonSerializerSettings
	{
		/// <summary>
		/// Object for Json serializers
		/// </summary>
		/// <returns>JsonSerializerSettings object</returns>
		public static JsonSerializerSettings GetJsonSerializerSettings()
		{
			// Because default values are skipped as well as nulls, false, 0 and empty Guid
			// properties are left out of the JSON entirely, and reference loops are dropped
			// instead of raising an error.
			var jsonSettings = new JsonSerializerSettings()
			{
				NullValueHandling = NullValueHandling.Ignore,
				DefaultValueHandling = DefaultValueHandling.Ignore,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore
			};
			return jsonSettings;
		}
	}
}
