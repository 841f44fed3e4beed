/*
 * A typed, named data field whose value is held as an untyped object.
 */
namespace SourceCode.Client.Workflow
{
    public interface IDataField
    {
        string Name { get; }

        object Value { get; set; }

        bool IsHidden { get; }

        DataFieldType Type { get; }
    }
}
