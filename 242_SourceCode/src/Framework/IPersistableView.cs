using System.ComponentModel.Design;

namespace SourceCode.Framework
{
	/// <summary>
	/// A design view that keeps the selection of the objects it shows.
	/// </summary>
	public interface IPersistableView
	{
		ISelectionService Selection { get; }
	}
}
