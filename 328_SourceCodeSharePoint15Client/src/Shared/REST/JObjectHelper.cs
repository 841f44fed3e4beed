namespace SourceCode.SharePoint15.Client.Shared.REST
{
    using System.Collections.Generic;
    using System.Linq;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Reads REST answers in verbose JSON, whose entity sits under "d" and a collection's entities
    /// under "d"/"results".
    /// </summary>
    public static class JObjectHelper
    {
        /// <summary>
        /// The scalar properties of the answer's entity; nested objects and the metadata are left
        /// out.
        /// </summary>
        public static Dictionary<string, object> ParseSingleLevelJSONResult(JObject response)
        {
            var entity = response["d"] as JObject ?? response;
            return ToDictionary(entity);
        }

        /// <summary>
        /// The entities of a collection held under the given property (its "results"), each as
        /// its properties; null when the property holds no collection.
        /// </summary>
        public static List<Dictionary<string, object>> ParseMultiLevelJSONResult(JObject response, string collectionPropertyName)
        {
            var collection = response[collectionPropertyName] as JArray;
            return collection?.OfType<JObject>().Select(entity => entity.ToObject<Dictionary<string, object>>()).ToList();
        }

        internal static Dictionary<string, object> ToDictionary(JObject entity)
        {
            return entity.Properties()
                .Where(p => p.Name != "__metadata" && !(p.Value is JObject) && !(p.Value is JArray))
                .ToDictionary(p => p.Name, p => ((JValue)p.Value).Value);
        }
    }
}
