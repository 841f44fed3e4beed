/*
 * Converts a workflow definition string into a JObject. The evaluators are tried in list order
 * until one both accepts and matches the input, and the match's metadata is merged into the
 * caller's context. XML input is then turned into JSON, and a JSONata expression chosen by the
 * matched document type runs through the injected engine. Expressions are loaded from the spec
 * directory on first use, from a .jsonata file or extracted from a .jsonata-book file, and kept
 * per document type for the life of the instance. Disposing the converter disposes the engine it
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using SourceCode.BeltaTia.Conversion.Interfaces;
using SourceCode.BeltaTia.Conversion.Models;
using SourceCode.BeltaTia.Conversion.Utilities;

namespace SourceCode.BeltaTia.Conversion.Converters
{
    public class DefinitionConverter : IDefinitionConverter, IDisposable
    {
        /// <summary>
        /// Order matters: the first evaluator whose CanHandle returns true and whose Evaluate
        /// reports IsMatch decides the document type, and later evaluators are not consulted.
        /// </summary>
        private readonly List<IDocumentFormatEvaluator> _evaluators;
        private readonly IJSONataEngine _jsonataEngine;

        private readonly string _specDirectory;
        /// <summary>
        /// Maps document type to expression text, filled on first use of each type and never
        /// cleared, so spec files edited after that first load are not reread by this instance.
        /// </summary>
        private readonly Dictionary<string, string> _jsonataExpressions;
        private readonly ILogger _logger;

        public DefinitionConverter(List<IDocumentFormatEvaluator> evaluators, IJSONataEngine jsonataEngine, string specDirectory = null, ILogger logger = null)
        {
            if (evaluators == null)
            {
                throw new ArgumentNullException(nameof(evaluators), "Evaluators cannot be null.");
            }

            _evaluators = evaluators;

            if (jsonataEngine == null)
            {
                throw new ArgumentNullException(nameof(jsonataEngine), "JSONata engine cannot be null.");
            }

            _jsonataEngine = jsonataEngine;

            // A relative directory, including this default, is resolved against the application
            // base directory at conversion time, not against the working directory.
            _specDirectory = specDirectory ?? @"Conversion\Specs";
            _jsonataExpressions = new Dictionary<string, string>();

            // The global logger is captured once here, so replacing Log.Logger later does not
            // affect this instance.
            _logger = logger ?? Log.Logger;

            _logger.Debug("DefinitionConverter initialized with {EvaluatorCount} evaluators.", _evaluators.Count);
        }

        public JObject ConvertWorkflowDefinition(string input, Dictionary<string, object> contextData = null)
        {
            _logger.Information("Definition Conversion - Starting workflow definition conversion.");
            // Holds the result of the last evaluator that accepted the input, which may be a
            // non-match, so the test after the loop checks IsMatch as well as null.
            DocumentTypeResult definitionResult = null;

            if (contextData == null)
            {
                // A caller-supplied dictionary is not copied: matched metadata is added to it in
                // place.
                contextData = new Dictionary<string, object>();
            }

            // Loop through each evaluator to find a match.
            foreach (var evaluator in _evaluators)
            {
                // An evaluator that accepts the input but does not match only logs a warning, and
                // the loop moves on to the next one.
                if (evaluator.CanHandle(input))
                {
                    _logger.Debug("Definition Conversion - Evaluator {EvaluatorType} can handle the input.", evaluator.GetType().Name);
                    definitionResult = evaluator.Evaluate(input);
                    if (definitionResult.IsMatch)
                    {
                        _logger.Information("Definition Conversion - Document type matched: {DocumentType}. Reason: {Reason}", definitionResult.DocumentType, definitionResult.Reason);
                        break; // Stop searching once a match is found.
                    }

                    _logger.Warning("Definition Conversion - Evaluator {EvaluatorType} did not match the document type. Reason: {Reason}", evaluator.GetType().Name, definitionResult.Reason);
                }
            }

            if (definitionResult != null && definitionResult.IsMatch)
            {
                if (definitionResult.Metadata != null)
                {
                    foreach (var kvp in definitionResult.Metadata)
                    {
                        // Caller values win and metadata only fills missing keys; for example, a
                        // context of {"env":"prod"} with metadata {"env":"x","id":"7"} becomes
                        // {"env":"prod","id":"7"}.
                        if (!contextData.ContainsKey(kvp.Key))
                        {
                            contextData[kvp.Key] = kvp.Value;
                        }
                    }
                }

                // Check if input is XML and convert it to JSON if necessary.
                if (XmlToJsonConverter.IsXml(input))
                {
                    _logger.Debug("Definition Conversion - Input detected as XML. Converting to JSON.");
                    // Runs after evaluation, so evaluators saw the original text while the engine
                    // receives the JSON form, in which leaf elements holding serialized XML have
                    // been expanded into nested elements.
                    input = XmlToJsonConverter.Convert(input);
                    // Debug copies are written only at Debug or Verbose level, and nothing here
                    // deletes them.
                    if (_logger.IsEnabled(Serilog.Events.LogEventLevel.Debug) || _logger.IsEnabled(Serilog.Events.LogEventLevel.Verbose))
                    {
                        string tempFolder = Path.Combine(Path.GetTempPath(), "BeltaTiaHost_Conversion_Debug");
                        Directory.CreateDirectory(tempFolder);
                        // Generate a random file name to avoid collisions in a concurrent context.
                        string fileName = $"debug_converted_input_{Guid.NewGuid():N}.json";
                        string tempFilePath = Path.Combine(tempFolder, fileName);
                        File.WriteAllText(tempFilePath, input);
                        _logger.Debug("Converted input written to debug file: {TempFilePath}", tempFilePath);
                    }
                }

                _logger.Debug("Definition Conversion - Document Type: {DocumentType}, Is Match: {IsMatch}, Reason: {Reason}", definitionResult.DocumentType, definitionResult.IsMatch, definitionResult.Reason);

                // Check cache first
                string jsonataExpression = null;
                // A cache hit skips all file access, including the book extraction below.
                if (!_jsonataExpressions.TryGetValue(definitionResult.DocumentType, out jsonataExpression))
                {
                    // Lazy loading from file
                    string specPath = Path.IsPathRooted(_specDirectory)
                        ? _specDirectory
                        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _specDirectory);

                    var jsonataFileNameExpected = $"{definitionResult.DocumentType}.jsonata";

                    // Resolve the full path of the JSONata expression file.
                    string jsonataFilePath = Path.Combine(specPath, jsonataFileNameExpected);

                    // A plain .jsonata file takes precedence, so the book is only read when that
                    // file is absent.
                    if (File.Exists(jsonataFilePath))
                    {
                        _logger.Information("Definition Conversion - Loading JSONata expression from file: {FilePath}", jsonataFilePath);
                        jsonataExpression = File.ReadAllText(jsonataFilePath);
                        _jsonataExpressions[definitionResult.DocumentType] = jsonataExpression;
                    }
                    else
                    {
                        // Extract from .jsonata-book file and create .jsonata file
                        var jsonataBookFileName = $"{definitionResult.DocumentType}.jsonata-book";
                        string jsonataBookFilePath = Path.Combine(specPath, jsonataBookFileName);
                        if (File.Exists(jsonataBookFilePath))
                        {
                            _logger.Information("Definition Conversion - Extracting JSONata expression from book file: {BookFilePath}", jsonataBookFilePath);
                            // The extracted text is cached before the write is attempted, so later
                            // calls use the in-memory copy whether or not the file gets created.
                            jsonataExpression = JsonataExpressionBuilder.ExtractJsonataExpressions(jsonataBookFilePath);
                            _jsonataExpressions[definitionResult.DocumentType] = jsonataExpression;

                            // Write to .jsonata file for future use
                            string jsonataFilePathNew = Path.Combine(specPath, $"{definitionResult.DocumentType}.jsonata");

                            // Requires write access to the spec directory. A failure here is logged
                            // and the expression cached in memory is still used.
                            try
                            {
                                File.WriteAllText(jsonataFilePathNew, jsonataExpression);
                                _logger.Information("Definition Conversion - JSONata expression file created: {JsonataFilePath}", jsonataFilePathNew);
                            }
                            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                            {
                                _logger.Warning(ex, "Definition Conversion - Could not write JSONata expression file: {JsonataFilePath}", jsonataFilePathNew);
                            }
                        }
                        else
                        {
                            // Nothing is cached on this path, so each later call for the same type
                            // searches the files again before throwing below.
                            _logger.Warning("Definition Conversion - No JSONata expression file found for document type: {DocumentType}", definitionResult.DocumentType);
                        }
                    }
                }

                // Also rejects empty text; an empty .jsonata file is cached as an empty string, so
                // every later call for that type throws without rereading the file.
                if (!string.IsNullOrEmpty(jsonataExpression))
                {
                    _logger.Information("Definition Conversion - Executing JSONata transformation for document type: {DocumentType}", definitionResult.DocumentType);
                    var stopwatch = Stopwatch.StartNew();

                    // An empty context reaches the engine as an empty string rather than "{}".
                    string contextJson = contextData != null && contextData.Count > 0
                        ? JsonConvert.SerializeObject(contextData)
                        : string.Empty;

                    var transformResult = _jsonataEngine.Execute(jsonataExpression, input, contextJson);

                    stopwatch.Stop();
                    _logger.Information("Definition Conversion - JSONata transformation took {ElapsedMilliseconds} ms.", stopwatch.ElapsedMilliseconds);

                    // The as cast yields null when the engine returns something other than a
                    // JObject, such as an array, so callers can receive null instead of an
                    // exception.
                    return transformResult as JObject;
                }

                _logger.Error("Definition Conversion - No JSONata expression found for document type '{DocumentType}'.", definitionResult.DocumentType);
                throw new InvalidOperationException($"No JSONata expression found for document type '{definitionResult.DocumentType}'.");
            }

            _logger.Error("Definition Conversion - Could not determine document format.");
            // Reached when the evaluator list is empty, no evaluator accepts the input, or every
            // one that does reports no match.
            throw new InvalidOperationException("Could not determine document format.");
        }

        public void Dispose()
        {
            // Only the engine is released; the cached expressions need no cleanup.
            _jsonataEngine.Dispose();
        }
    }
}
