using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    /// <summary>
    /// SubFolderNames is not marked JsonProperty and so is never serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class K2RootFolder : K2Object, IK2RootFolder
    {
        public K2RootFolder()
        {
            ContentTypeOrder = new List<string>();
            SubFolderNames = new List<string>();
        }

        [JsonProperty]
        public IList<string> ContentTypeOrder { get; set; }

        public IList<string> SubFolderNames { get; set; }


        private static IEnumerable<string> CreateK2ContentTypeOrderCollection(JObject json)
        {
            var result = new List<string>();

            // A deferred reply means the collection was not expanded; null is returned to tell
            // this apart from an empty list.
            if (json["__deferred"] != null)
            {
                return null;
            }

            // get the "results" container
            var results = json["results"].Value<JArray>();
            // Each entry is flattened, so one entry with several values adds several strings, in
            // the reply's order.
            foreach (var jToken in results)
            {
                var jObject = jToken as JObject;
                result.AddRange(GetK2ContentTypeOrder(jObject));
            }

            return result;
        }

        private static IEnumerable<string> CreateRootFolderSubFolderCollection(JObject json)
        {
            var result = new List<string>();

            if (json["__deferred"] != null)
            {
                return null;
            }

            // get the "results" container
            var results = json["results"].Value<JArray>();
            foreach (var jToken in results)
            {
                var jObject = jToken as JObject;
                result.AddRange(GetRootFolderSubFolderNames(jObject));
            }

            return result;
        }

        /// <summary>
        /// Generic json props with regular parsing failed as it could not convert single property sets
        /// This is a bit stronger than just reading in the properties
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static IEnumerable<string> GetK2ContentTypeOrder(JObject json)
        {
            var items = new List<string>();

            // Every key except __metadata is taken, because entries may hold one value or several
            // and typed parsing failed on single-value sets.
            foreach (var prop in json)
            {
                // Contains, not equality, so any key that includes "__metadata" is skipped.
                if (prop.Key.Contains("__metadata") == false)
                {
                    items.Add(prop.Value.ToString());
                }
            }

            return items;
        }

        private static IEnumerable<string> GetRootFolderSubFolderNames(JObject json)
        {
            var items = new List<string>();

            foreach (var prop in json)
            {
                if (prop.Key.Contains("__metadata") == false)
                {
                    items.Add(prop.Value.ToString());
                }
            }

            return items;
        }
    }
}
