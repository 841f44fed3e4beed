using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents the method type (e.g. read, create)
	/// </summary>
	public enum MethodDefinitionType
	{
		/// <summary>
		/// Represents a read method
		/// </summary>
		read,
		/// <summary>
		/// Represents a create method
		/// </summary>
		create,
		/// <summary>
		/// Represents an update method
		/// </summary>
		update,
		/// <summary>
		/// Represents a delete method
		/// </summary>
		delete,
		/// <summary>
		/// Represents a list method
		/// </summary>
		list,

		/// <summary>
		/// Represents a process method
		/// </summary>
		execute 		
	}
}
