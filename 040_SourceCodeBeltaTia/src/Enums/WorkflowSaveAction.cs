/*
 * Three save choices, serialized as their names because of the string converter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SourceCode.BeltaTia.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WorkflowSaveAction
    {
        Skip,
        Overwrite,
        Duplicate
    }
}
