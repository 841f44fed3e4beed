/*
 * A logging scope that also records the service object and method names, which
 * SmartObjectLogger.ExecuteServiceObjectStart reads back for its start event.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    public class ServiceObjectLoggingScope : LoggingScope
    {
        public string ServiceObjectName { get; }
        public string ServiceObjectMethodName { get; }

        public ServiceObjectLoggingScope(string serviceObjectName, string serviceObjectMethodName)
        {
            ServiceObjectName = serviceObjectName;
            ServiceObjectMethodName = serviceObjectMethodName;
        }
    }
}
