using System;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebPartPages
{
    /// <summary>
    /// A view column shown as a link: the field's text, to the address NavigateUrlFormat makes of
    /// the field.
    /// </summary>
    [Serializable]
    public class HyperLinkColumn : Column
    {
        public string NavigateUrlFormat { get; set; }

        public new HyperLinkField GetBoundField()
        {
            HyperLinkField field = new HyperLinkField();
            field.DataTextField = DataField;
            field.HeaderText = HeaderText;
            field.SortExpression = DataField;
            field.DataNavigateUrlFields = new string[] { DataField };
            field.DataNavigateUrlFormatString = string.IsNullOrEmpty(NavigateUrlFormat) ? "{0}" : NavigateUrlFormat;
            return field;
        }
    }
}
