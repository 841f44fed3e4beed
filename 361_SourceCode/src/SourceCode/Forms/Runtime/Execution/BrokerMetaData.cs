/*
 * Base for broker metadata that reads and writes JSON and copies itself.
 */
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
    internal abstract class BrokerMetaData
    {
        internal abstract void ReadJson(JsonReader reader);
        internal abstract void WriteJson(JsonWriter writer);
        internal abstract object Clone();
    }
}
