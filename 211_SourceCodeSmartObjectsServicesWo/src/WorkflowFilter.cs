/*
 * Turns a SmartObject filter expression into SQL condition text through FilterBase, using SQL
 * Server style format strings such as N'' Unicode literals and square-bracket property names.
 * While visiting, it also records the first value seen for each property in the Filter dictionary.
 * visit(PropertyExp) stores the property name in _propName, and the next visit(ValueExp) uses that
 * name as its dictionary key, so a property must be visited before its value. Text-like values
 * have single quotes doubled. Numbers use the invariant culture.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
  public class WorkflowFilter : FilterBase
  {
    /// <summary>
    /// Maps a property name to its literal. The value is formatted as text or numeric, and only the
    /// first value per property is kept.
    /// </summary>
    Dictionary<string, string> _filter;
    /// <summary>
    /// Holds the property most recently visited; the next value is keyed under this name.
    /// </summary>
    string _propName;

    public string PropName
    {
      get { return _propName; }
      set { _propName = value; }
    }

    public Dictionary<string, string> Filter
    {
      get { return _filter; }
      set { _filter = value; }
    }

    public WorkflowFilter()
    {
      _filter = new Dictionary<string, string>();
    }

    public WorkflowFilter(FilterExp filter)
      : base(filter)
    {
      _filter = new Dictionary<string, string>();
    }

    public WorkflowFilter(string whereclause)
      : base(whereclause)
    {
      _filter = new Dictionary<string, string>();

      // Composite format strings whose {0} and {1} slots take the rendered operands. For example,
      // EqualFormat with Status and N'Open' gives Status = N'Open'.
      FilterFormat = "{0}";
      EqualFormat = "{0} = {1}";
      ContainsFormat = "{0} LIKE N'%{1}%'";
      GreaterThanFormat = "{0} > {1}";
      LessThanFormat = "{0} < {1}";
      OrFormat = "({0} or {1})";
      OrFilterCollectionFilterFormat = "{0}";
      OrFilterCollectionPrefix = "(";
      OrFilterCollectionSuffix = ")";
      OrFilterCollectionOperator = " or ";
      NotFormat = "(NOT ({0}))";
      AndFormat = "({0} and {1})";
      AndFilterCollectionFilterFormat = "{0}";
      AndFilterCollectionPrefix = "(";
      AndFilterCollectionSuffix = ")";
      AndFilterCollectionOperator = " and ";
      StartsWithFormat = "{0} like N'{1}%'";
      PropertyFormat = "[{0}]";
      ValueFormat = "{0}";
      EndsWithFormat = "{0} like N'%{1}'";
      TextFormat = "N'{0}'";
      MemoFormat = "N'{0}'";
      NumberFormat = "{0}";
      DecimalFormat = "{0}";
      AutonumberFormat = "{0}";
      YesNoFormat = "{0}";
      YesNoFormatProvider = new SqlBoolean();
      DateTimeFormat = "N'{0}'";
      DateTimeFormatProvider = new SqlDate();
      ImageFormat = "N'{0}'";
      FileFormat = "N'{0}'";
      MultiValueFormat = "N'{0}'";
      IsNullFormat = "{0} IS NULL";
    }

    /// <summary>
    /// Sets the same formats as the single-argument constructor except ContainsFormat, which uses
    /// lowercase like, and MultiValueFormat, which has no N prefix.
    /// </summary>
    public WorkflowFilter(string whereclause, System.IFormatProvider propertyFormatProvider)
      : base(whereclause)
    {
      _filter = new Dictionary<string, string>();

      FilterFormat = "{0}";
      EqualFormat = "{0} = {1}";
      ContainsFormat = "{0} like N'%{1}%'";
      GreaterThanFormat = "{0} > {1}";
      LessThanFormat = "{0} < {1}";
      OrFormat = "({0} or {1})";
      OrFilterCollectionFilterFormat = "{0}";
      OrFilterCollectionPrefix = "(";
      OrFilterCollectionSuffix = ")";
      OrFilterCollectionOperator = " or ";
      NotFormat = "(NOT ({0}))";
      AndFormat = "({0} and {1})";
      AndFilterCollectionFilterFormat = "{0}";
      AndFilterCollectionPrefix = "(";
      AndFilterCollectionSuffix = ")";
      AndFilterCollectionOperator = " and ";
      StartsWithFormat = "{0} like N'{1}%'";
      PropertyFormat = "[{0}]";
      ValueFormat = "{0}";
      EndsWithFormat = "{0} like N'%{1}'";
      TextFormat = "N'{0}'";
      MemoFormat = "N'{0}'";
      NumberFormat = "{0}";
      DecimalFormat = "{0}";
      AutonumberFormat = "{0}";
      YesNoFormat = "{0}";
      YesNoFormatProvider = new SqlBoolean();
      DateTimeFormat = "N'{0}'";
      DateTimeFormatProvider = new SqlDate();
      ImageFormat = "N'{0}'";
      FileFormat = "N'{0}'";
      MultiValueFormat = "'{0}'";
      IsNullFormat = "{0} IS NULL";
    }

    public override string visit(PropertyExp property)
    {
      // An empty PropertyFormat turns this override off: no name is stored and null is returned.
      if (!string.IsNullOrEmpty(PropertyFormat))
      {
        _propName = property.ToString();
        return property.ToString();
      }

      return null;
    }

    public override string visit(ValueExp value)
    {
      if (!string.IsNullOrEmpty(ValueFormat))
      {
        // Text-like types give N'...' back to the expression and plain '...' to the dictionary.
        // For example, O'Brien becomes N'O''Brien' and 'O''Brien'.
        if (value.SoType == SoType.Char ||
            value.SoType == SoType.DateTime ||
            value.SoType == SoType.Image ||
            value.SoType == SoType.Memo ||
            value.SoType == SoType.MultiValue ||
            value.SoType == SoType.Text ||
            value.SoType == SoType.Date
            )
        {
          // If no property has been visited yet, _propName is null and ContainsKey throws
          // ArgumentNullException.
          if (!Filter.ContainsKey(_propName))
          {
            Filter.Add(_propName, "'" + value.Value.ToString().Replace("'", "''") + "'");
          }
          return "N'" + value.Value.ToString().Replace("'", "''") + "'";
        }

        // Non-text types go through FormatNonTextLiteral, and the same literal is both stored and
        // returned.
        string literal = FormatNonTextLiteral(value.Value);
        if (!Filter.ContainsKey(_propName))
        {
          Filter.Add(_propName, literal);
        }
        return literal;
      }

      // When ValueFormat is empty, formatting is left to FilterBase and nothing is recorded.
      return base.visit(value);
    }

    private static string FormatNonTextLiteral(object v)
    {
      if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint ||
          v is long || v is ulong || v is float || v is double || v is decimal)
      {
        // Uses the invariant culture, so a decimal such as 1.5 always renders as 1.5
        // whatever the current culture.
        return Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
      }
      // Any other runtime type, such as a bool or Guid, is quoted as Unicode text. For example,
      // true becomes N'True'.
      return "N'" + v.ToString().Replace("'", "''") + "'";
    }
  }
}
