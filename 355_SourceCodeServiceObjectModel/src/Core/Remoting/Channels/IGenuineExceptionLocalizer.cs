using System;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels
{
	/// <summary>
	/// Is used to localise genuine exceptions. Only exceptions that derive from System.Exception can be localiezed. All other types
	/// can't be localized. The resulting localized message is used to overwrite the exception message of a localised exception derived
	/// from <see cref="System.Exception"/>.
	/// </summary>
	public interface IGenuineExceptionLocalizer
	{
		/// <summary>
		/// Returns the localized text for errorId, formatted with messageParameters, which then
		/// replaces the message of the exception.
		/// </summary>
		string Localize(string errorId, params object[] messageParameters);
	}
}
