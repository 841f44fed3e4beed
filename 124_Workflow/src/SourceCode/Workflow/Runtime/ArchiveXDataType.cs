/*
 * Lists the sbyte type codes for archive values; no member uses 12.
 */
using System;

namespace SourceCode.Workflow.Runtime
{
	public enum ArchiveXDataType : sbyte
	{
		String = 0,
		Int64 = 1,
		Int32 = 2,
		Int16 = 3,
		DateTime = 4,
		Bool = 5,
		Double = 6,
		Decimal = 7,
		Object = 8,
		Char = 9,
		Byte = 10,
		ByteArray = 11,
		Guid = 13,
	}
}
