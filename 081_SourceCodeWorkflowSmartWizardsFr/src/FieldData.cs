/*
 * Settings for one field row: names, type, selected K2Field value, line count, owner window and
 * context.
 */
using System;
using System.Windows;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.SmartWizards.Framework
{
  public class FieldData
  {
    private Boolean _isRequired;

    public Boolean ColumnUseField { get; set; }

    public String ColumnFieldFriendlyName { get; set; }

    public String ColumnFieldPropertyName { get; set; }

    public String ColumnFieldType { get; set; }

    public K2Field ColumnK2FieldValue { get; set; }

    public int MultiLine { get; set; }

    public Window ParentWindow { get; set; }

    public Object Context { get; set; }

    public Boolean isReturnMapping { get; set; }

    /// <summary>
    /// A return mapping is never required: this reads false whenever isReturnMapping is true,
    /// whatever value was set.
    /// </summary>
    public Boolean Required { get { return _isRequired && !isReturnMapping; } set { _isRequired = value; } }
  }
}
