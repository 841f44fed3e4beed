/*
 * V1 byte-backed operation codes, each marked EnumMember for data-contract serialization, numbered
 * from Add = 0 to Concat = 30.
 */
using System.Runtime.Serialization;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
	/// <summary>
	/// The underlying byte values follow declaration order, so moving or inserting a member shifts
	/// every later value and changes what any stored number means.
	/// </summary>
	enum Operation : byte
	{
		[EnumMember]
		Add,
		[EnumMember]
		Subtract,
		[EnumMember]
		Multiply,
		[EnumMember]
		Divide,
		[EnumMember]
		Integer1,
		[EnumMember]
		Integer2,
		[EnumMember]
		Integer4,
		[EnumMember]
		Integer8,
		[EnumMember]
		Single,
		[EnumMember]
		Double,
		[EnumMember]
		Decimal,
		[EnumMember]
		String1,
		[EnumMember]
		String2,
		[EnumMember]
		String4,
		[EnumMember]
		Placeholder,
		[EnumMember]
		And,
		[EnumMember]
		Or,
		[EnumMember]
		Xor,
		[EnumMember]
		Not,
		[EnumMember]
		True,
		[EnumMember]
		False,
		[EnumMember]
		LessThan,
		[EnumMember]
		GreaterThan,
		[EnumMember]
		EqualTo,
		[EnumMember]
		NotEqualTo,
		[EnumMember]
		LessThanOrEqual,
		[EnumMember]
		GreaterThanOrEqual,
		[EnumMember]
		Negate,
		[EnumMember]
		BoolFormat,
		[EnumMember]
		Format,
		[EnumMember]
		Concat
	}
}
