namespace SourceCode.Framework
{
	/// <summary>
	/// The buttons a modal window can show, and the one last clicked.
	/// </summary>
	public enum ModalWindowButtonTypes
	{
		None,
		OK,
		Ok,
		Cancel,
		Yes,
		No,
		Back,
		Previous,
		Next,
		Finish,
		Done,
		Close,
		Reset,
		Retry,
		Continue,
		Save,
		Help,
		Info,
		MWB_OK = OK
	}
}
