/*
 * Defines a rule as a named, ordered list of ExpressionLevelPair entries, each holding an operand
 * or an Operator tagged with a nesting level, and turns that flat list into an expression tree.
 * GetExpressionTree copies the list into an array. TreeConverter.ToPostfix then reorders it into
 * postfix, using the levels in place of parentheses and comparing operators by precedence, and
 * ToExpressionTree folds the postfix list into nested LogicalExpression nodes. SimpleRule saves,
 * loads, clones and disposes its name and list through the PersistableContainerObject hooks.
 */
using System;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections;




using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;


namespace SourceCode.Workflow.Design.SimpleRules
{
	public class SimpleRule : PersistableContainerObject
	{
		#region Fields

		private String _name;
		/// <summary>
		/// Created lazily by the Expressions getter with this rule as parent; OnSave, Clone and
		/// Dispose check the field so they do not create it.
		/// </summary>
		private PersistableObjectList<ExpressionLevelPair> _expressions;

		#endregion

		#region Constructs

		public SimpleRule()
		{

		}

		public SimpleRule(string name)
		{
			this._name = name;
		}

		#endregion Constructs

		#region Public Properties

		public string Name
		{
			get { return _name; }
			set
			{
				OnNotifyPropertyChanged<string>("Name", ref this._name, value);
			}
		}

		public PersistableObjectList<ExpressionLevelPair> Expressions
		{
			get
			{
				if (_expressions == null)
				{
					_expressions = new PersistableObjectList<ExpressionLevelPair>(this);
				}
				return _expressions;
			}
		}

		#endregion Public Properties

		#region Private Methods
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// An empty name or an empty expression list is left out, so OnLoad leaves that member
			// at its default.
			if (!string.IsNullOrEmpty(_name))
			{
				content.SetProperty("Name", this._name);
			}

			if ((_expressions != null) && (_expressions.Count > 0))
			{
				content.SetListProperty("Expressions", _expressions);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");			
			if (content.HasProperty("Expressions")) content.GetListProperty("Expressions", Expressions);			
		}

		/// <summary>
		/// An empty rule gives an empty postfix list, and ToExpressionTree then pops an empty
		/// Stack, which throws InvalidOperationException.
		/// </summary>
		public Expression GetExpressionTree()
		{
			TreeConverter converter = new TreeConverter();

			ExpressionLevelPair[] infix = new ExpressionLevelPair[Expressions.Count];
			Expressions.CopyTo(infix, 0);

			List<ExpressionLevelPair> expressions = converter.ToPostfix(infix);
			return converter.ToExpressionTree(expressions);
		}

		#endregion Private Methods

		#region Override Methods & Impelemtation

		protected override IEnumerable ContainedList
		{
			get {return null;}
		}

		public override T Clone<T>()
		{
			SimpleRule clone = base.Clone<SimpleRule>();

			clone.Name = _name;
			if(_expressions != null)
			{
				// Each pair is cloned into the copy's own lazily created list, so the copy shares
				// no pairs with this rule.
				foreach(ExpressionLevelPair p in _expressions)
				{
					clone.Expressions.Add(p.Clone<ExpressionLevelPair>());
				}
			}
			return clone as T;
		}

		#region Disposable Pattern

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_expressions != null) _expressions.Dispose();
			}
			_expressions = null;
			_name = null;
			base.Dispose(disposing);
		}

		#endregion

		#endregion Override Methods & Impelemtation
	}

	public class TreeConverter
	{
		public Expression ToExpressionTree(List<ExpressionLevelPair> postfix)
		{
			Stack<ExpressionLevelPair> stack = new Stack<ExpressionLevelPair>();
			// Operands are pushed; each operator pops two entries, and the first entry popped is
			// its right operand.
			foreach (ExpressionLevelPair pair in postfix)
			{
				if (pair.Exp as Operator == null)
				{
					stack.Push(pair);
					continue;
				}

				ExpressionLevelPair right = stack.Pop();
				ExpressionLevelPair left = stack.Pop();

				Expression rightExp = right.Exp.Clone<Expression>();
				Expression leftExp = left.Exp.Clone<Expression>();

				// The node gets the popped right operand as its first argument and the left as its
				// third, and is pushed back at level 0 so a later operator can consume it as an
				// operand.
				LogicalExpression newExp = new LogicalExpression(rightExp, ((Operator)pair.Exp).Op, leftExp);
				ExpressionLevelPair newPair = new ExpressionLevelPair(newExp, 0);
				stack.Push(newPair);
			}
			// With a single operand and no operator, the original Exp is returned uncloned.
			return stack.Pop().Exp as Expression;
		}

		/// <summary>
		/// Nesting comes from each pair's Level instead of parenthesis tokens. Example: A(0),
		/// op1(0), B(1), op2(1), C(1): B's level rises by 1, so one "(" marker is pushed; op2 stops
		/// at that marker; the sentinel then flushes op2 and op1, giving A B C op2 op1, that is A
		/// op1 (B op2 C).
		/// </summary>
		public List<ExpressionLevelPair> ToPostfix(ExpressionLevelPair[] infix)
		{
			List<ExpressionLevelPair> result = new List<ExpressionLevelPair>();
			Stack<object> opStack = new Stack<object>();
			ExpressionLevelPair previous = null;

			ExpressionLevelPair[] expressions = new ExpressionLevelPair[infix.Length + 1];
			infix.CopyTo(expressions, 0);
			// The null-Exp sentinel at the end triggers the flush below; any input pair whose Exp
			// is null ends the conversion at that point as well.
			expressions[expressions.Length - 1] = new ExpressionLevelPair(null, 0);

			foreach (ExpressionLevelPair t in expressions)
			{
				if (t.Exp as Operator == null)
				{
					if (t.Exp == null)
					{
						while (opStack.Count > 0)
						{
							object p = opStack.Pop();
							// Markers are strings and are dropped; only operator pairs reach the
							// output.
							if (p as ExpressionLevelPair != null)
							{
								result.Add(p as ExpressionLevelPair);
							}
						}
						return result;
					}
					else
					{
						// A rise in level since the previous entry opens one marker per level; for
						// the first entry the whole Level counts as the rise.
						int amount = 0;
						if (previous != null)
						{
							amount = t.Level - previous.Level;
						}
						else
						{
							amount = t.Level;
						}

						for (int i = 0; i < amount; i++)
							opStack.Push("(");

						result.Add(t);
					}
				}
				else
				{
					// A drop in level from the previous entry closes one marker per level,
					// emitting operators popped up to each marker; for a first entry the amount is
					// its own Level.
					int amount = 0;
					if (previous != null)
					{
						amount = previous.Level - t.Level;
					}
					else
					{
						amount = t.Level;
					}

					for (int i = 0; i < amount; i++)
					{
						while (opStack.Count > 0)
						{
							object op = opStack.Pop();
							if (op as ExpressionLevelPair == null)
							{
								break;
							}
							result.Add(op as ExpressionLevelPair);
						}
					}

					// Operators of equal or higher precedence, as ordered by Op.CompareTo, are
					// emitted before this one, stopping at an open marker, so operators of equal
					// precedence group left to right.
					while (((opStack.Count != 0) && !(opStack.Peek() as string == "(")) && (((Operator)t.Exp).Op.CompareTo(((Operator)((ExpressionLevelPair)opStack.Peek()).Exp).Op) <= 0))
					{
						result.Add((ExpressionLevelPair)opStack.Pop());
					}
					opStack.Push(t);
				}
				previous = t;
			}

			return null;
		}
	}
}
