using System.ComponentModel;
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
		/// Arrays let one handler claim several PO type names and assemblies. An export without
		/// <see cref="HandlesPoTypeAttribute"/> has none, and is still imported.
		/// </summary>
		[DefaultValue(null)]
		string[] PoTypeName { get; }
		[DefaultValue(null)]
		string[] PoTypeAssembly { get; }
	}
}
