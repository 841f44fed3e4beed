/*
 * Writes messages to the SharePoint ULS trace log through a new listener on each call, putting the
 * fixed "CALRELIO - " tag in front of the category.
 */
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.Diagnostics
{
    public class TraceLogger
    {
        /// <summary>
        /// Category gets the "CALRELIO - " prefix; null or empty becomes "CALRELIO - Unspecified".
        /// </summary>
        public static void Write(string message, string category)
        {
            // Each call creates and disposes its own listener, so nothing is shared between
            // writes.
            using (SPULSTraceListener listener = new SPULSTraceListener())
            {
                if (!string.IsNullOrEmpty(category))
                {
                    listener.Write(message, "CALRELIO - " + category);
                }
                else
                {
                    listener.Write(message, "CALRELIO - Unspecified");
                }
            }
        }

        /// <summary>
        /// Uses the same category rule as Write, with the listener's WriteLine.
        /// </summary>
        public static void WriteLine(string message, string category)
        {
            using (SPULSTraceListener listener = new SPULSTraceListener())
            {
                if (!string.IsNullOrEmpty(category))
                {
                    listener.WriteLine(message, "CALRELIO - " + category);
                }
                else
                {
                    listener.WriteLine(message, "CALRELIO - Unspecified");
                }
            }
        }
    }
}
