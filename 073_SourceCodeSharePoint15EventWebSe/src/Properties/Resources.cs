/*
 * Holds the texts the event web service logs as get-only properties, each returning a fixed
 * literal; most are composite format strings whose numbered placeholders take arguments in order.
 */
namespace SourceCode.SharePoint15.Event.WebService.Properties
{
    /// <summary>
    /// The messages the event web service logs.
    /// </summary>
    internal static class Resources
    {
        internal static string RemoteEventReceiverInvoked => "Remote event receiver invoked for event {0}.";

        internal static string Info_StartProcess_EventRaised => "Event {0} raised on the event bus.";

        internal static string ListDisplayName => "List display name : {0}";

        internal static string ListId => "List id : {0}";

        internal static string ListItemId => "List item id : {0}";

        /// <summary>
        /// Takes two arguments: the list as {0}, the site as {1}.
        /// </summary>
        internal static string SmartObjectName_null => "No SmartObject is generated for list {0} on site {1}.";

        internal static string Userlogin_null => "Id : {0}. The user {1} could not be resolved to a fully qualified name.";

        /// <summary>
        /// Has no placeholders, so it needs no format arguments.
        /// </summary>
        internal static string Warning_ConnectionSettingsExist_NotValid => "The HostServerConnectionString, WorkflowServerConnectionString and HostName application settings must be set.";
    }
}
