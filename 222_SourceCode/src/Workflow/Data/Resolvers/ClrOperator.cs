/*
 * Lists CLR operators; each name prefixed with op_, such as op_Addition, is the method name .NET
 * gives that overloaded operator.
 */
namespace SourceCode.Workflow.Data.Resolvers
{
	enum ClrOperator
	{
		UnaryPlus,
		UnaryNegation,
		LogicalNot,
		OnesComplement,
		Increment,
		Decrement,
		True,
		False,
		Addition,
		Subtraction,
		Multiply,
		Division,
		Modulus,
		BitwiseAnd,
		BitwiseOr,
		ExclusiveOr,
		LeftShift,
		RightShift,
		Equality,
		Inequality,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual
	}
}
