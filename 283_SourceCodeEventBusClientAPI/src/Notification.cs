/*
 * Sends worklist item identifiers to the server's UpdateWorklistItemNotification method and
 * returns its bool reply. The two overloads differ only in whether the identifier type comes from
 * the Common or the Authoring namespace (aliased authType), and both call the same server method.
 */
using System.Collections.Generic;
using SourceCode.EventBus.Common;
using authType = SourceCode.EventBus.Authoring;
namespace SourceCode.EventBus.ClientAPI
{
    public class Notification : SourceCode.Hosting.Client.BaseAPI.BaseAPI
    {
        public bool UpdateWorklistItemNotification(List<WorklistItemIdentifier> worklistItemIdentifiers)
        {
            try
            {
                return (bool)RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation" // classname
                                 , "UpdateWorklistItemNotification" // Method name
                                 , new object[] { worklistItemIdentifiers });
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace, so the
                // try/catch has no effect on what callers see.
                throw;
            }
        }

        /// <summary>
        /// Overload for the Authoring identifier type; callers choose between the overloads by the
        /// list's element type.
        /// </summary>
        public bool UpdateWorklistItemNotification(List<authType.WorklistItemIdentifier> worklistItemIdentifiers)
        {
            try
            {
                return (bool)RemoteSessionCall("SourceCode.EventBus.Server.ClientServerImplimentation" // classname
                                 , "UpdateWorklistItemNotification" // Method name
                                 , new object[] { worklistItemIdentifiers });
            }
            catch
            {
                throw;
            }
        }
    }
}
