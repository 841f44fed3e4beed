/*
 * Declares three enums without explicit values, so members number from zero in declaration order;
 * reordering changes them.
 */
namespace SourceCode.SmartObjects.Runtime
{
    public enum SystemType
    {
        ThisSmartObjectName,
        ThisSmartObjectDisplayName,
        ThisSmartObjectGuid
    }
    public enum TransactionType
    {
        Continue,
        Stop,
        Rollback
    }
    public enum XmlMappingType
    {
        Text,
        XML
    }
}
