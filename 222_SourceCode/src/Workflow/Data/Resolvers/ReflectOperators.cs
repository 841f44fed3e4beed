/*
 * Applies a type's own static operator method through reflection, choosing the method by the
 * runtime types of the operands.
 */
using System.Reflection;

namespace SourceCode.Workflow.Data.Resolvers
{
	internal static class ReflectOperators
	{
		private const string OperatorFormat = "op_{0}";
		private const string errorFormat = "{0} {1} {2}";

		/// <summary>
		/// Looks for op_&lt;op&gt; on x's type first, then on y's, so an op named Addition looks
		/// for op_Addition; a one-parameter operator gets only x. The result is null when x is
		/// null, when neither type has a match, or when y is null and x's type has none.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		public static object OperatorAny(object x, ClrOperator op, object y)
		{
			if (x == null)
				return null;

			string methodName = string.Format(OperatorFormat, op);
			MethodInfo operatorMethod = FindOperator(x, x, methodName, y);
			if (operatorMethod == null)
			{
				if (y == null)
					return null;

				operatorMethod = FindOperator(y, x, methodName, y);
				if (operatorMethod == null)
					return null;

				if (operatorMethod.GetParameters().Length == 1)
					return operatorMethod.Invoke(y, new object[] { x });
				else
					return operatorMethod.Invoke(y, new object[] { x, y });
			}
			else
			{
				if (operatorMethod.GetParameters().Length == 1)
					return operatorMethod.Invoke(x, new object[] { x });
				else
					return operatorMethod.Invoke(x, new object[] { x, y });
			}
		}

		/// <summary>
		/// Parameter types must equal the operand types exactly, with no conversions or base types;
		/// a null b matches any second parameter type.
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		static MethodInfo FindOperator(object target, object a, string methodName, object b)
		{
			foreach (MethodInfo m in target.GetType().GetMethods(
				BindingFlags.Static |
				BindingFlags.Public |
				BindingFlags.FlattenHierarchy))
			{
				if (m.Name == methodName)
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1)
					{
						if (p[0].ParameterType == a.GetType())
							return m;
					}
					else
					{
						if (p[0].ParameterType == a.GetType())
						{
							// 2nd param = nullable. expecting same type or null
							if (b == null || p[1].ParameterType == b.GetType())
								return m;
						}
					}
				}
			}

			return null;
		}
	}
}
