/*
 * Parses JSON text and flattens it into one dictionary whose keys are dotted paths to each leaf
 * value. Objects add the property name to the path and arrays add the element index, recursing
 * until a scalar is reached.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.HelperClasses
{
	public class JsonHelper
	{
		public static Dictionary<string, object> DeserializeAndFlatten(string json)
		{
			var values = new Dictionary<string, object>();
			var obj = Newtonsoft.Json.Linq.JToken.Parse(json);

			FillDictionaryFromJToken(values, obj, "");

			return values;
		}

		/// <summary>
		/// For example, {"a":{"b":[1,2]}} gives a.b.0 = 1 and a.b.1 = 2, and an empty object or
		/// array adds no entry. Dictionary.Add throws if two paths flatten to the same key, such as
		/// a property literally named a.b beside an object a holding b.
		/// </summary>
		private static void FillDictionaryFromJToken(Dictionary<string, object> dict, Newtonsoft.Json.Linq.JToken token, string prefix)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					foreach (var prop in token.Children<JProperty>())
					{
						FillDictionaryFromJToken(dict, prop.Value, Join(prefix, prop.Name));
					}
					break;

				case JTokenType.Array:
					int index = 0;
					foreach (var value in token.Children())
					{
						FillDictionaryFromJToken(dict, value, Join(prefix, index.ToString()));
						index++;
					}
					break;

				// Scalars, including JSON null, are stored under the path built so far.
				default:
					dict.Add(prefix, ((JValue) token).Value);
					break;
			}
		}

		/// <summary>
		/// An empty prefix means top level, so the name stands alone without a leading dot.
		/// </summary>
		private static string Join(string prefix, string name)
		{
			return string.IsNullOrEmpty(prefix) ? name : prefix + "." + name;
		}
	}
}
