/*
 * Enumerates the overall outcome of a conversion; the string converter and EnumMember values make
 * JSON carry each member's name as text.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SourceCode.BeltaTia.Enums
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConversionStatus
    {
        [EnumMember(Value = "Success")]
        Success,
        [EnumMember(Value = "Failure")]
        Failure,
        [EnumMember(Value = "PartialSuccess")]
        PartialSuccess
    }
}
