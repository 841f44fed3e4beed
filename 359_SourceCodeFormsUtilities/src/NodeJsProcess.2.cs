/*
 * Runs a bundled Node.js script as a long-lived child process and sends it JSON requests, one line
 * each. On construction it makes sure a temp folder holds node_modules, node.exe and
 * node_script.js, extracting or copying any missing one from embedded resources, and then starts
 * node with the script. ExecuteRequest serializes a request, writes it, reads one reply line and
 * returns the reply's response field when success is true; any other outcome throws. Instance is
 * one shared process that is built on first use.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace SourceCode.Forms.Utilities
{
	public class NodeJsProcess : INodeJsProcess, IDisposable
	{
		/// <summary>
		/// Lazy is thread-safe by default, so concurrent first reads of Instance build a single
		/// process. If the constructor throws, Lazy caches that exception and every later read of
		/// Instance rethrows it.
		/// </summary>
		private static readonly Lazy<NodeJsProcess> _instance =
			new Lazy<NodeJsProcess>(() => new NodeJsProcess(new DirectoryHelper(), new FileHelper(), new DiagnosticsProcess(), new EmbeddedResourceHelper()));
		public static NodeJsProcess Instance => _instance.Value;

		private readonly IDirectoryHelper _directoryHelper;
		private readonly IFileHelper _fileHelper;
		private readonly IDiagnosticsProcess _diagnosticsProcess;
		private readonly IEmbeddedResourceHelper _embeddedResourceHelper;
		private readonly string _tempDir;
		private readonly object _lock = new object();
		private bool _disposed;

		private NodeJsProcess(IDirectoryHelper directoryHelper, IFileHelper fileHelper, IDiagnosticsProcess diagnosticsProcess, IEmbeddedResourceHelper embeddedResourceHelper)
		{
			_directoryHelper = directoryHelper;
			_fileHelper = fileHelper;
			_diagnosticsProcess = diagnosticsProcess;
			_embeddedResourceHelper = embeddedResourceHelper;
			// The folder is fixed under the user temp path and kept between runs, so files already
			// there are reused and not refreshed.
			_tempDir = Path.Combine(Path.GetTempPath(), "SourceCode.Forms.Utilities.NodeJS");

			Initialize();
		}

		internal NodeJsProcess(IDirectoryHelper directoryHelper, IFileHelper fileHelper, IDiagnosticsProcess diagnosticsProcess, IEmbeddedResourceHelper embeddedResourceHelper, string tempDir)
		{
			_directoryHelper = directoryHelper;
			_fileHelper = fileHelper;
			_diagnosticsProcess = diagnosticsProcess;
			_embeddedResourceHelper = embeddedResourceHelper;
			_tempDir = tempDir;

			Initialize();
		}

		private void Initialize()
		{
			try
			{
				_directoryHelper.CreateDirectory(_tempDir);

				var nodeModulesDir = Path.Combine(_tempDir, "node_modules");
				// Each item is checked on its own, so only the missing ones are extracted; for
				// node_modules, only the folder's existence is tested, not its contents.
				if (!_directoryHelper.Exists(nodeModulesDir))
				{
					// The zip is written into the temp folder, extracted beside it and left in
					// place.
					_embeddedResourceHelper.ExtractZippedEmbeddedResourceToDirectory("SourceCode.Forms.Utilities.NodeJS.node_modules.zip", Path.Combine(_tempDir, "node_modules.zip"), _tempDir);
				}

				var nodeExePath = Path.Combine(_tempDir, "node.exe");
				if (!_fileHelper.Exists(nodeExePath))
				{
					_embeddedResourceHelper.ExtractZippedEmbeddedResourceToDirectory("SourceCode.Forms.Utilities.NodeJS.node.zip", Path.Combine(_tempDir, "node.zip"), _tempDir);
				}

				var nodeScriptPath = Path.Combine(_tempDir, "node_script.js");
				if (!_fileHelper.Exists(nodeScriptPath))
				{
					_embeddedResourceHelper.CopyEmbeddedResourceToFile("SourceCode.Forms.Utilities.NodeJS.node_script.js", nodeScriptPath);
				}

				// The child's working directory is the temp folder that also holds the script and
				// node_modules.
				_diagnosticsProcess.Start(nodeExePath, nodeScriptPath, _tempDir);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to initialize NodeJsProcess.", ex);
			}
		}

		public string ExecuteRequest(object request)
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(nameof(NodeJsProcess));
			}

			if (request == null)
			{
				throw new ArgumentNullException(nameof(request), "Request cannot be null.");
			}

			// The lock keeps each write-then-read pair together, so concurrent callers cannot
			// interleave and pick up each other's reply lines.
			lock (_lock)
			{
				try
				{

					// Default serialization is unindented and escapes newlines inside strings, so
					// the whole request goes out as one line.
					var requestJson = JsonConvert.SerializeObject(request);

					// Send a JSON format object to the Node.js process
					_diagnosticsProcess.WriteToStandardInput(requestJson);

					// Read the response from the Node.js process
					var responseJson = _diagnosticsProcess.ReadFromStandardOutput();

					// A null reply, which comes back once the child's stdout has closed, also ends
					// up here.
					if (string.IsNullOrWhiteSpace(responseJson))
					{
						throw new InvalidOperationException("Nodejs returned an empty response.");
					}

					JObject response;

					try
					{
						response = JObject.Parse(responseJson);
					}
					catch (JsonException jsonException)
					{
						throw new FormatException("Failed to parse response json from nodejs.", jsonException);
					}

					// A missing success field reads as null and counts as failure. For example,
					// {"success":true,"response":"a=1"} returns "a=1", while {"success":false}
					// throws with "Unknown nodejs error.".
					if (response.Value<bool?>("success") == true)
					{
						return response.Value<string>("response");
					}

					var error = response.Value<string>("error") ?? "Unknown nodejs error.";
					throw new InvalidOperationException($"Nodejs error: {error}");
				}
				catch (Exception ex)
				{
					// Every failure here, including the exceptions thrown above, reaches the
					// caller wrapped once more, with the cause as the inner exception.
					throw new Exception("Failed to execute NodeJsProcess request.", ex);
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			// The diagnostics process is disposed only if its type implements IDisposable.
			if (disposing)
			{
				(_diagnosticsProcess as IDisposable)?.Dispose();
			}

			_disposed = true;
		}
	}
}
