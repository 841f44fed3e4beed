/*
 * Reader options; InitialStackSize pre-sizes the nesting stack and defaults to zero.
 */
namespace SourceCode.Json
{
    public class JsonReaderSettings
    {
        public int InitialStackSize { get; set; }
    }
}
