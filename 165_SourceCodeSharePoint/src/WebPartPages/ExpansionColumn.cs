using System;
using SourceCode.SharePoint.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column with the image that expands or contracts the rows under a row; the field
    /// holds the row's parent number.
    /// </summary>
    [Serializable]
    public class ExpansionColumn : Column
    {
        public string ExpandedImagePath { get; set; }

        public string ContractedImagePath { get; set; }

        public new ExpansionTemplateField GetBoundField()
        {
            ExpansionTemplateField field = new ExpansionTemplateField();
            field.DataField = DataField;
            field.HeaderText = HeaderText;
            field.ExpandedImagePath = ExpandedImagePath;
            field.ContractedImagePath = ContractedImagePath;
            return field;
        }
    }
}
