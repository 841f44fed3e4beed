/*
 * Defines the base type of a filter expression tree and the two forms it is stored in: a binary
 * ArchiveX stream and XML. In the binary form each expression starts with a type tag; Create uses
 * that tag to pick the subclass, and the subclass then loads the rest. In XML the element name
 * picks the subclass: Source and Item elements are split by their SourceType attribute, and any
 * unknown element becomes a FunctionExpression. ToXml writes the element names that FromXml
 * expects, so a tree that is written out can be read back. ExpressionCollection offers both forms
 * for a list of expressions; in XML the list is either bare siblings or the children of a wrapper
 * element.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    public abstract class Expression
  {
    [Flags]
    public enum ExpressionTypes
    {
      None = 0x0,
      Boolean = 0x1,	// 00000001
      Text = 0x2,	// 00000010
      Number = 0x4,	// 00000100
      DateTime = 0x8,	// 00001000
      Guid = 0x10,	// 00010000
      Date = 0x40,	// 01000000
      Time = 0x80,	// 10000000
      /// <summary>
      /// Ordinal is 0x2 | 0x4 | 0x8 = 0xE, and All adds 0x10 and 0x1 to give 0x1F, so Date (0x40)
      /// and Time (0x80) are in neither.
      /// </summary>
      Ordinal = Number | Text | DateTime,
      All = Ordinal | Guid | Boolean
    }

    /// <summary>
    /// These are the type tags written first for each expression in the binary form; Create
    /// switches on them.
    /// </summary>
    internal const int VALUE_EXPRESSION = 0x1;
    internal const int PROPERTY_EXPRESSION = 0x2;
    internal const int OPERATOR_EXPRESSION = 0x3;
    internal const int FUNCTION_EXPRESSION = 0x4;

    internal abstract void Load(ArchiveX ax);

    internal abstract void Save(ArchiveX ax);

    internal abstract void Translate(Func<string, string> translate);

    internal abstract void ReadXml(XmlReader reader);

    internal abstract void WriteXml(XmlWriter writer);

    protected Expression() { }

    protected Expression(ExpressionType type) { this.ExpressionType = type; }

    /// <summary>
    /// Reads one tag, then hands the rest of the stream to the chosen type. For an operator the
    /// operator code follows the tag, so CreateInternal reads that second integer itself and then
    /// calls Load. An unknown tag throws NotSupportedException.
    /// </summary>
    internal static Expression Create(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      Expression expression = null;

      switch (ax.GetInt32())
      {
        case Expression.VALUE_EXPRESSION:
          expression = new ValueExpression();
          expression.Load(ax);
          break;

        case Expression.PROPERTY_EXPRESSION:
          expression = new PropertyExpression();
          expression.Load(ax);
          break;

        case Expression.OPERATOR_EXPRESSION:
          expression = OperatorExpression.CreateInternal(ax);
          break;

        case Expression.FUNCTION_EXPRESSION:
          expression = new FunctionExpression();
          expression.Load(ax);
          break;

        default:
          throw new NotSupportedException();
      }

      return expression;
    }

    public static Expression FromXml(string xml)
    {
      // If you create this by hand your elements will look like this:
      // <Myelement>
      // <Source SourceType="Property">Name</Source>
      // </Myelement>

      Expression tree = null;

      using (var input = new System.IO.StringReader(xml))
      using (var reader = XmlHelper.CreateXmlReader(input))
      {
        // Moves to the first node; if there is none, the method returns null.
        if (reader.Read())
        {
          tree = Expression.FromXml(reader);
        }
      }

      return tree;
    }

    internal static Expression FromXml(XmlReader reader)
    {
      ThrowHelper.CheckNull<XmlReader>("reader", reader);

      // Leading whitespace and comments are skipped so the switch sees the element itself.
      while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
      {
        reader.Skip();
      }

      Expression exp = null;

      switch (reader.Name)
      {
        case "Source":
        case "Item":

          var sourceType = reader.GetAttribute("SourceType");

          // Only a SourceType of Value, in any letter case, gives a ValueExpression; a missing or
          // different value gives a PropertyExpression. Example: SourceType=value gives a
          // ValueExpression, and SourceType=Field gives a PropertyExpression.
          if (!String.IsNullOrEmpty(sourceType) && sourceType.Equals("Value", StringComparison.OrdinalIgnoreCase))
          {
            exp = new ValueExpression();
          }
          else
          {
            // default to Property in all other scenarios.
            exp = new PropertyExpression();
          }

          exp.ReadXml(reader);
          break;

        case "And":
          exp = new And();
          exp.ReadXml(reader);
          break;

        case "Or":
          exp = new Or();
          exp.ReadXml(reader);
          break;

        case "BitwiseAnd":
          exp = new BitwiseAnd();
          exp.ReadXml(reader);
          break;

        case "BitwiseOr":
          exp = new BitwiseOr();
          exp.ReadXml(reader);
          break;

        case "BitwiseExclusiveOr":
          exp = new BitwiseExclusiveOr();
          exp.ReadXml(reader);
          break;

        case "BitwiseNot":
          exp = new BitwiseNot();
          exp.ReadXml(reader);
          break;

        case "Not":
          exp = new Not();
          exp.ReadXml(reader);
          break;

        case "IsNull":
          exp = new IsNull();
          exp.ReadXml(reader);
          break;

        case "IsNotNull":
          exp = new IsNotNull();
          exp.ReadXml(reader);
          break;

        case "IsBlank":
          exp = new IsBlank();
          exp.ReadXml(reader);
          break;

        case "IsNotBlank":
          exp = new IsNotBlank();
          exp.ReadXml(reader);
          break;

        case "Equals":
          exp = new Equals(); 
          exp.ReadXml(reader);
          break;

        case "NotEquals":
          exp = new NotEquals();
          exp.ReadXml(reader);
          break;

        case "LessThan":
          exp = new LessThan();
          exp.ReadXml(reader);
          break;

        case "GreaterThan":
          exp = new GreaterThan();
          exp.ReadXml(reader);
          break;

        case "LessThanEquals":
          exp = new LessThanEquals();
          exp.ReadXml(reader);
          break;

        case "GreaterThanEquals":
          exp = new GreaterThanEquals();
          exp.ReadXml(reader);
          break;

        case "StartsWith":
          exp = new StartsWith();
          exp.ReadXml(reader);
          break;

        case "EndsWith":
          exp = new EndsWith();
          exp.ReadXml(reader);
          break;

        case "Contains":
          exp = new Contains();
          exp.ReadXml(reader);
          break;

        case "Plus":
          exp = new Plus();
          exp.ReadXml(reader);
          break;

        case "Minus":
          exp = new Minus();
          exp.ReadXml(reader);
          break;

        case "Multiply":
          exp = new Multiply();
          exp.ReadXml(reader);
          break;

        case "Divide":
          exp = new Divide();
          exp.ReadXml(reader);
          break;

        case "Matches":
          exp = new Matches(); 
          exp.ReadXml(reader);
          break;

        default:
          // An element name not listed above is taken as a function of that name; any other kind
          // of node is skipped and null is returned.
          if (reader.NodeType == XmlNodeType.Element)
          {
            exp = new FunctionExpression(reader.Name);
            exp.ReadXml(reader);
          }
          else
          {
            reader.Skip();
          }
          break;
      }

      // Trailing whitespace and comments are consumed too, so a caller's loop next sees an element
      // or an end tag.
      while (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
      {
        reader.Skip();
      }

      return exp;
    }

    public string ToXml()
    {
      // The XmlHelper writer fills this StringBuilder. It is disposed before ToString runs, which
      // flushes its output.
      var output = new System.Text.StringBuilder();

      using (var writer = XmlHelper.CreateXmlWriter(output))
      {
        this.ToXml(writer);
      }

      var xmlFragment = output.ToString();

      return xmlFragment;
    }

    /// <summary>
    /// Each branch writes a start element, lets the expression write its content, then closes the
    /// element. An operator's element is named after its runtime class, such as And or Equals, and
    /// these are the names FromXml switches on. Property and value expressions use their NodeName,
    /// falling back to Item. Any other subclass writes nothing.
    /// </summary>
    internal void ToXml(XmlWriter writer)
    {
      var functionExpression = this as FunctionExpression;

      if (functionExpression != null)
      {
        writer.WriteStartElement(functionExpression.Name);
        functionExpression.WriteXml(writer);
        writer.WriteEndElement();

        return;
      }

      var operatorExpression = this as OperatorExpression;

      if (operatorExpression != null)
      {
        writer.WriteStartElement(operatorExpression.GetType().Name);
        operatorExpression.WriteXml(writer);
        writer.WriteEndElement();

        return;
      }

      var propertyExpression = this as PropertyExpression;

      if (propertyExpression != null)
      {
        writer.WriteStartElement(propertyExpression.NodeName ?? "Item");
        propertyExpression.WriteXml(writer);
        writer.WriteEndElement();

        return;
      }

      var valueExpression = this as ValueExpression;

      if (valueExpression != null)
      {
        writer.WriteStartElement(valueExpression.NodeName ?? "Item");
        valueExpression.WriteXml(writer);
        writer.WriteEndElement();

        return;
      }
    }


    public ExpressionType ExpressionType { get; set; }
  }

  public class ExpressionCollection : Collection<Expression>
  {
    internal void Load(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      // Clears first, so loading replaces the current entries rather than appending to them.
      this.Items.Clear();

      var count = ax.GetInt32();

      for (var i = 0; i < count; i++)
      {
        var exp = Expression.Create(ax);

        this.Items.Add(exp);
      }
    }

    internal void Save(ArchiveX ax)
    {
      ThrowHelper.CheckNull<ArchiveX>("ax", ax);

      // The count prefix tells Load how many expressions to read back.
      ax.AddInt32(this.Count);

      foreach (var exp in this.Items)
      {
        exp.Save(ax);
      }
    }

    public static ExpressionCollection FromXml(string xml)
    {
      // Null or empty input gives null, not an empty collection.
      if (string.IsNullOrEmpty(xml)) return null;
      var output = new ExpressionCollection();
      using (var input = new System.IO.StringReader(xml))
      using (var reader = XmlHelper.CreateXmlReader(input))
      {
        if (reader.Read())
        {
          // ToXml writes the expressions as siblings with no wrapper, so each element is one.
          while (!reader.EOF)
          {
            // Text and other non-element nodes are stepped over one at a time; Expression.FromXml
            // consumes each element it reads.
            if (reader.NodeType != XmlNodeType.Element)
            {
              reader.Read();
              continue;
            }

            var exp = Expression.FromXml(reader);
            if (exp != null)
            {
              output.Add(exp);
            }
          }
        }
      }
      return output;
    }

    public string ToXml()
    {
      var output = new System.Text.StringBuilder();

      using (var writer = XmlHelper.CreateXmlWriter(output))
      {
        this.WriteXml(writer);
      }

      var xmlFragment = output.ToString();

      return xmlFragment;
    }

    /// <summary>
    /// The current element is a wrapper. Its name is kept so the loop stops at the wrapper's own
    /// end tag and not at a child's. An empty wrapper leaves the collection empty.
    /// </summary>
    internal void ReadXml(XmlReader reader)
    {
      this.Clear();

      var type = reader.Name;
      var beginAtEndElement = reader.IsEmptyElement;

      // Start Tag
      reader.ReadStartElement();

      // Element is empty
      if (beginAtEndElement) return;

      // Read Entries
      while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == type))
      {
        var exp = Expression.FromXml(reader);

        if (exp != null)
        {
          this.Add(exp);
        }
      }

      // End Tag
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes only the entries, with no wrapper element, so the caller must write one if ReadXml is
    /// to read the result back. Null entries are skipped.
    /// </summary>
    internal void WriteXml(XmlWriter writer)
    {
      // Write Entries
      if (this.Count > 0)
      {
        foreach (var exp in this)
        {
          if (exp != null)
          {
            exp.ToXml(writer);
          }
        }
      }
    }
  }
}
