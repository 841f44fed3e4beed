/*
 * Builds web models from SharePoint JSON: the string overload reads the reply under its "d" key
 * and expands child webs and lists into typed objects, while the JObject overload stores every key
 * of a child web as a string property. Child lists go through K2List's JObject factory, and child
 * webs whose WebTemplate is APP are dropped unless the caller asks for them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class K2Web : K2Object, IK2Web
    {
        /// <summary>
        /// Starts both sets empty so a web with no Webs or Lists key still enumerates as empty.
        /// </summary>
        public K2Web()
        {
            Webs = new HashSet<K2Web>();
            Lists = new HashSet<K2List>();
        }

        [JsonProperty]
        public HashSet<K2Web> Webs { get; set; }

        [JsonProperty]
        public HashSet<K2List> Lists { get; set; }

        /// <summary>
        /// Used for child webs: nested keys such as Webs are not expanded but kept as their JSON
        /// text.
        /// </summary>
        public static K2Web CreateNew(JObject json)
        {
            var newObject = new K2Web();

            foreach (var pair in json)
                switch (pair.Key)
                {
                    default:
                        newObject.SetProperty(pair.Key, pair.Value.ToString());
                        break;
                }

            return newObject;
        }

        public static K2Web CreateNew(string jsonString, bool includeAppTemplateSites = false)
        {
            var newObject = new K2Web();
            var jObject = ParseJson(jsonString);

            foreach (var pair in jObject["d"].Value<JObject>())
                switch (pair.Key)
                {
                    case "Webs":
                        var webs = pair.Value as JObject;
                        var webResults = webs?["results"] as JArray;
                        // A deferred or missing collection has no results array and is skipped;
                        // continue moves to the next key just as break would.
                        if (webResults == null) continue;

                        foreach (var item in webResults)
                        {
                            var web = item as JObject;
                            if (web != null)
                            {
                                var result = CreateNew(web);
                                // The WebTemplate check ignores case, and GetProperty throws if a
                                // child web has no WebTemplate key; items that are not objects are
                                // skipped.
                                if (includeAppTemplateSites || !result.GetProperty<string>("WebTemplate").Equals("APP", StringComparison.OrdinalIgnoreCase))
                                    newObject.Webs.Add(result);
                            }
                        }

                        break;
                    case "Lists":
                        var lists = pair.Value as JObject;
                        var listResults = lists?["results"] as JArray;
                        if (listResults == null) continue;

                        foreach (var item in listResults)
                        {
                            var list = item as JObject;
                            if (list != null)
                            {
                                var listObject = K2List.CreateNew(list);
                                newObject.Lists.Add(listObject);
                            }
                        }

                        break;
                    default:
                        newObject.SetProperty(pair.Key, pair.Value.ToString());
                        break;
                }

            return newObject;
        }
    }
}
