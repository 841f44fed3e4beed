namespace SourceCode.Framework
{
	/// <summary>
	/// File content that must release what it loaded when its project is unloaded.
	/// </summary>
	public interface IUnloadableFileContent
	{
		void Unload();
	}
}
