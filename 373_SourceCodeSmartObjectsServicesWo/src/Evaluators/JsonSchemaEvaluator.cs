/*
 * Decides whether JSON text matches one of the JSON Schema files in a directory and, on a match,
 * extracts metadata from it by JSON path. The constructor loads every *.jsonschema file and every
 * *.extract.json rules file from that directory. Evaluate validates the parsed content against
 * each schema and, for the first one that passes, applies the rules file with the same base name.
 * DefinitionConverter uses the returned schema name as the document type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
using Serilog;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using SourceCode.SmartObjects.Services.WorkflowImporter.Models;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Evaluators
{
    public class JsonSchemaEvaluator : IDocumentFormatEvaluator
    {
        /// <summary>
        /// The key is the file name without its last extension, so Foo.jsonschema is stored as
        /// "Foo".
        /// </summary>
        private readonly Dictionary<string, JSchema> _schemas;
        /// <summary>
        /// The key keeps the .extract part, so Foo.extract.json becomes "Foo.extract"; that is why
        /// ExtractMetadata looks up "{docType}.extract". Each rules file maps a metadata key to a
        /// JSON path.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _extractionRules;
        private readonly ILogger _logger;

        /// <summary>
        /// A schema or rules file that fails to parse is logged and skipped. A failure listing the
        /// directory itself, such as a missing directory, is logged and rethrown from the
        /// constructor.
        /// </summary>
        public JsonSchemaEvaluator(string schemaDirectory, ILogger logger = null)
        {
            _logger = logger;

            string fullPath = Path.IsPathRooted(schemaDirectory)
                ? schemaDirectory
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, schemaDirectory);

            // Load JSON Schemas
            try
            {
                _schemas = Directory
                    .GetFiles(fullPath, "*.jsonschema")
                    .Select(path =>
                    {
                        try
                        {
                            var schemaJson = File.ReadAllText(path);
                            var schema = JSchema.Parse(schemaJson);
                            return new { Name = Path.GetFileNameWithoutExtension(path), Schema = schema };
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
                _logger?.Error(ex, "Json Schema Evaluator - Failed to load JSON schemas from {Directory}", fullPath);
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
                _logger?.Error(ex, "Json Schema Evaluator - Failed to load extraction rules from {Directory}", fullPath);
                throw;
            }
        }

        /// <summary>
        /// Any exception from ParseJSON gives false, so only content that ParseJSON can parse
        /// reaches Evaluate.
        /// </summary>
        public bool CanHandle(string content)
        {
            try
            {
                JsonataExpressionBuilder.ParseJSON(content);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public DocumentTypeResult Evaluate(string content)
        {
            // Parse the JSON content
            JToken json = (JToken)JsonataExpressionBuilder.ParseJSON(content);

            // The first schema in the dictionary's enumeration that validates wins. When two
            // schemas accept the same document, the chosen type therefore depends on that order.
            foreach (var schemaPair in _schemas)
            {
                string schemaName = schemaPair.Key;
                JSchema schema = schemaPair.Value;


                // Validate
                if (json.IsValid(schema, out IList<string> errors))
                {
                    // Exceptions thrown during extraction are not caught here and propagate out of
                    // Evaluate.
                    Dictionary<string, object> metadata = ExtractMetadata(json, schemaName);
                    return new DocumentTypeResult
                    {
                        DocumentType = schemaName,
                        IsMatch = true,
                        Reason = $"Matches {schemaName} JSON schema",
                        Metadata = metadata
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

        /// <summary>
        /// With no rules file for the type, the result is an empty dictionary, and a path that
        /// selects nothing stores null. Each path must select a single scalar, because the JValue
        /// cast throws for an object or array. Example: rule {"Version":"$.meta.version"} on
        /// {"meta":{"version":2}} stores Version = 2 as a long.
        /// </summary>
        private Dictionary<string, object> ExtractMetadata(JToken json, string docType)
        {
            var metadata = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(docType) &&
                docType != "Unknown" &&
                _extractionRules.TryGetValue($"{docType}.extract", out var rules))
            {
                foreach (var rule in rules)
                {
                    var token = json.SelectToken(rule.Value);
                    metadata[rule.Key] = token != null ? (((JValue)token).Value) : null;
                }
            }

            return metadata;
        }
    }
}
