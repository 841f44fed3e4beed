/*
 * Models for item references that are read and written as JSON under camelCase names, plus
 * builders that turn sample items into NJsonSchema object schemas. ItemReference.ToJsonProperty
 * merges the properties of all its items into one schema. ItemReferenceItem.ToJsonProperty builds
 * the schema for a single item and labels each property with an x-ms-summary. In both, each
 * property's JSON type comes from CMN.Utils.GetJsonType applied to that property's string value.
 */
using System.Collections.Generic;
using System.Linq;
using NJsonSchema;
using Newtonsoft.Json;

using SourceCode.Web.Api.Workflow.Interfaces;

using CMN = SourceCode.Web.Api.Common;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class ItemReference
  {
    [JsonProperty(Order = 1, PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(Order = 2, PropertyName = "displayName")]
    public string DisplayName { get; set; }

    [JsonProperty(Order = 3, PropertyName = "type")]
    public string Type { get; set; }

    [JsonProperty(Order = 4, PropertyName = "primary")]
    public bool? Primary { get; set; }

    [JsonProperty(Order = 5, PropertyName = "settings")]
    public ItemReferenceSettings Settings { get; set; }

    [JsonProperty(Order = 6, PropertyName = "definition")]
    public string Definition { get; internal set; }

    [JsonProperty(Order = 7, PropertyName = "items")]
    public ItemReferenceItems Items { get; set; }

    [JsonProperty(Order = 8, PropertyName = "xmlContent")]
    public string XmlContent { get; internal set; }

    /// <summary>
    /// Builds one object schema covering every distinct property name found across all items.
    /// </summary>
    internal JsonProperty ToJsonProperty()
    {
      // Returns null unless there is at least one item, every item has a non-blank Id, and every
      // item has at least one property.
      if(Items?.Items == null || !Items.Items.Any() || 
        Items.Items.Any(a => string.IsNullOrWhiteSpace(a.Id)) || Items.Items.Any(i => i.ItemProperties == null || !i.ItemProperties.Any()))
        return null;

      JsonProperty itemSchema = new JsonProperty
      {
        Type = JsonObjectType.Object
      };

      // Grouping by name removes duplicates so Properties.Add never receives the same key twice,
      // and the first occurrence decides the type. For example, item A {x="1"} and item B
      // {x="abc", y="2"} give properties x and y, with x typed from "1".
      foreach(ItemReferenceItemProperties property in Items.Items.SelectMany<ItemReferenceItem, ItemReferenceItemProperties>(item => item.ItemProperties).GroupBy(x => x.Property.Name).Select(y => y.First()))
        itemSchema.Properties.Add(property.Property.Name, new JsonProperty { Type = CMN.Utils.GetJsonType(property.Property.Value) });

      return itemSchema;
    }
  }

  public class ItemReferenceItem
  {
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; }

    [JsonProperty(PropertyName = "itemProperties")]
    public IEnumerable<ItemReferenceItemProperties> ItemProperties { get; set; }

    [JsonProperty(PropertyName = "itemParameters")]
    public string ItemParameters { get; set; }

    /// <summary>
    /// Builds an object schema for this item alone and returns null when Id is blank or there are
    /// no properties.
    /// </summary>
    internal JsonProperty ToJsonProperty(IItemReferenceNameGenerator prefix)
    {
      if(string.IsNullOrWhiteSpace(Id) || ItemProperties == null || !ItemProperties.Any())
        return null;

      JsonProperty itemSchema = new JsonProperty
      {
        Type = JsonObjectType.Object
      };

      // As in ItemReference, the first property with a given name wins and later duplicates are
      // dropped.
      foreach(ItemReferenceItemProperties prop in ItemProperties.GroupBy(x => x.Property.Name).Select(y => y.First()))
      {
        // The generator, when given, supplies only the x-ms-summary label; the schema key below is
        // always the raw property name.
        string name = prefix != null ? prefix.GetName(prop.Property) : prop.Property.Name;
        itemSchema.Properties.Add(prop.Property.Name, new JsonProperty
        {
          Type = CMN.Utils.GetJsonType(prop.Property.Value),
          ExtensionData = new Dictionary<string, object>
          {
            { "x-ms-summary", name }
          }
        });
      }

      return itemSchema;
    }
  }

  public class ItemReferenceItemProperties
  {
    [JsonProperty(PropertyName = "itemProperty")]
    public ItemReferenceProperty Property { get; set; }
  }

  public class ItemReferenceItems
  {
    [JsonProperty(PropertyName = "lastId")]
    public string LastId { get; set; }

    [JsonProperty(PropertyName = "item")]
    public List<ItemReferenceItem> Items { get; set; }
  }

  public class ItemReferenceProperty
  {
    [JsonProperty(Order = 1, PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(Order = 2, PropertyName = "value")]
    public string Value { get; set; }
  }

  public class ItemReferenceSettingsMethod
  {
    [JsonProperty(Order = 1, PropertyName = "objectName")]
    public string ObjectName { get; set; }

    [JsonProperty(Order = 2, PropertyName = "objectTypes")]
    public IEnumerable<ItemReferenceSettingsMethodType> ObjectTypes { get; set; }

    [JsonProperty(Order = 3, PropertyName = "methodName")]
    public string MethodName { get; set; }

    [JsonProperty(Order = 4, PropertyName = "methodtype")]
    public string MethodType { get; set; }
  }


  public class ItemReferenceSettingsMethodType
  {
    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }
  }

  public class ItemReferenceSettings
  {
    [JsonProperty(PropertyName = "method")]
    public ItemReferenceSettingsMethod Method { get; set; }
  }
}
