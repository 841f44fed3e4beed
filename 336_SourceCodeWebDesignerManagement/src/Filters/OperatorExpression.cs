/*
 * Base for operator nodes in a filter expression tree, such as And, Equals or Plus, each holding
 * its operator kind, result type, allowed operand types and a list of operand expressions. The
 * operator's arity fixes how many operands it may hold: the constructors and Load check the count
 * against it, while variadic operators accept any number. CreateInternal reads the operator kind
 * from an archive, builds the matching subclass and lets Load read the rest, following the layout
 * Save writes. Operands belong to the node and are disposed with it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using System.Xml;

namespace SourceCode.WebDesigner.Management.Filters
{
  public class OperatorExpression : Expression
  {
    #region Fields (4)

    private List<Expression> _operands;
    private ExpressionTypes _operandTypes;
    private OperatorType _operator;
    private OperatorArity _operatorArity;

    #endregion

    #region Enums (2)

    /// <summary>
    /// Each value equals the operand count required; Variadic is -1 so it can never match a real
    /// count and is tested for separately.
    /// </summary>
    protected internal enum OperatorArity
    {
      Nullary = 0,
      Unary = 1,
      Binary = 2,
      Triadic = 3,
      Variadic = -1
    }

    public enum OperatorType
    {
      Bracket,
      And,
      Or,
      Not,
      IsTrue,
      IsFalse,
      IsNull,
      IsNotNull,
      IsBlank,
      IsNotBlank,
      Equals,
      NotEquals,
      GreaterThan,
      GreaterThanEquals,
      LessThan,
      LessThanEquals,
      StartsWith,
      EndsWith,
      Contains,
      Plus,
      Minus,
      Multiply,
      Divide,
      Matches
    }

    #endregion

    #region Constructors (3)

    protected OperatorExpression()
      : base()
    { }

    /// <summary>
    /// A non-empty operands array must match the arity, e.g. a Binary operator given three operands
    /// throws. When none are passed, a fixed-arity operator gets that many null slots (Binary gives
    /// two) to be filled later, and a variadic one keeps a null list until Operands is read.
    /// </summary>
    protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionTypes operandTypes, params Expression[] operands)
    {
      if ((operands != null) && (operands.Length > 0) && operatorArity != OperatorArity.Variadic && (operands.Length != (int)operatorArity))
        throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands"));

      _operator = operatorType;
      _operatorArity = operatorArity;
      _operandTypes = operandTypes;

      if ((operands != null) && (operands.Length > 0))
        _operands = new List<Expression>(operands);
      else if (_operatorArity != OperatorArity.Variadic)
        _operands = new List<Expression>(new Expression[(int)_operatorArity]);
    }

    /// <summary>
    /// Same as the constructor above, then sets the result type.
    /// </summary>
    protected internal OperatorExpression(OperatorType operatorType, OperatorArity operatorArity, ExpressionType resultType, ExpressionTypes operandTypes, params Expression[] operands)
      : this(operatorType, operatorArity, operandTypes, operands)
    {
      this.ExpressionType = resultType;
    }

    #endregion

    #region Methods (8)

    /// <summary>
    /// Disposes each non-null operand and drops the list, so Load and ReadXml start from a fresh
    /// one.
    /// </summary>
    private void ClearOperands()
    {
      if (_operands != null)
      {
        if (_operands.Count > 0)
        {
          foreach (Expression expression in _operands)
          {
            if (expression != null)
              expression.Dispose();
          }
          _operands.Clear();
        }
        _operands = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && _operands != null)
      {
        ClearOperands();
      }
    }

    /// <summary>
    /// Gives the arity used by Load's operand check. Operator kinds with no case here, such as
    /// GreaterThanEquals and LessThanEquals, throw NotSupportedException.
    /// </summary>
    private static OperatorArity GetArity(OperatorType operatorType)
    {
      switch (operatorType)
      {
        case OperatorType.Bracket:
        case OperatorType.Not:
        case OperatorType.IsTrue:
        case OperatorType.IsFalse:
        case OperatorType.IsNull:
        case OperatorType.IsNotNull:
        case OperatorType.IsBlank:
        case OperatorType.IsNotBlank:
          return OperatorArity.Unary;
        case OperatorType.Equals:
        case OperatorType.NotEquals:
        case OperatorType.GreaterThan:
        case OperatorType.LessThan:
        case OperatorType.StartsWith:
        case OperatorType.EndsWith:
        case OperatorType.Contains:
        case OperatorType.Minus:
        case OperatorType.Divide:
        case OperatorType.Matches:
          return OperatorArity.Binary;
        case OperatorType.And:
        case OperatorType.Or:
        case OperatorType.Plus:
        case OperatorType.Multiply:
          return OperatorArity.Variadic;
        default:
          throw new NotSupportedException(operatorType.ToString());
      }
    }

    /// <summary>
    /// The first integer read is the operator kind, which Save writes right after its tag of 3.
    /// Kinds with no case here, including IsTrue, IsFalse, GreaterThanEquals and LessThanEquals,
    /// throw NotSupportedException before anything else is read.
    /// </summary>
    internal static OperatorExpression CreateInternal(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");
      OperatorExpression expression;

      OperatorType operatorType = (OperatorType)ax.GetInt32();
      switch (operatorType)
      {
        case OperatorType.Bracket:
          expression = new Bracket();
          break;
        case OperatorType.And:
          expression = new And();
          break;
        case OperatorType.Or:
          expression = new Or();
          break;
        case OperatorType.Not:
          expression = new Not();
          break;
        case OperatorType.IsNull:
          expression = new IsNull();
          break;
        case OperatorType.IsNotNull:
          expression = new IsNotNull();
          break;
        case OperatorType.IsBlank:
          expression = new IsBlank();
          break;
        case OperatorType.IsNotBlank:
          expression = new IsNotBlank();
          break;
        case OperatorType.Equals:
          expression = new Equals();
          break;
        case OperatorType.NotEquals:
          expression = new NotEquals();
          break;
        case OperatorType.GreaterThan:
          expression = new GreaterThan();
          break;
        case OperatorType.LessThan:
          expression = new LessThan();
          break;
        case OperatorType.StartsWith:
          expression = new StartsWith();
          break;
        case OperatorType.EndsWith:
          expression = new EndsWith();
          break;
        case OperatorType.Contains:
          expression = new Contains();
          break;
        case OperatorType.Plus:
          expression = new Plus();
          break;
        case OperatorType.Minus:
          expression = new Minus();
          break;
        case OperatorType.Multiply:
          expression = new Multiply();
          break;
        case OperatorType.Divide:
          expression = new Divide();
          break;
        case OperatorType.Matches:
          expression = new Matches();
          break;
        default:
          throw new NotSupportedException();
      }

      expression.Load(ax);
      return expression;
    }

    internal override void Load(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Reads the remaining fields in Save's order: result type, operand types, operand count,
      // then each operand.
      this.ExpressionType = (ExpressionType)ax.GetInt32();
      _operandTypes = (ExpressionTypes)ax.GetInt32();
      int operandCount = ax.GetInt32();
      ClearOperands();
      _operands = new List<Expression>(operandCount);
      while (operandCount-- > 0)
      {
        _operands.Add(Expression.Create(ax));
      }

      // Arity comes from the instance's current operator rather than from the archive, and a
      // fixed-arity operator whose stored count differs throws FilterException, e.g. an Equals
      // loaded with one operand.
      _operatorArity = GetArity(_operator);
      if (_operatorArity != OperatorArity.Variadic && _operands.Count != (int)_operatorArity)
        throw new FilterException(SR.GetString("ErrorWrongNumberOfOperands", _operatorArity.ToString(), _operands.Count));
    }

    internal override void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Type tag for an operator expression, followed by the operator kind that CreateInternal
      // reads back.
      ax.AddInt32(3);
      ax.AddInt32((int)_operator);
      ax.AddInt32((int)this.ExpressionType);
      ax.AddInt32((int)_operandTypes);

      if (_operands != null && _operands.Count > 0)
      {
        // Only non-null operands are counted and written.
        ax.AddInt32(_operands.FindAll(o => o != null).Count);
        foreach (Expression expression in _operands)
        {
          if (expression != null)
            expression.Save(ax);
        }
      }
      else
      {
        ax.AddInt32(0);
      }
    }

    internal override void ReadXml(XmlReader reader)
    {
      // Existing operands are disposed and replaced; an empty element leaves an empty list.
      ClearOperands();
      _operands = new List<Expression>();
      string name = reader.Name;
      bool empty = reader.IsEmptyElement;

      reader.ReadStartElement();
      
      if (empty)
        return;

      // Unlike the function and collection readers, this loop stops at any end element without
      // comparing names.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        Expression expression = Expression.FromXml(reader);
        if (expression != null)
          _operands.Add(expression);
      }

      reader.ReadEndElement();
    }

    internal override void WriteXml(XmlWriter writer)
    {
      // Null operand slots, such as unfilled ones from the constructor, are skipped.
      if (_operands != null && _operands.Count > 0)
      {
        foreach (Expression expression in _operands)
        {
          if (expression != null)
            expression.ToXml(writer);
        }
      }
    }

    #endregion

    #region Properties (2)

    /// <summary>
    /// Read-only here; set only by the constructors.
    /// </summary>
    protected internal OperatorType Operator
    {
      get { return _operator; }
    }

    /// <summary>
    /// Creates an empty list on first access, e.g. for a variadic operator built without operands.
    /// </summary>
    protected internal IList<Expression> Operands
    {
      get
      {
        if (_operands == null)
          _operands = new List<Expression>();
        return _operands;
      }
    }

    #endregion
  }
}
