/*
 * Reads a JSON object of named properties into a collection and copies it element by element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerPropertyCollection : Collection<BrokerProperty>
  {
    internal BrokerPropertyCollection()
    {
    }

    internal BrokerPropertyCollection(IList<BrokerProperty> list)
      : base(list)
    {
    }

    internal BrokerPropertyCollection(JsonReader reader)
      : this()
    {
      ReadJson(reader);
    }

    /// <summary>
    /// Each element is copied with BrokerProperty.Clone, which is member-wise, so nested mapping
    /// and multiple-value objects stay shared.
    /// </summary>
    internal BrokerPropertyCollection Clone()
    {
      var clone = new List<BrokerProperty>(Count);
      foreach (var property in this)
      {
        clone.Add(property.Clone() as BrokerProperty);
      }
      return new BrokerPropertyCollection(clone);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      // Each BrokerProperty consumes one name and its object, so an empty object gives an empty
      // collection.
      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        var property = new BrokerProperty(reader);
        Add(property);
      }
      reader.ReadEndObject();
    }
  }
}
