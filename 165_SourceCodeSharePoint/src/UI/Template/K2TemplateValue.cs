using System.Web.UI;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Reads a row's field for the K2 templates: the data item of the row that holds the control.
    /// </summary>
    static class K2TemplateValue
    {
        /// <summary>
        /// The field's value in the control's row, or null where the row has no data item or no
        /// field is named.
        /// </summary>
        public static object Of(Control control, string dataField)
        {
            object dataItem = control.NamingContainer == null ? null : DataBinder.GetDataItem(control.NamingContainer);
            if (dataItem == null || string.IsNullOrEmpty(dataField))
                return null;
            return DataBinder.Eval(dataItem, dataField);
        }
    }
}
