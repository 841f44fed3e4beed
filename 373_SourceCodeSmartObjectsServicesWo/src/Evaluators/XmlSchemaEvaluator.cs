/*
 * Decides whether XML text is valid against one of the .xsd files in a directory and, on a match,
 * extracts metadata from it by XPath. Only the schema paths are kept at construction. Each
 * Evaluate call builds fresh reader settings per schema, reads the whole content with validation,
 * and treats any exception as a non-match before trying the next schema. Rules files are
 * *.extract.json, keyed like those of JsonSchemaEvaluator. Embedded XML text is expanded by
 * XmlToJsonConverter before the XPath rules run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Newtonsoft.Json;
using Serilog;
using SourceCode.SmartObjects.Services.WorkflowImporter.Converters;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using SourceCode.SmartObjects.Services.WorkflowImporter.Models;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Evaluators
{
    public class XmlSchemaEvaluator : IDocumentFormatEvaluator
    {
        /// <summary>
        /// Maps each base name to a full path, and the schema file is read again on every Evaluate
        /// call.
        /// </summary>
        private readonly Dictionary<string, string> _schemaFiles;
        private readonly Dictionary<string, Dictionary<string, string>> _extractionRules;
        private readonly ILogger _logger;

        /// <summary>
        /// Failures listing the directory are logged and rethrown. A rules file that fails to
        /// deserialize is logged and skipped, and one that deserializes to null is dropped.
        /// </summary>
        public XmlSchemaEvaluator(string schemaDirectory, ILogger logger = null)
        {
            _logger = logger;

            string fullPath = Path.IsPathRooted(schemaDirectory)
                ? schemaDirectory
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schemaDirectory);

            // Load XML Schemas
            try
            {
                _schemaFiles = Directory
                    .GetFiles(fullPath, "*.xsd")
                    .ToDictionary(
                        path => Path.GetFileNameWithoutExtension(path),
                        path => path);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "XML Schema Evaluator - Failed to load XML schemas from {Directory}", fullPath);
                throw;
            }

            // Load Extraction Rules
            try
            {
                _extractionRules = Directory
                    .GetFiles(fullPath, "*.extract.json")
                    .Select(path =>
                    {
                        try
                        {
                            var jsonText = File.ReadAllText(path);
                            var rules = JsonConvert.DeserializeObject<Dictionary<string, string>>(
                                jsonText,
                                new JsonSerializerSettings { MaxDepth = 256 }
                                );
                            return rules != null
                                ? new { Name = Path.GetFileNameWithoutExtension(path), Rules = rules }
                                : null;
                        }
                        catch (Exception ex)
                        {
                            _logger?.Error(ex, "XML Schema Evaluator - Failed to deserialize extraction rules file: {File}", path);
                            return null;
                        }
                    })
                    .Where(x => x != null)
                    .ToDictionary(x => x.Name, x => x.Rules);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, "XML Schema Evaluator - Failed to load extraction rules from {Directory}", fullPath);
                throw;
            }
        }

        public bool CanHandle(string content)
        {
            try
            {
                var doc = new XmlDocument();
                // Strips a leading byte order mark and whitespace the same way XmlToJsonConverter
                // does. Any exception, including one caused by null content, gives false.
                doc.LoadXml(content.TrimStart('\uFEFF').Trim());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public DocumentTypeResult Evaluate(string content)
        {
            foreach (var pair in _schemaFiles)
            {
                var schemaName = pair.Key;
                var schemaPath = pair.Value;

                try
                {
                    var settings = new XmlReaderSettings();

                    // Only paths ending exactly in .xsd are loaded; any other path returned by the
                    // directory search is skipped.
                    if (schemaPath.EndsWith(".xsd"))
                    {
                        // A null target namespace makes the reader use the namespace declared
                        // inside the schema file itself.
                        settings.Schemas.Add(null, schemaPath);
                        settings.ValidationType = ValidationType.Schema;
                    }
                    else
                    {
                        continue;
                    }

                    // The handler throws on every event it receives, which turns the first
                    // reported validation problem into an exception caught below.
                    settings.ValidationEventHandler += ValidationEventHandler;

                    using (var reader = XmlReader.Create(new StringReader(content.TrimStart('\uFEFF').Trim()), settings))
                    {
                        while (reader.Read()) { } // just read through to trigger validation
                    }

                    // Extraction sits inside the try, so an exception from it, such as an invalid
                    // XPath, also counts as a non-match and moves on to the next schema.
                    var metadata = ExtractMetadata(content, schemaName);
                    return new DocumentTypeResult
                    {
                        DocumentType = schemaName,
                        IsMatch = true,
                        Reason = $"Matches {schemaName} schema",
                        Metadata = metadata
                    };
                }
                catch
                {
                }
            }

            return new DocumentTypeResult
            {
                DocumentType = "Unknown",
                IsMatch = false,
                Reason = "No matching XML schema found"
            };
        }

        private static void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            throw new Exception(args.Message);
        }

        private Dictionary<string, object> ExtractMetadata(string content, string docType)
        {
            content = content.TrimStart('\uFEFF').Trim();
            var metadata = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(docType) &&
                docType != "Unknown" &&
                _extractionRules.TryGetValue($"{docType}.extract", out var rules))
            {
                var doc = new XmlDocument();
                doc.LoadXml(content);
                // Expanding embedded documents first lets rule paths reach inside element text
                // that holds serialized XML.
                XmlToJsonConverter.FindAndReplaceSerializedXml(doc.DocumentElement);

                foreach (var rule in rules)
                {
                    var node = doc.SelectSingleNode(rule.Value);
                    metadata[rule.Key] = node?.InnerText;
                }
            }

            return metadata;
        }
    }
}
