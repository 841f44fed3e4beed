/*
 * Runs a long-lived Node process and exchanges JSON requests with it. The shared Instance is built
 * lazily: NodeDirectory resolves and verifies the folder and RequiredFiles, then the constructor
 * checks the executable and script and starts the process through IDiagnosticsProcess.
 * ExecuteRequest serializes a request, writes it to the process's standard input, reads one
 * response from standard output and returns its "response" field when "success" is true. The lock
 * keeps each write and its read together, so concurrent callers cannot receive each other's
 * replies.
 */
namespace SourceCode.Forms.Utilities
{
    using System;
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class NodeJsProcess : INodeJsProcess, IDisposable
    {
        /// <summary>
        /// Lazy uses its default thread-safe mode, so at most one process is started; if the
        /// factory throws, Lazy caches that exception and rethrows it on every later access to
        /// Instance.
        /// </summary>
        private static readonly Lazy<NodeJsProcess> _instance = new Lazy<NodeJsProcess>(() =>
            {
                var nodeDirectory = NodeDirectory.Resolve(RequiredFiles);
                return new NodeJsProcess(new FileHelper(), new DiagnosticsProcess(), NodeDirectory.ResolveExecutable(nodeDirectory), nodeDirectory);
            });

        private readonly IFileHelper _fileHelper;

        private readonly IDiagnosticsProcess _diagnosticsProcess;

        private readonly string _nodeExecutable;

        private readonly string _nodeDirectory;

        private readonly object _lock = new object();

        private bool _disposed;

        internal const string ScriptFileName = "less_minify.js";

        /// <summary>
        /// Paths relative to the Node folder; NodeDirectory.Resolve checks each one before the
        /// shared instance is built.
        /// </summary>
        internal static readonly string[] RequiredFiles =
        {
            ScriptFileName,
            @"node_modules\esbuild\package.json",
            @"node_modules\esbuild\lib\main.js",
            @"node_modules\less\package.json",
            @"node_modules\less\index.js",
            @"node_modules\@esbuild\win32-x64\esbuild.exe"
        };

        public static NodeJsProcess Instance => _instance.Value;

        /// <summary>
        /// Always uses node.exe inside the given folder and ignores the executable setting.
        /// </summary>
        internal NodeJsProcess(IFileHelper fileHelper, IDiagnosticsProcess diagnosticsProcess, string nodeDirectory)
            : this(fileHelper, diagnosticsProcess, Path.Combine(nodeDirectory, NodeDirectory.NodeExeFileName), nodeDirectory)
        {
        }

        internal NodeJsProcess(IFileHelper fileHelper, IDiagnosticsProcess diagnosticsProcess, string nodeExecutable, string nodeDirectory)
        {
            this._fileHelper = fileHelper;
            this._diagnosticsProcess = diagnosticsProcess;
            this._nodeExecutable = nodeExecutable;
            this._nodeDirectory = nodeDirectory;
            // Construction starts the process at once, so a built instance is ready to serve
            // requests.
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                var nodeExePathToUse = this._nodeExecutable;
                // Checked again here because the internal constructors skip NodeDirectory.Resolve
                // and would otherwise start a missing file.
                if (!this._fileHelper.Exists(nodeExePathToUse))
                {
                    throw new FileNotFoundException("Required CALRELIO Node executable is missing: " + nodeExePathToUse + ". Repair the CALRELIO installation using the installer.", nodeExePathToUse);
                }

                var scriptFilePath = Path.Combine(this._nodeDirectory, ScriptFileName);
                if (!this._fileHelper.Exists(scriptFilePath))
                {
                    throw new FileNotFoundException("Required CALRELIO Node script is missing: " + scriptFilePath + ". Repair the CALRELIO installation using the installer.", scriptFilePath);
                }

                this._diagnosticsProcess.Start(nodeExePathToUse, scriptFilePath, this._nodeDirectory);
            }
            catch (Exception ex)
            {
                // Every startup failure, including the missing-file cases above, surfaces wrapped
                // in this exception with the cause as InnerException.
                throw new Exception("Failed to initialize NodeJsProcess.", ex);
            }
        }

        public string ExecuteRequest(object request)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(nameof(NodeJsProcess));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request), "Request cannot be null.");
            }

            // Serializes the write/read pair across threads; callers wait here while another
            // request is in flight.
            lock (this._lock)
            {
                try
                {
                    var requestJson = JsonConvert.SerializeObject(request);
                    this._diagnosticsProcess.WriteToStandardInput(requestJson);

                    string responseJson = this._diagnosticsProcess.ReadFromStandardOutput();
                    if (string.IsNullOrWhiteSpace(responseJson))
                    {
                        throw new InvalidOperationException("Nodejs returned an empty response.");
                    }

                    JObject responseObject;
                    try
                    {
                        responseObject = JObject.Parse(responseJson);
                    }
                    catch (JsonException ex)
                    {
                        throw new FormatException("Failed to parse response json from nodejs.", ex);
                    }

                    // A missing or null "success" counts as failure. Example:
                    // {"success":true,"response":"a{}"} returns "a{}", while {"error":"bad"}
                    // throws with message "Nodejs error: bad".
                    var success = responseObject.Value<bool?>("success") ?? false;
                    if (success)
                    {
                        return responseObject.Value<string>("response");
                    }

                    var errorMessage = responseObject.Value<string>("error") ?? "Unknown nodejs error.";
                    throw new InvalidOperationException(string.Format("Nodejs error: {0}", errorMessage));
                }
                catch (Exception e)
                {
                    // Every failure inside, including the empty response and parse errors, reaches
                    // the caller wrapped in a general Exception with the original as
                    // InnerException.
                    throw new Exception("Failed to execute NodeJsProcess request.", e);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the shared Instance makes every later ExecuteRequest through it throw, because
        /// the Lazy keeps returning the same object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }

            if (disposing)
            {
                (this._diagnosticsProcess as IDisposable)?.Dispose();
            }

            this._disposed = true;
        }
    }
}
