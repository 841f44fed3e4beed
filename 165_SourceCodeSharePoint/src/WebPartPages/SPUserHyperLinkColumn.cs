using System;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column that shows a SharePoint user's name as a link to the user's details page; the
    /// field IdField names holds the user's id.
    /// </summary>
    [Serializable]
    public class SPUserHyperLinkColumn : Column
    {
        public string IdField { get; set; }

        public new HyperLinkField GetBoundField()
        {
            HyperLinkField field = new HyperLinkField();
            field.DataTextField = DataField;
            field.HeaderText = HeaderText;
            field.SortExpression = DataField;
            field.DataNavigateUrlFields = new string[] { string.IsNullOrEmpty(IdField) ? DataField : IdField };
            field.DataNavigateUrlFormatString = "/_layouts/userdisp.aspx?ID={0}";
            return field;
        }
    }
}
