namespace SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Properties
{
    /// <summary>
    /// The names of the custom events the recorder raises on the event bus.
    /// </summary>
    public static class Resources
    {
        public static string ProcessStarterEventName => "SharePoint Process Starter";

        public static string ProcessStarterInitializerEventName => "SharePoint Process Starter Initializer";

        public static string ProcessStarterWebhookEventName => "SharePoint Process Starter Webhook";
    }
}
