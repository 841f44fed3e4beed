/*
 * Models item references as nested serializable settings and items, each item carrying name/value
 * property pairs. Both ToJsonProperty methods turn these pairs into an object schema whose
 * property types come from Utils.GetJsonType on each value. ItemReference merges the properties of
 * all its items into one object. ItemReferenceItem builds the object for one item and labels each
 * property with a display name. Both return null instead of a schema when the data is incomplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NJsonSchema;
using NJsonSchema.Generation;
using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Interfaces;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class ItemReference
    {
        [JsonProperty(PropertyName = "name", Order = 1)]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "displayName", Order = 2)]
        public string DisplayName { get; set; }
        [JsonProperty(PropertyName = "type", Order = 3)]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "primary", Order = 4)]
        public bool? Primary { get; set; }
        [JsonProperty(PropertyName = "settings", Order = 5)]
        public ItemReferenceSettings Settings { get; set; }
        [JsonProperty(PropertyName = "definition", Order = 6)]
        public string Definition { get; internal set; }
        [JsonProperty(PropertyName = "items", Order = 7)]
        public ItemReferenceItems Items { get; set; }
        [JsonProperty(PropertyName = "xmlContent", Order = 8)]
        public string XmlContent { get; internal set; }
        internal JsonProperty ToJsonProperty()
        {
            // Returns null unless there is at least one item and every item has a non-blank Id and
            // at least one property. A single bad item rejects the whole reference.
            if (this.Items?.Items == null || !this.Items.Items.Any() ||
                this.Items.Items.Any(a => string.IsNullOrWhiteSpace(a.Id)) ||
                this.Items.Items.Any(i => i.ItemProperties == null || !i.ItemProperties.Any()))
                return null;
            var jProp = new JsonProperty { Type = JsonObjectType.Object };
            // Properties from all items are flattened into one object keyed by property name. For
            // example, two items that both define "Title" make Add throw on the second one.
            foreach (var property in this.Items.Items.SelectMany(item => item.ItemProperties))
                jProp.Properties.Add(property.Property.Name, new JsonProperty() { Type = Utils.GetJsonType(property.Property.Value) });
            return jProp;
        }
    }
    public class ItemReferenceSettings
    {
        [JsonProperty(PropertyName = "method")]
        public ItemReferenceSettingsMethod Method { get; set; }
    }
    public class ItemReferenceSettingsMethod
    {
        [JsonProperty(PropertyName = "objectName", Order = 1)]
        public string ObjectName { get; set; }
        [JsonProperty(PropertyName = "objectTypes", Order = 2)]
        public IEnumerable<ItemReferenceSettingsMethodType> ObjectTypes { get; set; }
        [JsonProperty(PropertyName = "methodName", Order = 3)]
        public string MethodName { get; set; }
        [JsonProperty(PropertyName = "methodtype", Order = 4)]
        public string MethodType { get; set; }
    }
    public class ItemReferenceSettingsMethodType
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
    }
    public class ItemReferenceItems
    {
        /// <summary>
        /// Id of the last item; "item" below holds the items themselves.
        /// </summary>
        [JsonProperty(PropertyName = "lastId")]
        public string LastId { get; set; }
        [JsonProperty(PropertyName = "item")]
        public List<ItemReferenceItem> Items { get; set; }
    }
    public class ItemReferenceItem
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "itemProperties")]
        public IEnumerable<ItemReferenceItemProperties> ItemProperties { get; set; }
        [JsonProperty(PropertyName = "itemParameters")]
        public string ItemParameters { get; set; }
        internal JsonProperty ToJsonProperty(IItemReferenceNameGenerator prefix)
        {
            // The same checks as ItemReference.ToJsonProperty, applied to this one item. A blank
            // Id or no properties gives null.
            if (string.IsNullOrWhiteSpace(this.Id) || this.ItemProperties == null || !this.ItemProperties.Any())
                return null;
            var jProp = new JsonProperty { Type = JsonObjectType.Object };
            foreach (var property in this.ItemProperties)
            {
                // The schema key stays the raw property name. Only the x-ms-summary label uses the
                // generator's name, and it falls back to the raw name when no generator is passed.
                string niceName = prefix != null ? prefix.GetName(property.Property) : property.Property.Name;
                jProp.Properties.Add(
                    property.Property.Name,
                    new JsonProperty
                    {
                        Type = Utils.GetJsonType(property.Property.Value),
                        ExtensionData = new Dictionary<string, object>
                        {
                            { "x-ms-summary", niceName }
                        }
                    });
            }

            return jProp;
        }
    }
    public class ItemReferenceItemProperties
    {
        [JsonProperty(PropertyName = "itemProperty")]
        public ItemReferenceProperty Property { get; set; }
    }
    public class ItemReferenceProperty
    {
        [JsonProperty(PropertyName = "name", Order = 1)]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "value", Order = 2)]
        public string Value { get; set; }
    }
}
