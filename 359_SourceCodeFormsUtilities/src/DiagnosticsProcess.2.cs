/*
 * Starts a child process with stdin, stdout and stderr redirected and no window, then trades
 * newline-terminated text lines with it: WriteToStandardInput sends one line and
 * ReadFromStandardOutput blocks until one line comes back. Start must run first, since both calls
 * throw while their stream field is still null. Dispose closes both streams and kills the child if
 * it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SourceCode.Forms.Utilities
{
	public class DiagnosticsProcess : IDiagnosticsProcess, IDisposable
	{
		private Process _process;
		private StreamWriter _stdin;
		private StreamReader _stdout;
		private bool _disposed;

		/// <summary>
		/// Start uses whatever this returns, so overriding it changes how the child process is
		/// created.
		/// </summary>
		protected virtual Process StartProcess(ProcessStartInfo startInfo) => Process.Start(startInfo);

		public void Start(string fileName, string arguments, string workingDirectory)
		{
			try
			{
				var startInfo = new ProcessStartInfo
				{
					FileName = fileName,
					Arguments = arguments,
					WorkingDirectory = workingDirectory,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true
				};

				_process = StartProcess(startInfo);

				// Drain the error stream so the child never blocks on a full pipe.
				_process.BeginErrorReadLine();

				// UTF8Encoding(false) writes no byte-order mark, so the child's first input line
				// does not start with one; AutoFlush pushes each Write into the pipe at once.
				_stdin = new StreamWriter(_process.StandardInput.BaseStream, new UTF8Encoding(false))
				{
					AutoFlush = true
				};

				_stdout = new StreamReader(_process.StandardOutput.BaseStream, Encoding.UTF8);
			}
			catch (Exception ex)
			{
				// Any failure, including one from StartProcess, is rethrown with the cause kept as
				// the inner exception.
				throw new Exception("Failed to start diagnostics process.", ex);
			}
		}

		public void WriteToStandardInput(string input)
		{
			if (_stdin == null)
			{
				throw new InvalidOperationException("Diagnostics process has not been started or has already exited.");
			}

			_stdin.Write(input);
			// A bare "\n" ends each request, so the child can split its input into one request per
			// line.
			_stdin.Write("\n");
			_stdin.Flush();
		}

		public string ReadFromStandardOutput()
		{
			if (_stdout == null)
			{
				throw new InvalidOperationException("Diagnostics process has not been started or has already exited.");
			}

			// Blocks until a whole line arrives and returns null at end of stream, for example
			// once the child has exited.
			return _stdout.ReadLine();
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
				_stdin?.Dispose();
				_stdout?.Dispose();

				if (_process != null)
				{
					try
					{
						// Checking HasExited or killing can throw, and the catch ignores that so
						// the process object is still disposed below.
						if (!_process.HasExited)
						{
							_process.Kill();
						}
					}
					catch (Exception)
					{
						// Ignored.
					}

					_process.Dispose();
				}
			}

			_disposed = true;
		}
	}
}
