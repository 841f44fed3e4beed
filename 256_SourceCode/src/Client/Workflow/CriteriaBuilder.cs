/*
 * Translates a LINQ query expression over workflow tasks into a WorklistCriteria.
 * GetWorklistCriteria reduces the tree, passes it through Evaluator.PartialEval, reduces it again,
 * then runs CriteriaVistor over it and calls Apply. During the walk, the visitor copies constant
 * Take and Skip arguments into Count and StartIndex. Inside a Where predicate, it builds a tree of
 * FilterInfo leaves and LogicalInfo nodes in its _pendingFilter field for the comparisons and
 * string matches it recognises. Apply must follow Visit, because it flattens that tree into filter
 * fields added to the criteria from left to right.
 */
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.Client.Workflow
{
	public sealed partial class CriteriaBuilder
	{
		#region Public Methods
		/// <summary>
		/// The rewritten tree is handed back through the ref parameter, with each recognised Take
		/// or Skip call replaced by its source. Reduction runs again after PartialEval, so any
		/// reducible nodes in its result are reduced before the visitor sees them.
		/// </summary>
		public static WorklistCriteria GetWorklistCriteria(ref Expression expression)
		{
			while (expression.CanReduce)
			{
				expression = expression.ReduceAndCheck();
			}
			expression = Evaluator.PartialEval(expression);
			while (expression.CanReduce)
			{
				expression = expression.ReduceAndCheck();
			}
			var criteria = new WorklistCriteria();
			var visitor = new CriteriaVistor(criteria);
			expression = visitor.Visit(expression);
			// Apply reads the pending filter left behind by Visit, so it has to come second;
			// without it the criteria would carry only Count and StartIndex.
			visitor.Apply();
			return criteria;
		}
		#endregion

		/// <summary>
		/// Inner node of the filter tree: Left and Right each hold a FilterInfo or another
		/// LogicalInfo, joined by Logical.
		/// </summary>
		private sealed class LogicalInfo
		{

			#region Constructors
			public LogicalInfo(WCLogical logical, object left, object right)
			{
				Logical = logical;
				Left = left;
				Right = right;
			}
			#endregion

			#region Properties
			public WCLogical Logical { get; private set; }
			public object Left { get; private set; }
			public object Right { get; private set; }
			#endregion
		}

		/// <summary>
		/// Leaf of the filter tree: one comparison of a task field against a value, passed as is to
		/// AddFilterField.
		/// </summary>
		private sealed class FilterInfo
		{

			#region Constructors
			public FilterInfo(WCCompare compare, WCField field, string subField, object value)
			{
				Compare = compare;
				Field = field;
				SubField = subField;
				Value = value;
			}
			#endregion

			#region Properties
			public WCCompare Compare { get; private set; }
			public WCField Field { get; private set; }
			public string SubField { get; private set; }
			public object Value { get; private set; }
			#endregion
		}

		private sealed partial class CriteriaVistor : ExpressionVisitor
		{

			#region Fields
			private readonly WorklistCriteria _criteria;
			/// <summary>
			/// True while visiting inside an odd number of Not nodes; SwitchLogical and
			/// SwitchCompare then negate what they return, and a string match becomes NotLike
			/// instead of Like.
			/// </summary>
			private bool _notness;
			/// <summary>
			/// True only while visiting the predicate argument of a Where call; the overrides below
			/// clear the pending filter only when it is set.
			/// </summary>
			private bool _inWhere;
			/// <summary>
			/// Holds a FilterInfo, a LogicalInfo or null for the most recently visited predicate
			/// subexpression; null means it could not be turned into a filter.
			/// </summary>
			private object _pendingFilter;
			#endregion

			#region Constructors
			public CriteriaVistor(WorklistCriteria criteria)
			{
				_criteria = criteria;
			}
			#endregion

			#region Methods
			public void Apply()
			{
				var logicalInfo = _pendingFilter;
				int brackets = 0;
				// The top of the tree is either a FilterInfo or a LogicalInfo; the cast that does
				// not match yields null and returns at once, so at most one of these two calls
				// does any work.
				brackets = Apply(logicalInfo as FilterInfo, WCLogical.And, brackets);
				brackets = Apply(logicalInfo as LogicalInfo, WCLogical.And, brackets);
			}

			private int Apply(LogicalInfo logicalInfo, WCLogical logical, int brackets)
			{
				if (logicalInfo == null) return brackets;
				// A LogicalInfo is only built with both sides set. The left side inherits the
				// operator passed in by the parent, while the right side takes this node's own
				// operator. Example: x.Title == "a" || x.Status == s gives Or(F1, F2); F1 is added
				// with And and F2 with Or, which becomes OrBracket.
				if (logicalInfo.Left != null && logicalInfo.Right != null)
				{
					brackets = Apply(logicalInfo.Left as FilterInfo, logical, brackets);
					brackets = Apply(logicalInfo.Left as LogicalInfo, logical, brackets);
					brackets = Apply(logicalInfo.Right as FilterInfo, logicalInfo.Logical, brackets);
					brackets = Apply(logicalInfo.Right as LogicalInfo, logicalInfo.Logical, brackets);
				}
				return brackets;
			}

			private int Apply(FilterInfo filterInfo, WCLogical logical, int brackets)
			{
				if (filterInfo == null) return brackets;

				// The operator is turned into its bracket form, but the first filter added is
				// forced to plain And because nothing comes before it to join to.
				logical = logical == WCLogical.And ? WCLogical.AndBracket : WCLogical.OrBracket;
				if (_criteria.Filters.Length == 0) logical = WCLogical.And;
				_criteria.AddFilterField(logical, filterInfo.Field, filterInfo.SubField, filterInfo.Compare, filterInfo.Value);
				// Counts bracket-opening operators; the running count is threaded back through
				// every Apply call.
				switch (logical)
				{
					case WCLogical.AndBracket:
					case WCLogical.OrBracket:
					case WCLogical.StartBracket:
						brackets++;
						break;
					case WCLogical.EndBracket:
						brackets--;
						break;
				}
				return brackets;
			}

			protected override Expression VisitMethodCall(MethodCallExpression node)
			{
				if (node.Method.DeclaringType == typeof(Expression) || node.Method.DeclaringType == typeof(Queryable))
				{
					// The source (argument 0) is visited with _inWhere off, so its nodes do not
					// touch the pending filter; the predicate (argument 1) is visited with it on.
					// The previous flag is then restored for nested Where calls.
					if (node.Method.Name == "Where")
					{
						var inWhere = _inWhere;
						_inWhere = false;
						var a0 = Visit(node.Arguments[0]);
						_inWhere = true;
						var a1 = Visit(node.Arguments[1]);
						_inWhere = inWhere;
						return node.Update(SafeVisit(node.Object), new[] { a0, a1 });
					}
					// A constant Take sets Count to the larger of its current value and the
					// argument, e.g. Count 0 and Take(20) give 20, and the Take node is dropped
					// from the returned tree. The constant must box an int or the cast throws.
					if (node.Method.Name == "Take" && node.Arguments[1].NodeType == ExpressionType.Constant)
					{
						var value = (int)((ConstantExpression)node.Arguments[1]).Value;
						_criteria.Count = Math.Max(_criteria.Count, value);
						return Visit(node.Arguments[0]);
					}
					// Skip arguments accumulate: Skip(10) followed by Skip(5) gives StartIndex 15.
					if (node.Method.Name == "Skip" && node.Arguments[1].NodeType == ExpressionType.Constant)
					{
						var value = (int)((ConstantExpression)node.Arguments[1]).Value;
						_criteria.StartIndex += value;
						return Visit(node.Arguments[0]);
					}
				}
				if (node.Method.DeclaringType == typeof(string))
				{
					// Only the first argument is examined, and it must be a constant; a
					// non-constant argument falls through to the line that clears the pending
					// filter.
					if ((node.Method.Name == "Contains" || node.Method.Name == "EndsWith" || node.Method.Name == "StartsWith") && node.Arguments.Count >= 1)
					{
						if (node.Arguments[0].NodeType == ExpressionType.Constant)
						{
							var value = ((ConstantExpression)node.Arguments[0]).Value;
							// IConvertible values are formatted with the invariant culture, so the
							// text does not depend on the current culture; a null constant leaves
							// text null and no wildcard is added.
							string text = value == null ? null : (value is IConvertible ? ((IConvertible)value).ToString(CultureInfo.InvariantCulture) : value.ToString());
							if (text != null)
							{
								// The asterisk is the wildcard: StartsWith("ab") gives "ab*",
								// EndsWith("ab") gives "*ab" and Contains("ab") gives "*ab*".
								if (node.Method.Name == "StartsWith") text = text + "*";
								else if (node.Method.Name == "EndsWith") text = "*" + text;
								else text = "*" + text + "*";
							}
							WCField field;
							string subfield;
							// The object and arguments are visited before the pending filter is
							// set, because member and constant visits reset it while inside Where.
							var visitedObject = SafeVisit(node.Object);
							// ToList forces the lazy VisitMany sequence here; otherwise the visits
							// would run later inside Update, after _pendingFilter is set, and
							// clear it.
							var visitedArguments = VisitMany(node.Arguments).ToList();
							// A filter is recorded only when the string instance is a recognised
							// task member, e.g. task.Title.Contains("x") gives Like on
							// ProcessFolio with "*x*".
							if (GetTaskAccessor(node.Object, out field, out subfield))
							{
								_pendingFilter = new FilterInfo(_notness ? WCCompare.NotLike : WCCompare.Like, field, subfield, text);
							}
							else
							{
								_pendingFilter = null;
							}
							return node.Update(visitedObject, visitedArguments);
						}
					}
				}
				// Any other call is opaque to the translator, so its side of an enclosing And or
				// Or contributes nothing.
				_pendingFilter = null;
				return base.VisitMethodCall(node);
			}

			protected override Expression VisitUnary(UnaryExpression node)
			{
				// XOR sets the flag for a Not node and flips it back after the operand, so !!(a ==
				// b) leaves _notness as it was.
				_notness ^= node.NodeType == ExpressionType.Not;
				var result = base.VisitUnary(node);
				_notness ^= node.NodeType == ExpressionType.Not;
				// Not and Quote pass their operand's filter through, and Where predicates arrive
				// quoted; any other unary node, such as a Convert, clears it.
				if (node.NodeType != ExpressionType.Not && node.NodeType != ExpressionType.Quote)
					_pendingFilter = null;
				return result;
			}

			protected override Expression VisitBlock(BlockExpression node)
			{
				// This override and the ones that follow clear the pending filter for each node
				// kind the translator does not understand, but only inside a Where predicate, so
				// an enclosing And or Or sees null for that operand.
				if (_inWhere) _pendingFilter = null;
				return base.VisitBlock(node);
			}

			protected override CatchBlock VisitCatchBlock(CatchBlock node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitCatchBlock(node);
			}

			protected override Expression VisitConditional(ConditionalExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitConditional(node);
			}

			protected override Expression VisitConstant(ConstantExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitConstant(node);
			}

			protected override Expression VisitGoto(GotoExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitGoto(node);
			}

			protected override ElementInit VisitElementInit(ElementInit node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitElementInit(node);
			}

			protected override Expression VisitIndex(IndexExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitIndex(node);
			}

			protected override Expression VisitInvocation(InvocationExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitInvocation(node);
			}

			protected override Expression VisitLabel(LabelExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitLabel(node);
			}

			protected override Expression VisitMember(MemberExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMember(node);
			}

			protected override LabelTarget VisitLabelTarget(LabelTarget node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitLabelTarget(node);
			}

			protected override Expression VisitListInit(ListInitExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitListInit(node);
			}

			protected override Expression VisitLoop(LoopExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitLoop(node);
			}

			protected override MemberAssignment VisitMemberAssignment(MemberAssignment node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMemberAssignment(node);
			}

			protected override MemberBinding VisitMemberBinding(MemberBinding node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMemberBinding(node);
			}

			protected override Expression VisitMemberInit(MemberInitExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMemberInit(node);
			}

			protected override MemberListBinding VisitMemberListBinding(MemberListBinding node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMemberListBinding(node);
			}

			protected override MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitMemberMemberBinding(node);
			}

			protected override Expression VisitNew(NewExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitNew(node);
			}

			protected override Expression VisitNewArray(NewArrayExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitNewArray(node);
			}

			protected override Expression VisitLambda<T>(Expression<T> node)
			{
				// The body sets the pending filter; visiting the parameters afterwards must not
				// clear it.
				var body = Visit(node.Body);
				var pending = _pendingFilter;
				var parameters = VisitAndConvert(node.Parameters, "VisitLambda");
				_pendingFilter = pending;
				return node.Update(body, parameters);
			}

			protected override Expression VisitParameter(ParameterExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitParameter(node);
			}

			protected override Expression VisitRuntimeVariables(RuntimeVariablesExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitRuntimeVariables(node);
			}

			protected override Expression VisitSwitch(SwitchExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitSwitch(node);
			}

			protected override SwitchCase VisitSwitchCase(SwitchCase node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitSwitchCase(node);
			}

			protected override Expression VisitTry(TryExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitTry(node);
			}

			protected override Expression VisitTypeBinary(TypeBinaryExpression node)
			{
				if (_inWhere) _pendingFilter = null;
				return base.VisitTypeBinary(node);
			}

			protected override Expression VisitBinary(BinaryExpression node)
			{
				if (_inWhere)
				{
					// SwitchLogical swaps And and Or under negation, following De Morgan's law,
					// e.g. !(a == 1 && b == 2) is treated as a != 1 || b != 2.
					WCLogical? logical = SwitchLogical(node.NodeType);
					if (logical.HasValue)
					{
						var left = Visit(node.Left);
						var left2 = _pendingFilter;
						var right = Visit(node.Right);
						var right2 = _pendingFilter;
						// An Or is kept only when both sides became filters, since one side alone
						// would match fewer items than the predicate does. An And with one side
						// that cannot be translated keeps the other side's filter alone, and keeps
						// null if neither side translated.
						if (logical == WCLogical.Or && left2 != null && right2 != null)
						{
							_pendingFilter = new LogicalInfo(logical.Value, left2, right2);
						}
						else if (logical == WCLogical.And)
						{
							if (left2 != null && right2 != null)
							{
								_pendingFilter = new LogicalInfo(logical.Value, left2, right2);
							}
							else
							{
								_pendingFilter = left2 ?? right2;
							}
						}
						else
						{
							_pendingFilter = null;
						}
						return node.Update(left, SafeVisit(node.Conversion) as LambdaExpression, right);
					}
					WCCompare? compare = SwitchCompare(node.NodeType);
					// Comparisons are recognised only when the constant is on the right; 5 <
					// x.Status is not reversed and ends by clearing the filter.
					if (compare.HasValue && node.Right.NodeType == ExpressionType.Constant)
					{
						WCField field;
						string subfield;
						var visitedLeft = SafeVisit(node.Left);
						var visitedConversion = SafeVisit(node.Conversion) as LambdaExpression;
						var visitedRight = SafeVisit(node.Right);
						if (GetTaskAccessor(node.Left, out field, out subfield))
						{
							// The comparison is stored after visiting the children above, so the
							// member and constant visits do not clear this node.
							_pendingFilter = new FilterInfo(compare.Value, field, subfield, PrepareValue(((ConstantExpression)node.Right).Value));
						}
						else
						{
							_pendingFilter = null;
						}
						return node.Update(visitedLeft, visitedConversion, visitedRight);
					}
				}
				// we don't know what this is...
				_pendingFilter = null;
				return base.VisitBinary(node);
			}

			private bool IsTaskAccessor(Expression expression)
			{
				WCField field;
				string subfield;
				return GetTaskAccessor(expression, out field, out subfield);
			}

			/// <summary>
			/// Maps a member access to a worklist field: Identifier, Title and Status on
			/// IWorkflowTask or ITask types, and Name on IProcessInstance types. Anything else
			/// returns false with field None. subfield is always null here.
			/// </summary>
			private bool GetTaskAccessor(Expression expression, out WCField field, out string subfield)
			{
				field = WCField.None;
				subfield = null;
				if (expression.NodeType == ExpressionType.MemberAccess)
				{
					var member = (MemberExpression)expression;
					if (typeof(IWorkflowTask).IsAssignableFrom(member.Member.DeclaringType) || typeof(SourceCode.Client.Tasks.ITask).IsAssignableFrom(member.Member.DeclaringType))
					{
						switch (member.Member.Name)
						{
							case "Identifier":
								field = WCField.SerialNumber;
								return true;
							case "Title":
								field = WCField.ProcessFolio;
								return true;
							case "Status":
								field = WCField.WorklistItemStatus;
								return true;
							default:
								return false;
						}
					}
					else if (typeof(IProcessInstance).IsAssignableFrom(member.Member.DeclaringType))
					{
						switch (member.Member.Name)
						{
							case "Name":
								field = WCField.ProcessName;
								return true;
							default:
								return false;
						}
					}
				}
				return false;
			}

			private WCLogical? SwitchLogical(ExpressionType type)
			{
				switch (type)
				{
					case ExpressionType.And:
					case ExpressionType.AndAlso:
					case ExpressionType.AndAssign:
						return _notness ? WCLogical.Or : WCLogical.And;
					case ExpressionType.Or:
					case ExpressionType.OrElse:
					case ExpressionType.OrAssign:
						return _notness ? WCLogical.And : WCLogical.Or;
				}
				return null;
			}

			/// <summary>
			/// Under negation each comparison becomes its complement, e.g. !(a &gt; b) gives
			/// LessOrEqual.
			/// </summary>
			private WCCompare? SwitchCompare(ExpressionType type)
			{
				switch (type)
				{
					case ExpressionType.Equal:
						return _notness ? WCCompare.NotEqual : WCCompare.Equal;
					case ExpressionType.GreaterThan:
						return _notness ? WCCompare.LessOrEqual : WCCompare.Greater;
					case ExpressionType.GreaterThanOrEqual:
						return _notness ? WCCompare.Less : WCCompare.GreaterOrEqual;
					case ExpressionType.LessThan:
						return _notness ? WCCompare.GreaterOrEqual : WCCompare.Less;
					case ExpressionType.LessThanOrEqual:
						return _notness ? WCCompare.Greater : WCCompare.LessOrEqual;
					case ExpressionType.NotEqual:
						return _notness ? WCCompare.Equal : WCCompare.NotEqual;
				}
				return null;
			}

			private IEnumerable<Expression> VisitMany(IEnumerable<Expression> expression)
			{
				if (expression == null) return Enumerable.Empty<Expression>();
				// Returns a lazy sequence; nothing is visited until the caller enumerates it.
				return expression.Select(SafeVisit);
			}

			private Expression SafeVisit(Expression expression)
			{
				if (expression == null) return null;
				return Visit(expression);
			}
			#endregion

		}
	}


}
