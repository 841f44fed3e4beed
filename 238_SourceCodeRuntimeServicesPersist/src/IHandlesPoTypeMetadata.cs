using SourceCode.Runtime.Services.Extensibility;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.PersistableObjects
{
	/// <summary>
	/// An object which can be used to get metadata for PO types.
	/// </summary>
	public interface IHandlesPoTypeMetadata : IHandlesTypeMetadata
	{
		/// <summary>
		/// Arrays let one handler claim several PO type names and assemblies.
		/// </summary>
		string[] PoTypeName { get; }
		string[] PoTypeAssembly { get; }
	}
}
