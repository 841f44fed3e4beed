using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.BeltaTia.Conversion.Interfaces;
using SourceCode.BeltaTia.Conversion.Models;
using Serilog;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.BeltaTia.Conversion.Evaluators
{
	/// <summary>
	/// Evaluator that determines document type by matching XML content against predefined schema rules.
	/// </summary>
	public class XmlSchemaEvaluator : IDocumentFormatEvaluator
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="XmlSchemaEvaluator"/> class.
		/// </summary>
		/// <param name="schemaDirectory">The directory path containing XML schema files.</param>
		/// <param name="logger">Optional Serilog logger instance.</param>
		public XmlSchemaEvaluator(string schemaDirectory, ILogger logger = null)
		{
			_logger = logger;

			var root = Path.IsPathRooted(schemaDirectory)
				? schemaDirectory
				: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schemaDirectory);

			try
			{
				// Only the path is stored; each schema is loaded again on every Evaluate call. A
				// missing directory rethrows and fails construction.
				_schemaFiles = Directory.GetFiles(root, "*.xsd")
					.ToDictionary(
						path => Path.GetFileNameWithoutExtension(path),
						path => path // Store path directly, no parsing needed
					);
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "XML Schema Evaluator - Failed to load XML schemas from {Directory}", root);
				throw;
			}

			try
			{
				// Key keeps the ".extract" part, e.g. "Order.extract.json" becomes
				// "Order.extract", matching the lookup in ExtractMetadata.
				_extractionRules = Directory.GetFiles(root, "*.extract.json")
					.Select(path =>
					{
						try
						{
							var json = File.ReadAllText(path);
							var rules = JsonConvert.DeserializeObject<Dictionary<string, string>>(json, new JsonSerializerSettings()
							{
								MaxDepth = 256
							});
							return rules != null ? new
							{
								Key = Path.GetFileNameWithoutExtension(path),
								Value = rules
							} : null;
						}
						catch (Exception ex)
						{
							_logger?.Error(ex, "XML Schema Evaluator - Failed to deserialize extraction rules file: {File}", path);
							return null;
						}
					})
					.Where(x => x != null)
					.ToDictionary(x => x.Key, x => x.Value);
			}
			catch (Exception ex)
			{
				_logger?.Error(ex, "XML Schema Evaluator - Failed to load extraction rules from {Directory}", root);
				throw;
			}
		}

		/// <summary>
		/// Checks if the given content can be parsed as XML.
		/// </summary>
		/// <param name="content">The content to check for XML format.</param>
		/// <returns>True if the content is valid XML; otherwise, false.</returns>
		public bool CanHandle(string content)
		{
			try
			{
				var doc = new XmlDocument();
				// Removes a leading byte order mark and surrounding whitespace, which LoadXml
				// would otherwise reject.
				doc.LoadXml(content.TrimStart('\uFEFF').Trim()); // Remove BOM if present
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Evaluates the XML content against predefined schemas to determine its document type.
		/// </summary>
		/// <param name="content">The content to evaluate.</param>
		/// <returns>A <see cref="DocumentTypeResult"/> containing the evaluation results.</returns>
		public DocumentTypeResult Evaluate(string content)
		{
			// The first schema that validates wins; any exception, including a malformed schema
			// file, moves on to the next schema.
			foreach (var schemaEntry in _schemaFiles)
			{
				string docType = schemaEntry.Key;
				string schemaPath = schemaEntry.Value;

				try
				{
					var settings = new XmlReaderSettings();

					// Always true for entries loaded with the "*.xsd" pattern.
					if (schemaPath.EndsWith(".xsd"))
					{
						// A null target namespace takes the namespace from the schema file itself.
						settings.Schemas.Add(null, schemaPath); // Add schema for XSD validation
						settings.ValidationType = ValidationType.Schema;
					}
					else
					{
						continue;
					}

					// Set validation event handler
					settings.ValidationEventHandler += KillReading;

					// Create XmlReader and validate
					using (var reader = XmlReader.Create(new StringReader(content.TrimStart('\uFEFF').Trim()), settings))
					{
						while (reader.Read());
					}

					// Reached only if the whole document was read without a validation event,
					// because KillReading throws on the first one.
					return new DocumentTypeResult
					{
						DocumentType = docType,
						IsMatch = true,
						Reason = $"Matches {docType} schema",
						Metadata = ExtractMetadata(content, docType)
					};
				}
				catch
				{
					// Continue to next schema poorly formed
				}
			}

			return new DocumentTypeResult
			{
				DocumentType = "Unknown",
				IsMatch = false,
				Reason = "No matching XML schema found"
			};
		}

		/// <summary>
		/// Turns every validation event, warnings included, into an exception so that reading stops
		/// and the candidate schema is rejected.
		/// </summary>
		private static void KillReading(object sender, ValidationEventArgs args)
		{
			throw new Exception(args.Message); // Throw exception to stop validation
		}

		private Dictionary<string, object> ExtractMetadata(string content, string docType)
		{
			// Applies the same trimming as CanHandle so that LoadXml accepts content with a byte
			// order mark.
			content = content.TrimStart('\uFEFF').Trim(); // Remove BOM if present

			var metadata = new Dictionary<string, object>();
			Dictionary<string, string> rules;

			if (!string.IsNullOrEmpty(docType)
				&& docType != "Unknown")
			{
				// A document type with no rules file gets an empty metadata dictionary.
				if (_extractionRules.TryGetValue($"{docType}.extract", out rules))
				{
					var doc = new XmlDocument();
					// Extract metadata using defined rules
					doc.LoadXml(content);
					// Runs before the rules are applied, so the XPath expressions work on the
					// document as changed by this call.
					Converters.XmlToJsonConverter.FindAndReplaceSerializedXml(doc.DocumentElement);

					foreach (var rule in rules)
					{
						var node = doc.SelectSingleNode(rule.Value);
						// A path that matches nothing stores null; a match stores the concatenated
						// text of the node and its descendants.
						metadata[rule.Key] = node?.InnerText;
					}
				}
			}

			return metadata;
		}

		private readonly Dictionary<string, string> _schemaFiles;
		private readonly Dictionary<string, Dictionary<string, string>> _extractionRules;
		private readonly ILogger _logger;
	}
}
