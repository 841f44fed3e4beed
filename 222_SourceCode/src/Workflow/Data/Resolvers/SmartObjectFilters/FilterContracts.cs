/*
 * These are separate types from the same-named FilterOp and FilterOperation in the parent
 * namespace, so values need a cast to cross over.
 */
using SourceCode.SmartObjects.Client;
using System.Xml.Serialization;
using SourceCode.Workflow.Data.Resolvers;

namespace SourceCode.Workflow.Data.Resolvers.SmartObjectFilters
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
