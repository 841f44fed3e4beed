namespace SourceCode.EventBus.Interfaces
{
    /// <summary>
    /// The log message ids of the event bus's message sources.
    /// </summary>
    public enum EventBusInterfaceEventCodes : long
    {
        EventBusInterfaceNullConfigurationData = 7700,
        EventBusInterfaceWritePermissionDenied = 7701,
        EventBusInterfaceMSMQNotExist = 7702,
        EventBusInterfaceMSMQCreated = 7703,
        EventBusInterfaceMSMQCreateFailed = 7704,
        EventBusInterfaceUndefinedErrorTestingConnectivity = 7705,
        EventBusInterfaceMessageRecieve = 7706,
        EventBusInterfaceMessageRecieveInternalException = 7707,
    }
}
