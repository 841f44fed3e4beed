using System.Configuration;

namespace SourceCode.MessageBus.Configuration.MessageBus
{
	/// <summary>
	/// Server choice mode; Automatic, the first member and value 0, is the config default.
	/// </summary>
	public enum ServerSelection
	{
		Automatic,
		Disabled,
		Forced
	}
}
