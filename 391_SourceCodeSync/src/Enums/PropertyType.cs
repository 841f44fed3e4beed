/*
 * Byte-backed codes for property value types: scalar kinds use 0 to 18, and list kinds start at
 * 32.
 */
namespace SourceCode.Sync.Enums
{
	public enum PropertyType : byte
	{
		Object = 0,
		Boolean = 1,
		Char = 2,
		SByte = 3,
		Byte = 4,
		Int16 = 5,
		UInt16 = 6,
		Int32 = 7,
		UInt32 = 8,
		Int64 = 9,
		UInt64 = 10,
		Single = 11,
		Double = 12,
		Decimal = 13,
		DateTime = 14,
		DateTimeOffset = 15,
		TimeSpan = 16,
		String = 17,
		Guid = 18,
		/// <summary>
		/// Each list code is its scalar code plus 32, so Int32 (7) pairs with Int32List (39).
		/// </summary>
		List = 32,
		BooleanList = 33,
		CharList = 34,
		SByteList = 35,
		ByteList = 36,
		Int16List = 37,
		UInt16List = 38,
		Int32List = 39,
		UInt32List = 40,
		Int64List = 41,
		UInt64List = 42,
		SingleList = 43,
		DoubleList = 44,
		DecimalList = 45,
		DateTimeList = 46,
		DateTimeOffsetList = 47,
		TimeSpanList = 48,
		StringList = 49,
		GuidList = 50
	}
}
