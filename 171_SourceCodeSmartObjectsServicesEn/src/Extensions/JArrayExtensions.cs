/*
 * Turns a JSON array into compact text without its outer brackets, so ["a","b"] becomes "a","b".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class JArrayExtensions
    {
        public static string ToTagsString(this JArray array)
        {
            array.CheckNull(nameof(array));
            return array.ToString(Formatting.None).TrimStart('[').TrimEnd(']');
        }
    }
}
