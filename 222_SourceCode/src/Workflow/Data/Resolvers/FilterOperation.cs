/*
 * FilterOp holds And and Or; FilterOperation lists comparisons plus the IsNull and NotIsNull
 * tests.
 */
namespace SourceCode.Workflow.Data.Resolvers
{
	enum FilterOp
	{
		And,
		Or
	}

	enum FilterOperation
	{
		Equals,
		NotEquals,
		GreaterThan,
		LessThan,
		StartsWith,
		EndsWith,
		Contains,
		IsNull,
		NotIsNull
	}
}
