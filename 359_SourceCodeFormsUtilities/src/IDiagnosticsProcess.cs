/*
 * Contract for starting a child process and trading single text lines with it.
 */
namespace SourceCode.Forms.Utilities
{
	public interface IDiagnosticsProcess
	{
		void Start(string fileName, string arguments, string workingDirectory);

		void WriteToStandardInput(string input);

		string ReadFromStandardOutput();
	}
}
