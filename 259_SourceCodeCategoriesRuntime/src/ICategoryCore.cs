/*
 * Host services for category code: impersonating the session user, reverting to its own identity,
 * and logging messages and exceptions.
 */
using System;

namespace SourceCode.Categories.Runtime
{
	public interface ICategoryCore
	{
		IDisposable ImpersonateSessionUser();
		IDisposable RevertToSelf();

		void Log(LogMessage message, params object[] args);
		void LogException(LogMessage message, Exception ex, params object[] args);
	}
}
