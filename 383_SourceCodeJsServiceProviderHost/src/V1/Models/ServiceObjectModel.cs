/*
 * Describes one object of a service with its version, active flag, properties, methods and events.
 * The domain constructor builds a child model for each property, method and event, and treats a
 * missing active flag as active. The converter reads and writes a flat JSON object. It writes the
 * active flag only when false and writes no events, and Read passes null for events, so an object
 * read from JSON has a null Events list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using SourceCode.JsServiceProvider.Domain.Models;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceObjectModel : EntityModel
	{
		public string SystemName { get; }

		public string Version { get; }
		
		public bool IsActive { get; }

		public IReadOnlyList<ServicePropertyModel> Properties { get; }

		public IReadOnlyList<ServiceMethodModel> Methods { get; }

		public IReadOnlyList<ServiceEventModel> Events { get; }

		internal ServiceObjectModel(string systemName, string version, bool isActive, MetadataModel metadata, IReadOnlyList<ServicePropertyModel> properties, IReadOnlyList<ServiceMethodModel> methods, IReadOnlyList<ServiceEventModel> events)
			: base(metadata)
		{
			SystemName = systemName;
			Version = version;
			IsActive = isActive;
			Properties = properties;
			Methods = methods;
			Events = events;
		}

		public ServiceObjectModel(IObjectModel item) : base(new MetadataModel(item.DisplayName, item.Description))
		{
			SystemName = item.SystemName;
			IsActive = item.IsActive.GetValueOrDefault(true);
			Version = item.Version;

			// Children are converted one by one in source order. Any child that throws, such as a
			// method of an unsupported kind, aborts the whole object.
			List<ServicePropertyModel> properties = new();
			foreach (IPropertyModel property in item.Properties) properties.Add(new ServicePropertyModel(property));
			Properties = properties;

			List<ServiceMethodModel> methods = new();
			foreach (IMethodModel method in item.Methods) methods.Add(new ServiceMethodModel(method));
			Methods = methods;
			
			List<ServiceEventModel> events = new();
			foreach (IEventModel ev in item.Events) events.Add(new ServiceEventModel(ev));
			Events = events;
		}

		private sealed class Converter : JsonConverter<ServiceObjectModel>
		{
			public override ServiceObjectModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string systemName = null;
				MetadataModel metadata = null;
				string version = null;
				// Defaults to true, in line with Write, which omits the flag when the object is
				// active. For example, {"systemName":"a"} reads as active with empty property and
				// method lists.
				bool isActive = true;
				IReadOnlyList<ServicePropertyModel> properties = Array.Empty<ServicePropertyModel>();
				IReadOnlyList<ServiceMethodModel> methods = Array.Empty<ServiceMethodModel>();

				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						case "version": version = reader.GetString(); break;
						// GetBoolean requires a JSON true or false here and throws for any other
						// token.
						case "isActive": isActive = reader.GetBoolean(); break;
						case "properties": properties = JsonSerializer.Deserialize<IReadOnlyList<ServicePropertyModel>>(ref reader, options); break;
						case "methods": methods = JsonSerializer.Deserialize<IReadOnlyList<ServiceMethodModel>>(ref reader, options); break;
						default: reader.Skip(); break;
					}
				}

				// Events are passed as null because the loop reads no events entry.
				return new ServiceObjectModel(systemName, version, isActive, metadata, properties, methods, null);
			}

			public override void Write(Utf8JsonWriter writer, ServiceObjectModel value, JsonSerializerOptions options)
			{
				if (value == null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();

				if (value.SystemName != null) writer.WriteString(JsonProperties.SystemName, value.SystemName);

				if (value.Metadata != null)
				{
					writer.WritePropertyName(JsonProperties.Metadata);
					JsonSerializer.Serialize(writer, value.Metadata, options);
				}

				if (value.Version != null) writer.WriteString(JsonProperties.Version, value.Version);

				// Only false is written. Since true is the reading default, omitting it leaves the
				// result unchanged.
				if (!value.IsActive) writer.WriteBoolean(JsonProperties.IsActive, value.IsActive);

				// Lists with no entries are left out and come back as empty lists on reading.
				if (value.Properties?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Properties);
					JsonSerializer.Serialize(writer, value.Properties, options);
				}

				if (value.Methods?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Methods);
					JsonSerializer.Serialize(writer, value.Methods, options);
				}

				writer.WriteEndObject();
			}
		}
	}
}
