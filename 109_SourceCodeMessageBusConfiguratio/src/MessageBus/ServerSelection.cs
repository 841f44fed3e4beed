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
		Forced,
		// The modes the message bus server monitor runs: keep the role on this server, or hand it
		// to any running server, looked up once or checked every minute.
		ThisServerOnly,
		AnyServerCached,
		AnyServerNow
	}
}
