/*
 * Strips GUID-shaped substrings from a name and trims the given characters from both ends, logging
 * each step; if anything throws, the input comes back unchanged.
 */
using System;
using System.Text.RegularExpressions;

using SourceCode.Install.Logging;

namespace SourceCode.Install.IO
{
    public static class StringHelper
    {
        public static string RemoveGuid(string stringWithGuid, params char[] trimChars)
        {
            try
            {
                Regex rgx = new Regex("[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}", RegexOptions.IgnoreCase);
                Log.WriteDebug("Remove any GUID from the target name: {0}", stringWithGuid);
                Log.WriteDebug("Regex GUID match: {0}", rgx.IsMatch(stringWithGuid));
                // For example, "Task_0A1B2C3D-4E5F-6A7B-8C9D-0E1F2A3B4C5D" with trim char '_'
                // becomes "Task_" after the replace and "Task" after Trim.
                string newString = rgx.Replace(stringWithGuid, string.Empty).Trim(trimChars);
                Log.WriteDebug("New target name: {0}", newString);

                return newString;
            }
            catch (Exception e)
            {
                Log.WriteDebug("Could not remove the GUID from the target name. Exception: {0}", e.Message);
                return stringWithGuid;
            }
        }
    }
}
