using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.BeltaTia.Conversion.Interfaces;
using SourceCode.BeltaTia.Conversion.Models;
using Serilog;

namespace SourceCode.BeltaTia.Conversion.Evaluators
{
	/// <summary>
	/// Evaluator that determines document type by matching JSON content against predefined schema rules.
	/// </summary>
	public class JsonSchemaEvaluator : IDocumentFormatEvaluator
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="JsonSchemaEvaluator"/> class.
		/// </summary>
		/// <param name="schemaDirectory">The directory path containing JSON schema files.</param>
		/// <param name="logger">Optional Serilog logger instance.</param>
		public JsonSchemaEvaluator(string schemaDirectory, ILogger logger = null)
		{
			_logger = logger;

			// Relative paths resolve against the application base directory, not the process
			// working directory.
			var root = Path.IsPathRooted(schemaDirectory)
				? schemaDirectory
				: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schemaDirectory);

			try
			{
				// A schema file that fails to parse is logged and skipped, but a missing or
				// unreadable directory rethrows and fails construction. Key is the file name
				// without extension, so "Form.jsonschema" becomes "Form".
				_schemas = Directory.GetFiles(root, "*.jsonschema")
					.Select(path =>
					{
						try
						{
							var docType = Path.GetFileNameWithoutExtension(path);
							var schemaJson = File.ReadAllText(path);
							var schema = JSchema.Parse(schemaJson);

							return new { Name = docType, Schema = schema };
						}
						catch (Exception ex)
						{
							_logger?.Error(ex, "Json Schema Evaluator - Failed to parse JSON schema file: {File}", path);
							return null;
						}
					})
					.Where(x => x != null)
					.ToDictionary(x => x.Name, x => x.Schema);
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "Json Schema Evaluator - Failed to load JSON schemas from {Directory}", root);
				throw;
			}

			try
			{
				// Key keeps the ".extract" part, so "Form.extract.json" becomes "Form.extract";
				// ExtractMetadata looks it up with that suffix.
				_extractionRules = Directory.GetFiles(root, "*.extract.json")
					.Select(path =>
					{
						try
						{
							var json = File.ReadAllText(path);
							// A file that deserializes to null is skipped just like one that
							// throws.
							var rules = JsonConvert.DeserializeObject<Dictionary<string, string>>(json, new JsonSerializerSettings()
							{
								MaxDepth = 256
							});

							if (rules != null)
							{
								return new { Name = Path.GetFileNameWithoutExtension(path), Rules = rules };
							}
						}
						catch (Exception ex)
						{
							_logger?.Error(ex, "Json Schema Evaluator - Failed to deserialize extraction rules file: {File}", path);
						}

						return null;
					})
					.Where(x => x != null)
					.ToDictionary(x => x.Name, x => x.Rules);
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "Json Schema Evaluator - Failed to load extraction rules from {Directory}", root);
				throw;
			}
		}

		/// <summary>
		/// Checks if the given content can be parsed as JSON.
		/// </summary>
		/// <param name="content">The content to check for JSON format.</param>
		/// <returns>True if the content is valid JSON; otherwise, false.</returns>
		public bool CanHandle(string content)
		{
			try
			{
				// The parsed value is not kept; only whether parsing throws matters.
				var json = ComponentController.ParseJSON(content) as JToken;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Evaluates the JSON content against predefined schemas to determine its document type.
		/// </summary>
		/// <param name="content">The content to evaluate.</param>
		/// <returns>A <see cref="DocumentTypeResult"/> containing the evaluation results.</returns>
		public DocumentTypeResult Evaluate(string content)
		{
			// Evaluate expects CanHandle to have returned true; content that fails to parse throws
			// here.
			var parsedJson = (JToken)ComponentController.ParseJSON(content);

			// The first schema that validates wins, so when several schemas accept the same
			// content the result depends on dictionary enumeration order.
			foreach (var schemaEntry in _schemas)
			{
				string docType = schemaEntry.Key;
				JSchema schema = schemaEntry.Value;

				bool isValid = parsedJson.IsValid(schema, out IList<string> errors);

				if (isValid)
				{
					return new DocumentTypeResult
					{
						DocumentType = docType,
						IsMatch = true,
						Reason = $"Matches {docType} JSON schema",
						Metadata = ExtractMetadata(parsedJson, docType)
					};
				}
			}

			return new DocumentTypeResult
			{
				DocumentType = "Unknown",
				IsMatch = false,
				Reason = "No matching JSON schema found"
			};
		}

		private Dictionary<string, object> ExtractMetadata(JToken json, string docType)
		{
			var metadata = new Dictionary<string, object>();
			Dictionary<string, string> rules = null;

			if (!string.IsNullOrEmpty(docType)
				&& docType != "Unknown")
			{
				// A document type with no rules file gets an empty metadata dictionary, not null.
				if (_extractionRules.TryGetValue($"{docType}.extract", out rules))
				{
					foreach (var rule in rules)
					{
						var value = json.SelectToken(rule.Value);
						// The cast assumes each path selects a scalar value; a path that selects
						// an object or array throws InvalidCastException.
						metadata[rule.Key] = value != null ? ((JValue)value).Value : null;
					}
				}
			}

			return metadata;
		}

		private readonly Dictionary<string, JSchema> _schemas;
		private readonly Dictionary<string, Dictionary<string, string>> _extractionRules;
		private readonly ILogger _logger;
	}
}
