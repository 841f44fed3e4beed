namespace SourceCode.KO
{
	/// <summary>
	/// How far a client connection has come in signing on: a packet is served only at Ok.
	/// </summary>
	public enum AuthState
	{
		none = 0,
		Authenticated = 1,
		Ok = 2
	}
}
