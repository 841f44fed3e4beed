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

        /// <summary>
        /// Reads a root folder of the verbose reply shape: its content type order and the names of
        /// its sub folders, when expanded, fill the two lists; every other key is stored as a
        /// string property.
        /// </summary>
        public static K2RootFolder CreateNew(JObject json)
        {
            var newObject = new K2RootFolder();

            foreach (var pair in json)
                switch (pair.Key)
                {
                    case "ContentTypeOrder":
                        var contentTypeOrder = CreateK2ContentTypeOrderCollection(pair.Value as JObject);
                        if (contentTypeOrder != null)
                            newObject.ContentTypeOrder = new List<string>(contentTypeOrder);
                        break;

                    case "Folders":
                        var subFolderNames = CreateRootFolderSubFolderCollection(pair.Value as JObject);
                        if (subFolderNames != null)
                            newObject.SubFolderNames = new List<string>(subFolderNames);
                        break;

                    default:
                        newObject.SetProperty(pair.Key, pair.Value.ToString());
                        break;
                }

            return newObject;
        }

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
