/*
 * Turns a workflow definition string into a JObject by picking a document type and running the
 * matching JSONata expression over the input. The evaluators are tried in list order; they name
 * the type and supply metadata. XML input is then rewritten as JSON by XmlToJsonConverter. The
 * expression text comes from the spec directory, either from a .jsonata file or else from a
 * .jsonata-book file, and is cached per type. The injected IJSONataEngine then runs it with the
 * context data as bindings. The converter disposes that engine when it is disposed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
using SourceCode.SmartObjects.Services.WorkflowImporter.Models;
using System.IO;
using System.Diagnostics;
using Newtonsoft.Json;
using Serilog.Events;
using Serilog;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Converters
{
    public class DefinitionConverter : IDefinitionConverter, IDisposable
    {
        private readonly List<IDocumentFormatEvaluator> _evaluators;
        private readonly IJSONataEngine _jsonataEngine;
        private readonly string _specDirectory;
        /// <summary>
        /// Expression text keyed by document type, filled on the first successful load. A type with
        /// no spec file is not cached, so each call for that type looks on disk again.
        /// </summary>
        private readonly Dictionary<string, string> _jsonataExpressions;
        private readonly ILogger _logger;

        /// <summary>
        /// The evaluators and the engine are required. The spec directory defaults to the relative
        /// path Conversion\Specs, which is resolved against the application base directory only
        /// when an expression is first loaded. The logger defaults to Serilog's global logger.
        /// </summary>
        public DefinitionConverter(List<IDocumentFormatEvaluator> evaluators, IJSONataEngine jsonataEngine, string specDirectory = null, ILogger logger = null)
        {
            if (evaluators == null)
                throw new ArgumentNullException(nameof(evaluators), "Evaluators cannot be null.");
            _evaluators = evaluators;

            if (jsonataEngine == null)
                throw new ArgumentNullException(nameof(jsonataEngine), "JSONata engine cannot be null.");

            _jsonataEngine = jsonataEngine;

            _specDirectory = specDirectory ?? @"Conversion\Specs";

            _jsonataExpressions = new Dictionary<string, string>();
            _logger = logger ?? Serilog.Log.Logger;
            _logger.Debug("DefinitionConverter initialized with {EvaluatorCount} evaluators.", _evaluators.Count);
        }

        /// <summary>
        /// Converts a workflow definition (JSON or XML) to the target format using JSONata expressions based on the document type.
        /// </summary>
        /// <param name="input">The input to be converted (JSON or XML).</param>
        /// <param name="contextData">Optional context data for additional transformation.</param>
        /// <returns>The converted output in the target format (JObject).</returns>
        /// <exception cref="InvalidOperationException">Thrown if the document format is not supported or if the evaluator cannot determine the document type.</exception>
        public JObject ConvertWorkflowDefinition(string input, Dictionary<string, object> contextData = null)
        {
            _logger.Information("Definition Conversion - Starting workflow definition conversion.");

            // Holds the last result any evaluator returned. After the loop it is null when no
            // evaluator could handle the input, and it is a non-match result when every evaluator
            // that could handle it failed; both cases reach the exception at the end.
            DocumentTypeResult docType = null;
            if (contextData == null)
                contextData = new Dictionary<string, object>();

            // Evaluators run in list order, CanHandle gates Evaluate, and the first match stops
            // the search.
            foreach (var evaluator in _evaluators)
            {
                if (evaluator.CanHandle(input))
                {
                    _logger.Debug("Definition Conversion - Evaluator {EvaluatorType} can handle the input.", evaluator.GetType().Name);
                    docType = evaluator.Evaluate(input);
                    if (docType.IsMatch)
                    {
                        _logger.Information("Definition Conversion - Document type matched: {DocumentType}. Reason: {Reason}", docType.DocumentType, docType.Reason);
                        break;
                    }
                    else
                    {
                        _logger.Warning("Definition Conversion - Evaluator {EvaluatorType} did not match the document type. Reason: {Reason}", evaluator.GetType().Name, docType.Reason);
                    }
                }
            }

            if (docType != null && docType.IsMatch)
            {
                // Inject metadata into contextData
                if (docType.Metadata != null)
                {
                    // Keys the caller already set win over evaluator metadata. New keys are added
                    // to the caller's own dictionary, because contextData is only replaced when it
                    // was null. Example: caller {"Name":"A"} and metadata {"Name":"B","Id":5} give
                    // Name = "A" and Id = 5.
                    foreach (var kvp in docType.Metadata)
                    {
                        if (!contextData.ContainsKey(kvp.Key))
                            contextData[kvp.Key] = kvp.Value;
                    }
                }

                // Convert XML to JSON if needed
                if (XmlToJsonConverter.IsXml(input))
                {
                    _logger.Debug("Definition Conversion - Input detected as XML. Converting to JSON.");
                    input = XmlToJsonConverter.Convert(input);

                    // log debug file
                    if (_logger.IsEnabled(LogEventLevel.Debug) || _logger.IsEnabled(LogEventLevel.Verbose))
                    {
                        var tempDir = Path.Combine(Path.GetTempPath(), "BeltaTiaHost_Conversion_Debug");
                        Directory.CreateDirectory(tempDir);
                        var fileName = $"debug_converted_input_{Guid.NewGuid():N}.json";
                        var tempFilePath = Path.Combine(tempDir, fileName);

                        File.WriteAllText(tempFilePath, input);
                        _logger.Debug("Converted input written to debug file: {TempFilePath}", tempFilePath);
                    }
                }

                _logger.Debug("Definition Conversion - Document Type: {DocumentType}, Is Match: {IsMatch}, Reason: {Reason}",
                    docType.DocumentType, docType.IsMatch, docType.Reason);
                string jsonataExpression = null;
                // Example: type "Foo" with the default directory looks for
                // Conversion\Specs\Foo.jsonata under the base directory, then for
                // Conversion\Specs\Foo.jsonata-book.
                if (!_jsonataExpressions.TryGetValue(docType.DocumentType, out jsonataExpression))
                {
                    string specDir = Path.IsPathRooted(_specDirectory) ? _specDirectory : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _specDirectory);
                    string jsonataFileName = $"{docType.DocumentType}.jsonata";
                    string jsonataFilePath = Path.Combine(specDir, jsonataFileName);
                    if (File.Exists(jsonataFilePath))
                    {
                        _logger.Information("Definition Conversion - Loading JSONata expression from file: {FilePath}", jsonataFilePath);
                        // An empty file is cached as well, and it then fails the IsNullOrEmpty
                        // check below on every call for that type.
                        jsonataExpression = File.ReadAllText(jsonataFilePath);
                        _jsonataExpressions[docType.DocumentType] = jsonataExpression;
                    }
                    else
                    {
                        // .jsonata-book file contains the expression in the same format as a .jsonata file, but extracted from the book format.
                        string jsonataBookFileName = $"{docType.DocumentType}.jsonata-book";
                        string jsonataBookFilePath = Path.Combine(specDir, jsonataBookFileName);

                        if (File.Exists(jsonataBookFilePath))
                        {
                            _logger.Information("Definition Conversion - Extracting JSONata expression from book file: {BookFilePath}", jsonataBookFilePath);
                            // The extracted text is cached first and then saved beside the book as
                            // a .jsonata file, so a later process finds it through the first
                            // branch.
                            jsonataExpression = JsonataExpressionBuilder.ExtractJsonataExpressions(jsonataBookFilePath);
                            _jsonataExpressions[docType.DocumentType] = jsonataExpression;

                            string newJsonataFilePath = Path.Combine(specDir, $"{docType.DocumentType}.jsonata");
                            // A spec directory without write access is logged, and the expression
                            // cached in memory is still used.
                            try
                            {
                                File.WriteAllText(newJsonataFilePath, jsonataExpression);
                                _logger.Information("Definition Conversion - JSONata expression file created: {JsonataFilePath}", newJsonataFilePath);
                            }
                            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                            {
                                _logger.Warning(ex, "Definition Conversion - Could not write JSONata expression file: {JsonataFilePath}", newJsonataFilePath);
                            }
                        }
                        else
                        { 
                            _logger.Warning("Definition Conversion - No JSONata expression file found for document type: {DocumentType}", docType.DocumentType);
                        }
                    }
                }
                if (!string.IsNullOrEmpty(jsonataExpression))
                {
                    _logger.Information("Definition Conversion - Executing JSONata transformation for document type: {DocumentType}", docType.DocumentType);
                    var stopwatch = Stopwatch.StartNew();
                    // With no context entries the bindings are an empty string, which
                    // EmbeddedNodeJSONataEngine's runner treats as an empty bindings object.
                    // Otherwise the dictionary is sent as one JSON object string.
                    string bindings = contextData != null && contextData.Count > 0 ? JsonConvert.SerializeObject(contextData) : string.Empty;
                    // The as cast yields null whenever the engine returns something other than a
                    // JObject, such as an array or scalar result, so callers can receive null.
                    JObject output = _jsonataEngine.Execute(jsonataExpression, input, bindings) as JObject;
                    stopwatch.Stop();
                    _logger.Information("Definition Conversion - JSONata transformation took {ElapsedMilliseconds} ms.", stopwatch.ElapsedMilliseconds);
                    return output;
                }
                else
                {
                    _logger.Error("Definition Conversion - No JSONata expression found for document type '{DocumentType}'.", docType.DocumentType);
                    throw new InvalidOperationException($"No JSONata expression found for document type '{docType.DocumentType}'.");
                }
            }
            else
            {
                _logger.Error("Definition Conversion - Could not determine document format.");
                throw new InvalidOperationException("Could not determine document format.");
            }
        }

        /// <summary>
        /// Disposing the converter disposes the engine it was given, so that engine should not be
        /// used by code that outlives the converter.
        /// </summary>
        public void Dispose()
        {
            _jsonataEngine.Dispose();
        }
    }
}
