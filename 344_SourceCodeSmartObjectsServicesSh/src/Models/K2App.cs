/*
 * Builds a K2App model from a JSON document listing apps: CreateNew parses the text with
 * K2Object.ParseJson and walks the apps array. The first entry whose productId matches the given
 * id, ignoring case, has every top-level property copied into the model as a string; with no match
 * the model comes back with nothing set.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

using Properties = SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class K2App : K2Object, IK2App
    {
        public static K2App CreateNew(string jsonString, string appProductId)
        {
            var model = new K2App();

            var json = K2Object.ParseJson(jsonString);
            var apps = json["apps"];

            foreach (var item in apps)
            {
                if (item["productId"].Value<string>().Equals(appProductId, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var obj in item.Value<JObject>())
                    {
                        // JToken.ToString gives the plain value for scalars but indented JSON text
                        // for nested objects or arrays.
                        model.SetProperty(obj.Key, obj.Value.ToString());
                    }
                    break;
                }
            }
            return model;
        }
    }
}
