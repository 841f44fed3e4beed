/*
 * Tells whether a field collection holds a field whose display title equals the given one.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint
{
    public class Lists
    {
        public static bool CheckFieldExists(SPFieldCollection spFields, string fieldTitle)
        {
            foreach (SPField spField in spFields)
            {
                // Compares titles exactly and case-sensitively, not internal names.
                if (fieldTitle == spField.Title)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
