/*
 * Runs JSONata queries by piping them to a Node.js child process. The constructor unpacks the
 * embedded node.exe into a JSONataEngine folder under the temp path. It also writes a runner
 * script there that bundles the JSONata library with a small stdin reader, and both paths are kept
 * for later calls. Each Execute call serializes the query, data and bindings into one JSON payload
 * and starts a new node process on the runner. It writes the payload to stdin, reads stdout as the
 * JSON result and treats any stderr text as failure.
 */
using Newtonsoft.Json;

using SourceCode.BeltaTia.Conversion.Interfaces;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.BeltaTia.Conversion.Engines
{
    public class EmbeddedNodeJSONataEngine : IJSONataEngine
    {
        private readonly string _nodePath;
        private readonly string _jsonataScriptPath;

        public EmbeddedNodeJSONataEngine()
        {
            var baseDir = Path.Combine(Path.GetTempPath(), "JSONataEngine");
            Directory.CreateDirectory(baseDir);

            // Extract node.exe
            _nodePath = Path.Combine(baseDir, "node.exe");
            // An existing node.exe is reused only when it matches the embedded one byte for byte;
            // a stale or partly written file is replaced.
            if (!File.Exists(_nodePath) || !MatchesEmbeddedNode(_nodePath))
            {
                using Stream? resourceStream = typeof(EmbeddedNodeJSONataEngine).Assembly.GetManifestResourceStream("SourceCode.BeltaTia.Conversion.Engines.node.exe");
                using FileStream fileStream = File.Create(_nodePath);
                if (resourceStream == null) throw new InvalidOperationException("Embedded resource 'node.exe' not found.");
                resourceStream.CopyTo(fileStream);
            }

            // Extract jsonata_runner.js
            _jsonataScriptPath = EnsureJsonataScript(baseDir);
        }


        /// <summary>
        /// Both jsonData and bindings are JSON text rather than objects: they travel as strings
        /// inside the payload and the runner calls JSON.parse on each, so the default bindings of
        /// "" become an empty binding object. Example: query "a + 1" with data "{\"a\":2}" is sent
        /// as {"query":"a + 1","data":"{\"a\":2}","bindings":""} and node prints 3.
        /// </summary>
        public object? Execute(string query, string jsonData, string bindings = "")
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Query cannot be null or empty.", nameof(query));
            }

            if (string.IsNullOrWhiteSpace(jsonData))
            {
                throw new ArgumentException("JSON data cannot be null or empty.", nameof(jsonData));
            }

            var payload = new { query, data = jsonData, bindings };
            var json = JsonConvert.SerializeObject(payload);

            var psi = new ProcessStartInfo
            {
                FileName = _nodePath,
                Arguments = $"\"{_jsonataScriptPath}\"", // always only the script
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };

            using var proc = new Process { StartInfo = psi };
            proc.Start();

            // Disposing the writer closes stdin, which fires the runner's 'end' event; until then
            // the script keeps waiting for input and the ReadToEnd calls below would not return.
            using (var stdin = proc.StandardInput)
            {
                stdin.Write(json);
            }

            var output = proc.StandardOutput.ReadToEnd();
            var error = proc.StandardError.ReadToEnd();

            proc.WaitForExit();

            // The exit code is not consulted. Any stderr text, which the runner fills with the
            // exception message before exiting with 1, becomes this exception.
            if (!string.IsNullOrEmpty(error))
            {
                throw new InvalidOperationException($"JSONata execution error: {error}");
            }

            // A result of undefined is never written, so stdout is empty in that case. Documents
            // nested deeper than 256 levels make Newtonsoft throw instead of returning.
            return JsonConvert.DeserializeObject(output, new JsonSerializerSettings { MaxDepth = 256 });
        }

        public void Dispose()
        {
            // nothing to dispose now
        }

        /// <summary>
        /// Hashes the embedded resource and the file on disk with SHA-256 and compares the digests,
        /// and a missing resource counts as no match. This runs on every construction, so the whole
        /// executable is read each time.
        /// </summary>
        private static bool MatchesEmbeddedNode(string path)
        {
            using SHA256 sha = SHA256.Create();
            using Stream? resourceStream = typeof(EmbeddedNodeJSONataEngine).Assembly.GetManifestResourceStream("SourceCode.BeltaTia.Conversion.Engines.node.exe");
            using FileStream fileStream = File.OpenRead(path);
            return resourceStream != null && sha.ComputeHash(resourceStream).SequenceEqual(sha.ComputeHash(fileStream));
        }

        /// <summary>
        /// Unlike node.exe, the runner script is rewritten unconditionally each time an engine is
        /// constructed.
        /// </summary>
        private string EnsureJsonataScript(string baseDir)
        {
            var scriptDir = Path.Combine(Path.GetTempPath(), "JSONataEngine");
            Directory.CreateDirectory(scriptDir);
            var outputPath = Path.Combine(scriptDir, "jsonata_runner.js");

            string jsonataJs;
            using (var jsStream = typeof(EmbeddedNodeJSONataEngine).Assembly
                .GetManifestResourceStream("SourceCode.BeltaTia.Conversion.JS.jsonata-es5.min.js"))
            {
                if (jsStream == null) throw new InvalidOperationException("Embedded resource 'jsonata-es5.min.js' not found.");
                using var reader = new StreamReader(jsStream, Encoding.UTF8);
                jsonataJs = reader.ReadToEnd();
            }

            // In this interpolated verbatim string, doubled braces become single literal braces in
            // the JavaScript. The library text is pasted in as-is ahead of the runner code.
            var fullScript = $@"
// Begin jsonata-es5.min.js
{jsonataJs}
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

            File.WriteAllText(outputPath, fullScript, Encoding.UTF8);
            return outputPath;
        }

    }
}
