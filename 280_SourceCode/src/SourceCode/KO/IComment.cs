/*
 * Describes a metadata-bearing item whose payload is a single text message.
 */
namespace SourceCode.KO
{
    public interface IComment : IMetaData
    {
        string Message { get; }
    }
}
