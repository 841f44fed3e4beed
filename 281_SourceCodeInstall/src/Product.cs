/*
 * Declares a two-value product enum for use in JSON data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SourceCode.Install
{
    /// <summary>
    /// Json.NET writes and reads names such as "Connect" instead of numbers such as 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Product
    {
        K2,

        Connect
    }
}
