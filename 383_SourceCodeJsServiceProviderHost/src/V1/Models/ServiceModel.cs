/*
 * Describes a whole service as a folder of objects and configuration entries, plus the schema text
 * it was built from. Most state sits in AbstractFolderModel. This type adds VerbatimSchema and a
 * converter that maps the model to and from a flat JSON object. The converter reads the schema
 * from a schema entry and passes nested objects and configuration through their own models.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceModel : AbstractFolderModel
	{
		public string VerbatimSchema { get; set; }

		/// <summary>
		/// Optional lists default to null and are passed to the base unchanged.
		/// </summary>
		internal ServiceModel(string systemName, MetadataModel metadata, IReadOnlyList<ServiceObjectModel> objects = null, IReadOnlyList<ServiceConfigurationModel> config = null, string schema = null, IReadOnlyList<ServiceInboxModel> inboxes = null) : base(systemName, metadata, objects, config, inboxes)
			=> VerbatimSchema = schema;

		public ServiceModel(IServiceModel result) : base(result)
			=> VerbatimSchema = result.VerbatimSchema;

		/// <summary>
		/// When built from metadata alone, VerbatimSchema stays null.
		/// </summary>
		public ServiceModel(IMetadataModel result) : base(result) { }

		private sealed class Converter : JsonConverter<ServiceModel>
		{
			public override ServiceModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string verbatimSchema = null;
				string systemName = null;
				MetadataModel metadata = null;
				// Both lists start empty, so JSON that omits them still yields non-null lists.
				// Inboxes are never read and reach the base as null.
				IReadOnlyList<ServiceObjectModel> objects = Array.Empty<ServiceObjectModel>();
				IReadOnlyList<ServiceConfigurationModel> serviceConfiguration = Array.Empty<ServiceConfigurationModel>();

				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						case "objects": objects = JsonSerializer.Deserialize<IReadOnlyList<ServiceObjectModel>>(ref reader, options); break;
						case "serviceConfiguration": serviceConfiguration = JsonSerializer.Deserialize<IReadOnlyList<ServiceConfigurationModel>>(ref reader, options); break;
						case "schema": verbatimSchema = JsonSerializer.Deserialize<string>(ref reader, options); break;
						default: reader.Skip(); break;
					}
				}

				return new ServiceModel(systemName, metadata, objects, serviceConfiguration, verbatimSchema);
			}

			public override void Write(Utf8JsonWriter writer, ServiceModel value, JsonSerializerOptions options)
			{
				if (value == null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();

				// The schema is written first. The service configuration is written whenever it is
				// non-null, even if empty, while objects need at least one entry.
				if (value.VerbatimSchema != null) writer.WriteString(JsonProperties.VerbatimSchema, value.VerbatimSchema);

				if (value.SystemName != null) writer.WriteString(JsonProperties.SystemName, value.SystemName);

				if (value.Metadata != null)
				{
					writer.WritePropertyName(JsonProperties.Metadata);
					JsonSerializer.Serialize(writer, value.Metadata, options);
				}

				if (value.ServiceConfiguration != null)
				{
					writer.WritePropertyName(JsonProperties.ServiceConfiguration);
					JsonSerializer.Serialize(writer, value.ServiceConfiguration, options);
				}

				// An empty object list is omitted, and Read restores it as an empty list.
				if (value.Objects?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Objects);
					JsonSerializer.Serialize(writer, value.Objects, options);
				}

				writer.WriteEndObject();
			}
		}
	}
}
