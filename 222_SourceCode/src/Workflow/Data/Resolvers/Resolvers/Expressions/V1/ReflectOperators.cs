/*
 * Applies a CLR operator to boxed operands at run time through reflection. OperatorAny builds the
 * op_ name from the ClrOperator value, asks FindOperator for a match on the left operand's type,
 * then on the right's, and invokes it. Matches need exact parameter types in (x, y) order, and
 * null is returned when x is null or nothing matches.
 */
using System;
using System.Reflection;

namespace SourceCode.Workflow.Data.Resolvers.Resolvers.Expressions.V1
{
	static class ReflectOperators
	{
		private const string OperatorFormat = "op_{0}";
		private const string errorFormat = "{0} {1} {2}";

		[System.Diagnostics.DebuggerNonUserCode()]
		public static object OperatorAny(object x, ClrOperator op, object y)
		{
			if (x == null)
				return null;

			if (x != null) { string xName = x.GetType().FullName; }
			if (y != null) { string yName = y.GetType().FullName; }

			string methodName = String.Format(OperatorFormat, op);

			// For example, two decimals with Addition give op_Addition, found on decimal as
			// (decimal, decimal) and invoked to return their sum.
			MethodInfo operatorInfo = FindOperator(x, x, methodName, y);
			if (operatorInfo == null)
			{
				if (y == null)
					return null;
				// Parameters are still matched as (x, y), so this finds mixed-type operators
				// declared on the right operand's type.
				operatorInfo = FindOperator(y, x, methodName, y);
				if (operatorInfo == null)
					return null;
				if (operatorInfo.GetParameters().Length == 1)
					return operatorInfo.Invoke(y, new object[] { x });
				return operatorInfo.Invoke(y, new object[] { x, y });
			}
			if (operatorInfo.GetParameters().Length == 1)
				return operatorInfo.Invoke(x, new object[] { x });
			return operatorInfo.Invoke(x, new object[] { x, y });

		}

		[System.Diagnostics.DebuggerNonUserCode()]
		private static MethodInfo FindOperator(object target, object a, string methodName, object b)
		{
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
			{
				if (m.Name == methodName)
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1)
					{
						if (p[0].ParameterType == a.GetType())
							return m;
					}
					else if (p[0].ParameterType == a.GetType())
					{
						if (b == null || p[1].ParameterType == b.GetType())
							return m;
					}
				}
			}
			return null;
		}
	}
}
