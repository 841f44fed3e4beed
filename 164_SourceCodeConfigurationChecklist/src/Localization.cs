/*
 * Joins resource-translated item names into one localized phrase: every item but the last is
 * shaped with ListItem, the last with ListEnd, and ListCombine appends each shaped item to the
 * text built so far.
 */
using System.Text;
using System.Resources;

namespace SourceCode.Configuration.Checklist
{
    public static class Localization
    {
        public static string FormatList(string[] items, ResourceManager resources)
        {
            if (items == null || items.Length == 0)
                return "";

            if (items.Length == 1) // Just name it, don't punctuate it.
                return resources.GetString(items[0]);

            string n = string.Empty;

            for (int i = 0; i < items.Length; i++)
            {
                string format = string.Empty;

                if (i < items.Length - 1)
                    format = SourceCode.Configuration.Checklist.Properties.Resources.ListItem;
                else
                    format = SourceCode.Configuration.Checklist.Properties.Resources.ListEnd;

                // Null or empty entries are skipped, but their position still decides whether
                // ListItem or ListEnd applies.
                if (items[i] != null && items[i].Length > 0)
                    n = string.Format(SourceCode.Configuration.Checklist.Properties.Resources.ListCombine, n, string.Format(format, resources.GetString(items[i])));
            }

            return n;
        }
    }
}
