using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Helper for invoking the diagnostics dump utility as an external process.
    /// </summary>
    public class DiagnosticsProcess : IDiagnosticsProcess
    {
        private Process _process;
        private StreamWriter _stdin;
        private StreamReader _stdout;
        private StreamReader _stderr;
        private Task<string> _standardError;
        private bool _disposed;

        /// <summary>
        /// Starts a new instance of the <see cref="Process"/> class using the specified <paramref name="startInfo"/>.
        /// </summary>
        protected virtual Process StartProcess(ProcessStartInfo startInfo)
        {
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Starts a new instance of the diagnostics process.
        /// </summary>
        /// <param name="fileName">Path and filename of the diagnostics process executable.</param>
        /// <param name="arguments">
        /// Arguments passed to the diagnostics process, e.g. path to the configuration
        /// file to excute (config.json).
        /// </param>
        /// <param name="workingDirectory">Working directory of the diagnostics process.</param>
        public void Start(string fileName, string arguments, string workingDirectory)
        {
            try
            {
                // The whole argument string is quoted as one argument with inner quotes escaped.
                // For example, C:\a b\config.json becomes "C:\a b\config.json", and a"b becomes
                // "a\"b". The tool therefore always receives exactly one argument.
                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = "\"" + (arguments ?? string.Empty).Replace("\"", "\\\"") + "\"",
                    WorkingDirectory = workingDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                _process = StartProcess(startInfo);
                // UTF-8 without a byte order mark, so the first line the tool reads has no BOM
                // bytes in front. AutoFlush sends each write immediately.
                _stdin = new StreamWriter(
                    _process.StandardInput.BaseStream,
                    new UTF8Encoding(false))
                {
                    AutoFlush = true
                };
                // Reads the raw output stream as UTF-8 instead of the process's default console
                // encoding.
                _stdout = new StreamReader(
                    _process.StandardOutput.BaseStream,
                    Encoding.UTF8);
                _stderr = _process.StandardError;
                // Stderr is drained in the background from the start so the child cannot block on
                // a full error pipe while stdout is being read. The text is kept for error
                // messages.
                _standardError = _stderr.ReadToEndAsync();
            }
            catch (Exception exception)
            {
                throw new Exception("Failed to start diagnostics process.", exception);
            }
        }

        /// <summary>
        /// Writes the contents of input to the standard input to provide input to the diagnostics process.
        /// </summary>
        /// <param name="input">The value to write to the standard input.</param>
        public void WriteToStandardInput(string input)
        {
            if (_stdin == null)
            {
                throw new InvalidOperationException("Diagnostics process has not been started or has already exited.");
            }

            try
            {
                _stdin.Write(input);
                // Lines end with "\n" only, not Environment.NewLine.
                _stdin.Write("\n");
                _stdin.Flush();
            }
            catch (IOException exception)
            {
                // A write usually fails because the process has exited. Its stderr text is added
                // to the error when there is any.
                string errorMessage = ReadTerminalError();
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    throw new IOException("Diagnostics process input failed: " + errorMessage, exception);
                }
                // Rethrows the original exception when stderr is empty.
                throw;
            }
        }

        /// <summary>
        /// Reads a line of the standard output stream of the diagnostics process.
        /// </summary>
        /// <return>The next line from the output stream, or null if the end of the stream.</return>
        public string ReadFromStandardOutput()
        {
            if (_stdout == null)
            {
                throw new InvalidOperationException("Diagnostics process has not been started or has already exited.");
            }

            string line = _stdout.ReadLine();
            // End of stream. This throws only if stderr has text; otherwise null is returned to
            // the caller.
            if (line == null)
            {
                string errorMessage = ReadTerminalError();
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    throw new InvalidOperationException("Diagnostics process exited: " + errorMessage);
                }
            }

            return line;
        }

        private string ReadTerminalError()
        {
            try
            {
                // Waits at most 1000 ms for stderr to complete. A slower or faulted read yields an
                // empty string.
                return _standardError != null && _standardError.Wait(1000) ? _standardError.Result.Trim() : string.Empty;
            }
            catch (AggregateException)
            {
                return string.Empty;
            }
        }

        #region IDisposable implementation

        /// <summary>
        /// Releases all resources used by this <see cref="DiagnosticsProcess"/> object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Cleanup managed resources
                if (_process != null)
                {
                    try
                    {
                        // The process may exit between the check and Kill, so exceptions here are
                        // ignored.
                        if (!_process.HasExited)
                        {
                            _process.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                _stdin?.Dispose();
                _stdout?.Dispose();
                // This is the process's own reader, disposed alongside the ones created in Start.
                _stderr?.Dispose();
                _process?.Dispose();
            }

            _disposed = true;
        }
        #endregion
    }
}
