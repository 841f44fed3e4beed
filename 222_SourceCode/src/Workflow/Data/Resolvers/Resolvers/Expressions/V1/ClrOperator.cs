/*
 * V1 set of CLR operator names, with EnumMember on each value for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
	/// <summary>
	/// ReflectOperators formats a member with "op_{0}", so its name must stay the exact CLR
	/// operator method name; renaming one breaks that lookup and changes its serialized name.
	/// </summary>
	enum ClrOperator
	{
		[EnumMember]
		UnaryPlus,
		[EnumMember]
		UnaryNegation,
		[EnumMember]
		LogicalNot,
		[EnumMember]
		OnesComplement,
		[EnumMember]
		Increment,
		[EnumMember]
		Decrement,
		[EnumMember]
		True,
		[EnumMember]
		False,
		[EnumMember]
		Addition,
		[EnumMember]
		Subtraction,
		[EnumMember]
		Multiply,
		[EnumMember]
		Division,
		[EnumMember]
		Modulus,
		[EnumMember]
		BitwiseAnd,
		[EnumMember]
		BitwiseOr,
		[EnumMember]
		ExclusiveOr,
		[EnumMember]
		LeftShift,
		[EnumMember]
		RightShift,
		[EnumMember]
		Equality,
		[EnumMember]
		Inequality,
		[EnumMember]
		GreaterThan,
		[EnumMember]
		GreaterThanOrEqual,
		[EnumMember]
		LessThan,
		[EnumMember]
		LessThanOrEqual
	}
}
