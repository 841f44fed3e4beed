using System;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column shown as a button with the field's text that raises CommandName on the grid.
    /// </summary>
    [Serializable]
    public class ButtonColumn : Column
    {
        public string CommandName { get; set; }

        public new ButtonField GetBoundField()
        {
            ButtonField field = new ButtonField();
            field.DataTextField = DataField;
            field.HeaderText = HeaderText;
            field.CommandName = CommandName;
            return field;
        }
    }
}
