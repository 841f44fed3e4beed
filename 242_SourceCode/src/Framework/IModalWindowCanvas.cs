namespace SourceCode.Framework
{
	/// <summary>
	/// The canvas a modal window lays its content on; content reaches its window through it.
	/// </summary>
	public interface IModalWindowCanvas
	{
		IModalWindow ModalWindow { get; }
	}
}
