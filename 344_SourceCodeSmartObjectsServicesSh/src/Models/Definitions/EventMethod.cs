/*
 * Names the event service methods as exact strings. Registering and removing come in a plain form
 * and a site form, such as RegisterSiteEvent and RemoveAllEventsForSite.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class EventMethod
    {
        // Public methods
        public const string GetEventReceivers = "GetEventReceivers";

        public const string RegisterEvent = "RegisterEvent";

        public const string RegisterSiteEvent = "RegisterSiteEvent";

        public const string RemoveAllEvents = "RemoveAllEvents";

        public const string RemoveAllEventsForSite = "RemoveAllEventsForSite";

        public const string RemoveSpecificEvents = "RemoveSpecificEvents";
    }
}
