/*
 * Data field value types; numbering starts at 1, so the default value 0 matches no member.
 */
namespace SourceCode.Client.Workflow
{
    public enum DataFieldType
    {
        Boolean = 1,
        DateTime,
        Decimal,
        Double,
        Integer,
        Long,
        String,
        Binary
    }
}
