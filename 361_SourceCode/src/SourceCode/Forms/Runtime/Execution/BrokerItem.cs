/*
 * Base for broker items that can be copied and written as JSON.
 */
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
    internal abstract class BrokerItem
    {
        internal abstract object Clone();
        internal abstract void WriteJson(JsonWriter writer);
    }
}
