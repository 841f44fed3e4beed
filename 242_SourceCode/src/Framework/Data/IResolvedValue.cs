using System;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// A value resolved from runtime data, with the type and list shape the runtime data gave it.
	/// </summary>
	public interface IResolvedValue
	{
		object Value { get; }
		Type ValueType { get; }
		bool IsList { get; }
		ListType ListType { get; }
	}
}
