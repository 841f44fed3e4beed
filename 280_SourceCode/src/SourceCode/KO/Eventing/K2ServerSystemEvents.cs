using System;
using System.Linq;

namespace SourceCode.KO.Eventing
{
    /// <summary>
    /// Represents an Object that is used to Raise Events from the Server to the K2AppsCalling Code.
    /// </summary>
    public class K2ServerSystemEvents
    {
        /// <summary>
        /// Occurs when the license reminder message is sent from the server.
        /// </summary>
        public static event K2SystemEventDelegate OnLicenseReminderMessage;

        /// <summary>
        /// Raises the OnLicenseReminderMessage event.
        /// </summary>
        /// <param name="message">The license reminder message.</param>
        internal static void LicenseReminderMessage(string message)
        {
            // Copying the static event to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            K2SystemEventDelegate delg = OnLicenseReminderMessage;
            if (delg != null)
            {
                delg(message);
            }
        }
    }
}
