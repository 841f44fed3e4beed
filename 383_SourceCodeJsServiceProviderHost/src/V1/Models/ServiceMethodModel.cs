/*
 * Describes a method of a service object: its kind, the names of its inputs, required inputs and
 * outputs, its parameters, and the names of required parameters. It is built either from a domain
 * method, whose kind is mapped onto the host's own method types, or from JSON by its converter.
 * The converter always writes the kind but writes each list only when it has entries. On reading
 * it turns a missing list into an empty one, so empty and absent lists come back the same.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.JsServiceProvider.Domain.Models;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	[JsonConverter(typeof(Converter))]
	public class ServiceMethodModel : EntityModel
	{
		public string SystemName { get; }

		public ServiceMethodTypeModel Type { get; }

		public IReadOnlyList<string> Inputs { get; }

		public IReadOnlyList<string> RequiredInputs { get; }

		public IReadOnlyList<string> Outputs { get; }

		public IReadOnlyList<ServiceParameterModel> Parameters { get; }
		
		public IReadOnlyList<string> RequiredParameters { get; }

		/// <summary>
		/// Stores the values as given, so the converter's empty-list defaults reach the model
		/// unchanged.
		/// </summary>
		internal ServiceMethodModel(
			string systemName,
			MetadataModel metadata,
			ServiceMethodTypeModel type,
			IReadOnlyList<string> inputs,
			IReadOnlyList<string> requiredInputs,
			IReadOnlyList<string> outputs,
			IReadOnlyList<ServiceParameterModel> parameters,
			IReadOnlyList<string> requiredParameters)
			: base(metadata)
		{
			SystemName = systemName;
			Type = type;
			Inputs = inputs;
			RequiredInputs = requiredInputs;
			Outputs = outputs;
			Parameters = parameters;
			RequiredParameters = requiredParameters;
		}

		public ServiceMethodModel(IMethodModel method)
			: base(new MetadataModel(method.DisplayName, method.Description))
		{
			SystemName = method.SystemName;

			// Each of the six domain kinds maps to the host kind of the same name. Any other value
			// throws, naming both the kind and the method.
			Type = method.Type switch
			{
				MethodType.Create => ServiceMethodTypeModel.Create,
				MethodType.Delete => ServiceMethodTypeModel.Delete,
				MethodType.Execute => ServiceMethodTypeModel.Execute,
				MethodType.List => ServiceMethodTypeModel.List,
				MethodType.Read => ServiceMethodTypeModel.Read,
				MethodType.Update => ServiceMethodTypeModel.Update,
				_ => throw new NotSupportedException($"Method type '{method.Type}' for method '{SystemName}' is not supported.")
			};

			// Each source sequence is enumerated once into its own list; a null sequence makes
			// ToList throw.
			Inputs = method.Inputs.ToList();

			RequiredInputs = method.RequiredInputs.ToList();

			Outputs = method.Outputs.ToList();

			// Each domain parameter is wrapped in a ServiceParameterModel, which converts its
			// value type by name.
			Parameters = method.Parameters.Select(p => new ServiceParameterModel(p)).ToList();

			RequiredParameters = method.RequiredParameters.ToList();
		}

		private sealed class Converter : JsonConverter<ServiceMethodModel>
		{
			public override ServiceMethodModel Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				if (reader.TokenType != JsonTokenType.StartObject) throw new JsonException("Expected object.");

				string systemName = null;
				MetadataModel metadata = null;
				// Without a type entry, the method gets the enum's default value.
				ServiceMethodTypeModel type = default;
				// Lists start empty so that an omitted entry yields an empty list rather than
				// null.
				IReadOnlyList<string> inputs = Array.Empty<string>();
				IReadOnlyList<string> requiredInputs = Array.Empty<string>();
				IReadOnlyList<string> outputs = Array.Empty<string>();
				IReadOnlyList<ServiceParameterModel> parameters = Array.Empty<ServiceParameterModel>();
				IReadOnlyList<string> requiredParameters = Array.Empty<string>();

				while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
				{
					string propertyName = reader.GetString();

					if (!reader.Read()) throw new JsonException("Unexpected end of JSON.");

					switch (propertyName)
					{
						case "systemName": systemName = reader.GetString(); break;
						case "metadata": metadata = JsonSerializer.Deserialize<MetadataModel>(ref reader, options); break;
						// Nested values are handed to the serializer with the same options, which
						// leaves the reader on the last token of that value, ready for the loop's
						// next Read.
						case "type": type = JsonSerializer.Deserialize<ServiceMethodTypeModel>(ref reader, options); break;
						case "inputs": inputs = JsonSerializer.Deserialize<IReadOnlyList<string>>(ref reader, options); break;
						case "requiredInputs": requiredInputs = JsonSerializer.Deserialize<IReadOnlyList<string>>(ref reader, options); break;
						case "outputs": outputs = JsonSerializer.Deserialize<IReadOnlyList<string>>(ref reader, options); break;
						case "parameters": parameters = JsonSerializer.Deserialize<IReadOnlyList<ServiceParameterModel>>(ref reader, options); break;
						case "requiredParameters": requiredParameters = JsonSerializer.Deserialize<IReadOnlyList<string>>(ref reader, options); break;
						default: reader.Skip(); break;
					}
				}

				return new ServiceMethodModel(systemName, metadata, type, inputs, requiredInputs, outputs, parameters, requiredParameters);
			}

			public override void Write(Utf8JsonWriter writer, ServiceMethodModel value, JsonSerializerOptions options)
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

				// The type is written unconditionally, unlike the other fields, so it appears even
				// when it holds the default value.
				writer.WritePropertyName(JsonProperties.Type);
				JsonSerializer.Serialize(writer, value.Type, options);

				// Each list is written only when it has at least one entry. For example, empty
				// Inputs with RequiredInputs ["id"] produces only a requiredInputs entry.
				if (value.Inputs?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Inputs);
					JsonSerializer.Serialize(writer, value.Inputs, options);
				}

				if (value.RequiredInputs?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.RequiredInputs);
					JsonSerializer.Serialize(writer, value.RequiredInputs, options);
				}

				if (value.Outputs?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Outputs);
					JsonSerializer.Serialize(writer, value.Outputs, options);
				}

				if (value.Parameters?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.Parameters);
					JsonSerializer.Serialize(writer, value.Parameters, options);
				}

				if (value.RequiredParameters?.Count > 0)
				{
					writer.WritePropertyName(JsonProperties.RequiredParameters);
					JsonSerializer.Serialize(writer, value.RequiredParameters, options);
				}

				writer.WriteEndObject();
			}
		}
	}
}
