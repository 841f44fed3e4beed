using System;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A column of a list view, bound to a data field; the grid adds its columns in Position order
    /// as the field its Type names.
    /// </summary>
    [Serializable]
    public class Column
    {
        public string DataField { get; set; }

        public string HeaderText { get; set; }

        public int Position { get; set; }

        public ColumnType Type { get; set; }

        public BoundField GetBoundField()
        {
            BoundField field = new BoundField();
            field.DataField = DataField;
            field.HeaderText = HeaderText;
            field.SortExpression = DataField;
            return field;
        }
    }
}
