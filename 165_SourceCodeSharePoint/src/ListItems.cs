using Microsoft.SharePoint;

namespace SourceCode.SharePoint
{
    public class ListItems
    {
        //This method is used to get the field values on list item level.
        public static string GetFieldValue(SPListItem item, string fieldName)
        {
            // Checks that the field exists before indexing, because the item indexer throws for an
            // unknown field name.
            if (item.Fields.ContainsField(fieldName))
            {
                if (item[fieldName] != null)
                {
                    return item[fieldName].ToString();
                }
                else
                {
                    // Both a missing field and an empty value give "", so callers cannot tell them
                    // apart.
                    return "";
                }
            }
            return "";
        }
    }
}
