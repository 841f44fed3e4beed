using System;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column of a boolean field, shown as a checkbox.
    /// </summary>
    [Serializable]
    public class CheckBoxColumn : Column
    {
        public new CheckBoxField GetBoundField()
        {
            CheckBoxField field = new CheckBoxField();
            field.DataField = DataField;
            field.HeaderText = HeaderText;
            field.SortExpression = DataField;
            return field;
        }
    }
}
