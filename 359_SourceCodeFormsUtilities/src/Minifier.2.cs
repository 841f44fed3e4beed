using System;

namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// The default constructor uses the shared process, which this instance does not dispose. A
	/// process passed in is left for its owner to dispose.
	/// </summary>
	public class Minifier : IMinifier, IDisposable
	{
		private readonly Lazy<INodeJsProcess> _nodeJsProcess;
		private readonly bool _ownsNodeJsProcess;
		private bool _disposed;

		public Minifier()
		{
			// Lazy, so the Node.js runtime is only unpacked and started on the first minify call.
			_nodeJsProcess = new Lazy<INodeJsProcess>(() => NodeJsProcess.Instance);
			_ownsNodeJsProcess = false;
		}

		internal Minifier(INodeJsProcess nodeJsProcess)
		{
			_nodeJsProcess = new Lazy<INodeJsProcess>(() => nodeJsProcess);
			_ownsNodeJsProcess = false;
		}

		/// <summary>
		/// These characters are swapped one for one with a space. The length stays the same, but
		/// characters inside strings and literals change too.
		/// </summary>
		private static string NormalizeWhitespace(string code)
		{
			// Not fully sure what they are, but they might be
			// creeping in Forms sometimes. They break esbuild.
			return code.Replace('\u00A0', ' ')  // NBSP
					.Replace('\u200B', ' ')  // Zero-width space
					.Replace('\u202F', ' ')  // Narrow NBSP
					.Replace('\uFEFF', ' ')  // BOM / ZWNBSP
					.Replace('\u200E', ' ')  // LRM
					.Replace('\u200F', ' '); // RLM
		}

		/// <summary>
		/// Minifies javascript code.
		/// </summary>
		public string MinifyJavaScript(string code, string esBuildMinifyLoader = "js")
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(nameof(Minifier));
			}

			if (string.IsNullOrWhiteSpace(code))
			{
				throw new ArgumentException("Input code cannot be null or whitespace.", nameof(code));
			}

			// Every failure is wrapped and rethrown, unlike MinifyCss, which returns the input
			// instead.
			try
			{
				var request = new { command = NodeJsCommand.MinifyJs, code = NormalizeWhitespace(code), loader = esBuildMinifyLoader };

				return _nodeJsProcess.Value.ExecuteRequest(request);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to minify javascript code.", ex);
			}
		}

		/// <summary>
		/// Minifies CSS code.
		/// </summary>
		public string MinifyCss(string code)
		{
			// Never throws. Any failure, including a disposed instance or empty input, returns the
			// original code headed by an error comment.
			var response = string.Empty;

			try
			{
				if (_disposed)
				{
					throw new ObjectDisposedException(nameof(Minifier));
				}

				if (string.IsNullOrWhiteSpace(code))
				{
					throw new ArgumentException("Input code cannot be null or whitespace.", nameof(code));
				}

				var request = new { command = NodeJsCommand.MinifyCss, code = NormalizeWhitespace(code) };
				response = _nodeJsProcess.Value.ExecuteRequest(request);
			}
			catch (Exception ex)
			{
				var msg = $"Unable to minify CSS exception message:{ex.Message} ";
				response = this.GenerateErrorResponse(code, msg);
			}

			return response;
		}
		private string GenerateErrorResponse(string input, string error)
		{
			const string MessageJsMinifyError = "MinifyError";
			var output = new System.Text.StringBuilder();

			output.Append("/* ");
			output.Append(MessageJsMinifyError).Append("\r\n");
			output.Append(error.ToString()).Append("\r\n");
			output.Append(" */\r\n");
			output.Append(input);

			return output.ToString();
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

			// Checking IsValueCreated stops disposal from creating the process only to kill it.
			if (disposing && _ownsNodeJsProcess && _nodeJsProcess.IsValueCreated && _nodeJsProcess.Value is IDisposable disposable)
			{
				disposable.Dispose();
			}

			_disposed = true;
		}
	}
}
