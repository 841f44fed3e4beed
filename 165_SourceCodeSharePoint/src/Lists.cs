/*
 * Field lookup helper for SharePoint lists.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint
{
    public class Lists
    {
        // Checks if a field exists in the target list
        public static bool CheckFieldExists(SPFieldCollection spFields, string fieldTitle)
        {
            // Linear scan by display title using case-sensitive ordinal equality. Internal names
            // are not checked, and an empty collection returns false.
            foreach (SPField currentField in spFields)
            {
                if (fieldTitle == currentField.Title)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
