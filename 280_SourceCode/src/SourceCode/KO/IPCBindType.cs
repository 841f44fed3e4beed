namespace SourceCode.KO
{
	/// <summary>
	/// What an IPC binding reads or writes; stored as a byte.
	/// </summary>
	public enum IPCBindType
	{
		ProcData = 0,
		ProcXml = 1,
		ActData = 2,
		ActXml = 3,
		// Bound, as an XML field, to the started process: the shapes pass its item references so.
		Folio = 4
	}
}
