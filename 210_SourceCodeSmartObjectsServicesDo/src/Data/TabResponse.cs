/*
 * Reads tab lists from JSON. TabResponse binds only signHereTabs. TabConverter flattens an object
 * whose properties are arrays of tabs into one list of TabItem, tagging each item with a type
 * taken from the property it came from.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
    public class TabResponse
    {
        [JsonProperty("signHereTabs")]
        public List<TabItem> SignHereTabs { get; set; }
    }

    public class TabItem : TabControl
    {
        [JsonProperty("tabId")]
        public string TabId { get; set; }
    }

    internal class TabConverter : JsonConverter
    {
        /// <summary>
        /// Accepts every type, so what passes through this converter depends only on where it is
        /// attached.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override bool CanRead => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var tabs = JObject.Load(reader);
            var items = new List<TabItem>();

            // Properties whose value is not an array are skipped, e.g.
            // {"signHereTabs":[a,b],"textTabs":[c],"count":3} yields a, b, c in that order.
            foreach (var tabsProperty in tabs.Properties())
            {
                if (tabsProperty.Value.Type == JTokenType.Array)
                {
                    var those = JsonConvert.DeserializeObject<List<TabItem>>(tabsProperty.Value.ToString());

                    foreach (var thatTab in those)
                    {
                        // Type is JsonIgnore on TabControl, so it is set here from the property
                        // name through DsClient.ToTabType.
                        thatTab.Type = DsClient.ToTabType(tabsProperty.Name);
                    }

                    items.AddRange(those);
                }
            }

            return items;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The converter only reads; serializing a value through it throws.
            throw new NotSupportedException();
        }
    }
}
