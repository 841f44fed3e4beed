/*
 * Info and error logging, each message tagged with a source string.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface ISyncProviderLogger
	{
		void LogInfoMessage(string messageSource, string messageString);

		void LogErrorMessage(string messageSource, string messageString);
	}
}
