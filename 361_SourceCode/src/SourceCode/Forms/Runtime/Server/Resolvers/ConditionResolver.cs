/*
 * Turns a ConditionModel's Operator string into a new condition object, or null when the string is
 * unknown.
 */
using SourceCode.Forms.Runtime.Server.Execution.Conditions;
using SourceCode.Forms.Runtime.Server.Model;

namespace SourceCode.Forms.Runtime.Server.Resolvers
{
	internal class ConditionResolver : IConditionResolver
	{
		#region IConditionResolver Members
		public BaseCondition Resolve(ConditionModel item)
		{
			// A string switch compares exactly and is case-sensitive, so "equals" or "Equals "
			// both fall to the default. The logical And and Or and the grouping Bracket are
			// resolved the same way as the comparisons.
			switch (item.Operator)
			{
				case "Equals":
					return new Equals();
				case "NotEquals":
					return new NotEquals();
				case "Contains":
					return new Contains();
				case "IsBlank":
					return new IsBlank();
				case "IsNotBlank":
					return new IsNotBlank();
				case "StartsWith":
					return new StartsWith();
				case "EndsWith":
					return new EndsWith();
				case "GreaterThan":
					return new GreaterThan();
				case "GreaterThanEquals":
					return new GreaterThanEquals();
				case "LessThan":
					return new LessThan();
				case "LessThanEquals":
					return new LessThanEquals();
				case "And":
					return new And();
				case "Or":
					return new Or();
				case "Bracket":
					return new Bracket();
				// Unknown operators give null, and ServerEventRuntime skips the condition without
				// changing the handler's verified state.
				default:
					return null;
			}
		}
		#endregion
	}
}
