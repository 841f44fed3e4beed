namespace SourceCode.KO
{
	/// <summary>
	/// Direction a field is copied between a parent and a child process.
	/// </summary>
	public enum IPCBindDirection
	{
		In = 0,
		Out = 1,
		InOut = 2
	}
}
