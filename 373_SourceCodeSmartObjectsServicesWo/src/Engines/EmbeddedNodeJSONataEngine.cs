/*
 * Runs JSONata expressions by starting one Node.js process per call. The constructor makes sure
 * that a node.exe copied from an embedded resource, and a runner script wrapping the embedded
 * jsonata-es5.min.js, sit in a JSONataEngine folder under the temp path. Execute then sends the
 * query, data and bindings as one JSON object on standard input and reads the result from standard
 * output. Every instance using the same temp path shares these two files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Engines
{
    public class EmbeddedNodeJSONataEngine : IJSONataEngine, IDisposable
    {
        private readonly string _nodePath;
        private readonly string _jsonataScriptPath;

        /// <summary>
        /// Throws InvalidOperationException when either embedded resource is missing from the
        /// assembly.
        /// </summary>
        public EmbeddedNodeJSONataEngine()
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "JSONataEngine");
            Directory.CreateDirectory(tempDir);

            // Extract node.exe to temp directory if not already present
            _nodePath = Path.Combine(tempDir, "node.exe");
            // An existing node.exe in the shared temp folder is reused only when it matches the
            // embedded one byte for byte; a partial or different file is replaced.
            if (!File.Exists(_nodePath) || !MatchesEmbeddedNode(_nodePath))
            {
                using (var nodeStream = typeof(EmbeddedNodeJSONataEngine).Assembly
                    .GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowImporter.Engines.node.exe"))
                using (var fileStream = File.Create(_nodePath))
                {
                    if (nodeStream == null)
                        throw new InvalidOperationException("Embedded resource 'node.exe' not found.");
                    nodeStream.CopyTo(fileStream);
                }
            }

            // Always write the runner JS to temp directory
            _jsonataScriptPath = EnsureJsonataScript(tempDir);
        }

        /// <summary>
        /// The query and data must be non-blank. The data must be JSON text, because the runner
        /// passes it to JSON.parse. Bindings, when non-empty, must also be a JSON object string.
        /// </summary>
        public object Execute(string query, string jsonData, string bindings = "")
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new ArgumentException("Query cannot be null or empty.", nameof(query));
            if (string.IsNullOrWhiteSpace(jsonData))
                throw new ArgumentException("JSON data cannot be null or empty.", nameof(jsonData));

            // All three values travel as strings inside one JSON object, for example
            // {"query":"$.a","data":"{\"a\":1}","bindings":""}, and the runner parses data and
            // bindings a second time.
            var payload = JsonConvert.SerializeObject(new { query, data = jsonData, bindings });

            var startInfo = new ProcessStartInfo
            {
                FileName = _nodePath,
                Arguments = $@"""{_jsonataScriptPath}""",
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            using (var process = new Process { StartInfo = startInfo })
            {
                process.Start();
                // Disposing the writer closes standard input, which fires the runner's 'end'
                // event; until then the runner keeps waiting for more input.
                using (var writer = process.StandardInput)
                {
                    writer.Write(payload);
                }
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                // Failure is judged by standard error text. The runner writes the exception
                // message there and exits with 1, and any other text on standard error also counts
                // as a failure.
                if (!string.IsNullOrEmpty(error))
                    throw new InvalidOperationException($"JSONata execution error: {error}");

                // An undefined JSONata result writes nothing to standard output. Any other result
                // comes back as a JObject, JArray or scalar value, depending on its shape.
                return JsonConvert.DeserializeObject(output, new JsonSerializerSettings { MaxDepth = 256 });
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Compares SHA-256 hashes of the embedded resource and the file on disk. A missing
        /// resource gives false, which sends the constructor into extraction, where the missing
        /// resource then throws.
        /// </summary>
        private static bool MatchesEmbeddedNode(string path)
        {
            using (var sha = SHA256.Create())
            using (var nodeStream = typeof(EmbeddedNodeJSONataEngine).Assembly
                .GetManifestResourceStream("SourceCode.SmartObjects.Services.WorkflowImporter.Engines.node.exe"))
            using (var fileStream = File.OpenRead(path))
            {
                return nodeStream != null && sha.ComputeHash(nodeStream).SequenceEqual(sha.ComputeHash(fileStream));
            }
        }

        private string EnsureJsonataScript(string baseDir)
        {
            var tempDir = Path.Combine(Path.GetTempPath(), "JSONataEngine");
            Directory.CreateDirectory(tempDir);
            var scriptPath = Path.Combine(tempDir, "jsonata_runner.js");

            // Try to load jsonata-es5.min.js from manifest resources
            string jsonataScript;
            using (var jsonataStream = typeof(EmbeddedNodeJSONataEngine).Assembly.GetManifestResourceStream(
                "SourceCode.SmartObjects.Services.WorkflowImporter.Engines.jsonata-es5.min.js"))
            {
                if (jsonataStream == null)
                    throw new InvalidOperationException("Embedded resource 'jsonata-es5.min.js' not found.");

                using (var reader = new StreamReader(jsonataStream, Encoding.UTF8))
                {
                    jsonataScript = reader.ReadToEnd();
                }
            }

            // Braces in the JavaScript are doubled because this is an interpolated C# string; only
            // {jsonataScript} is substituted. The runner takes jsonata either as a global or from
            // module.exports, and awaits evaluate so that both synchronous and promise-returning
            // versions work. An empty bindings string counts as an empty object.
            var fullScript = $@"
// Begin jsonata-es5.min.js
{jsonataScript}
// End jsonata-es5.min.js

// Ensure jsonata is available as a global variable
var jsonata = typeof jsonata !== 'undefined' ? jsonata : (typeof module !== 'undefined' && module.exports ? module.exports : undefined);

function readStdin(callback) {{
   let data = '';
   process.stdin.setEncoding('utf8');
   process.stdin.on('data', chunk => data += chunk);
   process.stdin.on('end', () => callback(data));
}}

readStdin((input) => {{
   (async () => {{
        try {{
            const parsed = JSON.parse(input);
            const expr = jsonata(parsed.query);
            const json = JSON.parse(parsed.data);
            const bindings = parsed.bindings ? JSON.parse(parsed.bindings) : {{}};
            const result = await expr.evaluate(json, bindings);
            if (result !== undefined) process.stdout.write(JSON.stringify(result));
        }} catch (e) {{
            process.stderr.write(e.message);
            process.exit(1);
        }}
    }})();
}});
";

            File.WriteAllText(scriptPath, fullScript, Encoding.UTF8);
            return scriptPath;
        }
    }
}
