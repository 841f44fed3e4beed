/*
 * Represents a named function call whose arguments are themselves expressions, held in an
 * ExpressionCollection that the function owns and disposes. The parameter list is created lazily:
 * by the constructor when arguments are passed, by the Parameters getter, or afresh by Load and
 * ReadXml, which first dispose any previous parameters. The binary form is a tag, the expression
 * type, the name and a count followed by each parameter; the XML form is the sequence of parameter
 * elements.
 */
using System;
using System.Collections.Generic;
using SourceCode.Serialization;
using System.Xml;
using System.Diagnostics;

namespace SourceCode.WebDesigner.Management.Filters
{
  [DebuggerDisplay("{Name}")]
  public sealed class FunctionExpression : Expression
  {
    #region Fields (2)

    private string _name;
    private ExpressionCollection _parameters;

    #endregion

    #region Constructors (3)

    internal FunctionExpression()
      : base()
    { }

    public FunctionExpression(string name)
      : base()
    {
      if (String.IsNullOrEmpty(name))
        throw new ArgumentException("Invalid name", "name");

      _name = name;
    }

    /// <summary>
    /// Unlike the one-argument constructor, this one does not reject a null or empty name. With no
    /// arguments the parameter list stays null until Parameters is read.
    /// </summary>
    public FunctionExpression(string name, ExpressionType expressionType, params Expression[] parameters)
      : base(expressionType)
    {
      _name = name;
      if ((parameters != null) && (parameters.Length > 0))
      {
        _parameters = new ExpressionCollection();
        foreach (Expression expression in parameters)
        {
          _parameters.Add(expression);
        }
      }
    }

    #endregion

    #region Methods (6)

    /// <summary>
    /// Disposes each non-null parameter and then drops the list, so the next reader starts from a
    /// new one.
    /// </summary>
    private void ClearParameters()
    {
      if (_parameters != null)
      {
        if (_parameters.Count > 0)
        {
          foreach (Expression expression in _parameters)
          {
            if(expression != null)
              expression.Dispose();
          }
          _parameters.Clear();
        }
        _parameters = null;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (_parameters != null))
      {
        ClearParameters();
      }
    }

    internal override void Load(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Reads fields in the order Save writes them after its leading tag of 4; Load itself does
      // not read that tag, so the archive must already be past it.
      this.ExpressionType = (ExpressionType)ax.GetInt32();
      _name = ax.GetString();
      int expressionCount = ax.GetInt32();
      ClearParameters();
      _parameters = new ExpressionCollection();
      while (expressionCount-- > 0)
      {
        _parameters.Add(Expression.Create(ax));
      }
    }

    internal override void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Type tag for a function expression, ahead of the fields Load reads.
      ax.AddInt32(4);
      ax.AddInt32((int)this.ExpressionType);
      ax.AddString(_name);
      if (_parameters != null && _parameters.Count > 0)
      {
        // Null parameters are neither counted nor written.
        int count = 0;
        foreach (Expression expression in _parameters)
          if (expression != null)
            count++;
        ax.AddInt32(count);
        foreach (Expression expression in _parameters)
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

    /// <summary>
    /// Only parameters are read here; Name keeps whatever value it already had.
    /// </summary>
    internal override void ReadXml(XmlReader reader)
    {
      ClearParameters();
      _parameters = new ExpressionCollection();
      // The element name and empty flag are captured before ReadStartElement moves past the start
      // tag; an empty element leaves an empty parameter list.
      string name = reader.Name;
      bool empty = reader.IsEmptyElement;

      reader.ReadStartElement();

      if (empty)
        return;

      while (reader.NodeType != XmlNodeType.EndElement && reader.Name != name)
      {
        Expression expression = Expression.FromXml(reader);
        if (expression != null)
          _parameters.Add(expression);
      }

      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the parameter elements, skipping nulls; the name is not written here.
    /// </summary>
    internal override void WriteXml(XmlWriter writer)
    {
      if (_parameters != null && _parameters.Count > 0)
      {
        foreach (Expression expression in _parameters)
        {
          if (expression != null)
            expression.ToXml(writer);
        }
      }
    }


    // Properties (2) 

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// Created on first access so callers can add parameters without checking for null.
    /// </summary>
    public IList<Expression> Parameters
    {
      get
      {
        if (_parameters == null)
          _parameters = new ExpressionCollection();
        return _parameters;
      }
    }

    #endregion
  }
}
