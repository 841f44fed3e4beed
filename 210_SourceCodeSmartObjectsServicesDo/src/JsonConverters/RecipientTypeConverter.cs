/*
 * Reads a JSON object that holds one array of recipients per kind and flattens it into a single
 * List<T>. Each item is tagged with the kind of the array it came from. Items come out grouped in
 * RecipientType enum order, then in array order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;

namespace SourceCode.SmartObjects.Services.DocuSign.JsonConverters
{
	internal class RecipientTypeConverter<T> : JsonConverter where T : RecipientIdentifer
	{
		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var recipients = new List<T>();
			JObject recipientsObject = JObject.Load(reader);
			foreach (RecipientType rt in Enum.GetValues(typeof(RecipientType)))
			{
				// Missing or empty arrays are skipped, so an object with no known arrays yields an
				// empty list.
				if (recipientsObject[rt.ToJsonArrayName()] != null && recipientsObject[rt.ToJsonArrayName()].HasValues)
				{
					foreach (var item in recipientsObject[rt.ToJsonArrayName()].Children())
					{
						var recipient = item.ToObject<T>();
						recipient.Type = rt;
						recipients.Add(recipient);
					}
				}
			}
			return recipients;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}
}
