/*
 * Names five mapping kinds, numbered 0 (property) to 4 (system).
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    using SourceCode.Data.SmartObjectsClient;
    public enum MappingType
    {
        property,
        parameter,
        value,
        constant,
        system
    }
}
