namespace SourceCode.Forms.Utilities
{
    using System;
    using System.Text;

    /// <summary>
    /// Minifies JavaScript and CSS by sending requests to a Node process running esbuild. The
    /// default process is created only on the first minify call.
    /// </summary>
    public class Minifier : IMinifier, IDisposable
    {
        private readonly Lazy<INodeJsProcess> _nodeJsProcess;

        /// <summary>
        /// When true, Dispose also disposes the process. The default constructor leaves it false:
        /// the shared NodeJsProcess.Instance serves every other default Minifier too.
        /// </summary>
        private readonly bool _ownsNodeJsProcess;

        private bool _disposed;

        public Minifier()
        {
            _nodeJsProcess = new Lazy<INodeJsProcess>(() => NodeJsProcess.Instance);
            _ownsNodeJsProcess = false;
        }

        /// <summary>
        /// The caller keeps ownership of the injected process, and Dispose here leaves it running.
        /// </summary>
        internal Minifier(INodeJsProcess nodeJsProcess)
        {
            _nodeJsProcess = new Lazy<INodeJsProcess>(() => nodeJsProcess);
            _ownsNodeJsProcess = false;
        }

        /// <summary>
        /// The loader value is passed through to esbuild in the request; the default is "js".
        /// </summary>
        public string MinifyJavaScript(string code, string esBuildMinifyLoader = "js")
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Minifier));
            }

            // Disposed state and empty input throw before the try, so they reach the caller
            // unwrapped.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentException("Input code cannot be null or whitespace.", nameof(code));
            }

            // Any other failure, including Node startup, is rethrown wrapped with the cause as the
            // inner exception. Lazy caches a startup exception, so later calls fail the same way.
            try
            {
                // Handle invisible HTML/Markdown whitespace characters that can break esbuild
                // U+00A0 (NBSP), U+200B (ZWSP), U+202F (NNBSP), U+FEFF (BOM), U+200E (LRM/RLM)
                // We normalize these to standard spaces only to prevent esbuild syntax errors.
                code = NormalizeWhitespace(code);

                var req = new JSMinifyRequest("minifyjs", code, esBuildMinifyLoader);
                return _nodeJsProcess.Value.ExecuteRequest(req);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to minify javascript code.", ex);
            }
        }

        /// <summary>
        /// Never throws. On any failure, including disposed state or empty input, the input comes
        /// back unminified behind an error comment.
        /// </summary>
        public string MinifyCss(string code)
        {
            var minifiedCode = string.Empty;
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

                // Handle invisible HTML/Markdown whitespace characters that can break esbuild
                // U+00A0 (NBSP), U+200B (ZWSP), U+202F (NNBSP), U+FEFF (BOM), U+200E (LRM/RLM)
                // We normalize these to standard spaces only to prevent esbuild syntax errors.
                var req = new CSSMinifyRequest("minifycss", NormalizeWhitespace(code));
                minifiedCode = _nodeJsProcess.Value.ExecuteRequest(req);
            }
            catch (Exception ex)
            {
                var errorMsg = string.Format("Unable to minify CSS exception message:{0} ", ex.Message);
                minifiedCode = this.GenerateErrorResponse(code, errorMsg);
            }
            return minifiedCode;
        }

        private string GenerateErrorResponse(string input, string error)
        {
            var buffer = new StringBuilder();
            buffer.Append("/* ");
            buffer.Append("MinifyError").Append("\r\n");
            buffer.Append(error.ToString()).Append("\r\n");
            buffer.Append(" */\r\n");
            buffer.Append(input);
            return buffer.ToString();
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

            if (disposing)
            {
                // Only a process this instance owns is disposed, and only if it was already
                // created, so disposing an unused Minifier never starts Node.
                if (_ownsNodeJsProcess && _nodeJsProcess.IsValueCreated)
                {
                    (_nodeJsProcess.Value as IDisposable)?.Dispose();
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Replaces invisible whitespace characters with standard spaces to prevent esbuild syntax errors.
        /// </summary>
        /// <remarks>
        /// Normalized characters:
        /// U+00A0 (NBSP) - No-Break Space
        /// U+200B (ZWSP) - Zero Width Space
        /// U+202F (NNBSP) - Narrow No-Break Space
        /// U+FEFF (BOM) - Byte Order Mark
        /// U+200E/U+200F (LRM/RLM) - Left-to-Right/Right-to-Left marks
        ///
        /// Example:
        /// Input:  code with "const x = 1;​" (invisible U+200B after semicolon)
        /// Output: code with "const x = 1; " (visible space) - prevents esbuild "Unexpected invalid token" error
        /// </remarks>
        private static string NormalizeWhitespace(string code)
        {
            // Each character becomes exactly one space, so length and positions stay the same.
            // This also applies inside string literals and comments.
            return code
                .Replace('\u00A0', ' ')
                .Replace('\u200B', ' ')
                .Replace('\u202F', ' ')
                .Replace('\uFEFF', ' ')
                .Replace('\u200E', ' ')
                .Replace('\u200F', ' ');
        }
    }
}
