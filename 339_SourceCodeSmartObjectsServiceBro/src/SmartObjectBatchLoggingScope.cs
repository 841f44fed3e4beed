/*
 * A logging scope that records how many SmartObjects a batch holds, which
 * SmartObjectLogger.SmartObjectBatchStart reads back for its event.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    public class SmartObjectBatchLoggingScope : LoggingScope
    {
        public int NumberOfSmartObjects { get; }

        public SmartObjectBatchLoggingScope(int numberOfSmartObjects)
        {
            NumberOfSmartObjects = numberOfSmartObjects;
        }
    }
}
