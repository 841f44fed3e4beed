using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint; 

namespace SourceCode.SharePoint.Utilities
{
    public class ManageListItemFields
    {
        /// <summary>
        /// Matches on display Title with an exact, case-sensitive comparison, not on internal name.
        /// </summary>
        public static bool CheckFieldExists(SPFieldCollection spFields, string fieldTitle)
        {
            foreach (SPField fld in spFields)
            {
                if (fieldTitle == fld.Title)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns "" both for an unknown field and for an empty value, so callers cannot tell the
        /// two apart. ContainsField finds the field by title or internal name.
        /// </summary>
        public static string GetFieldValue(SPListItem item, string fieldName)
        {
            if (item.Fields.ContainsField(fieldName))
            {
                if (item[fieldName] != null)
                    return item[fieldName].ToString();
                else
                    return "";
            }
            else
                return "";
        }
    }
}
