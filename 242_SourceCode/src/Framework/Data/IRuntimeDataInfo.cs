using System;
using System.Collections.Generic;

namespace SourceCode.Framework.Data
{
	/// <summary>
	/// The type, list shape and access of a value described by runtime data, with extra settings
	/// for its resolver.
	/// </summary>
	public interface IRuntimeDataInfo
	{
		Type ValueType { get; set; }
		bool IsList { get; set; }
		bool CanRead { get; set; }
		bool CanWrite { get; set; }
		Dictionary<string, string> Properties { get; }
		ListType ListType { get; set; }
	}
}
