using System;
using SourceCode.SharePoint.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column shown with the item menu that MenuTemplateId names, whose tokens
    /// TokenNameAndValueFields takes from the row.
    /// </summary>
    [Serializable]
    public class MenuColumn : Column
    {
        public string MenuTemplateId { get; set; }

        public string TokenNameAndValueFields { get; set; }

        public new K2SPMenuField GetBoundField()
        {
            K2SPMenuField field = new K2SPMenuField();
            field.DataField = DataField;
            field.HeaderText = HeaderText;
            field.SortExpression = DataField;
            field.MenuTemplateId = MenuTemplateId;
            field.TokenNameAndValueFields = TokenNameAndValueFields;
            return field;
        }
    }
}
