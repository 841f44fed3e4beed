/*
 * Reads a list item field as text, giving an empty string when the field is missing or its value
 * is null.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
namespace SourceCode.SharePoint
{
    public class ListItems
    {
        public static string GetFieldValue(SPListItem item, string fieldName)
        {
            // Checked before indexing, so a field the item lacks returns empty instead of reaching
            // the indexer.
            if (item.Fields.ContainsField(fieldName))
            {
                if (item[fieldName] != null)
                {
                    return item[fieldName].ToString();
                }
                else
                    return "";
            }
            else
            {
                return "";
            }
        }
    }
}
