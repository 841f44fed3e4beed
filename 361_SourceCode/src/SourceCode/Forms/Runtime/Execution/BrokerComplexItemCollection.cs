/*
 * Holds complex items read from JSON, or a single string, and exposes a combined Value. A string
 * or null token is stored directly; otherwise an array of BrokerComplexItem entries is read and
 * Value is built on demand from their values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerComplexItemCollection : Collection<BrokerComplexItem>
  {
    private string _value = String.Empty;

    internal string Value
    {
      get
      {
        // When the stored text is null or empty, the getter joins every item's Value in order and
        // caches it, e.g. items "<a>" and "</a>" give "<a></a>"; a non-empty stored value is
        // returned as it is, even if items change later.
        if (string.IsNullOrEmpty(_value))
        {
          foreach (var complexItem in this.Items)
          {
            _value = _value + complexItem.Value;
          }
        }
        return _value;
      }
      set { _value = value; }
    }

    /// <summary>
    /// True when at least one item is held, whatever Value contains.
    /// </summary>
    internal bool hasCollection
    {
      get { return Items.Count > 0; }
    }

    internal BrokerComplexItemCollection()
    {
    }

    internal BrokerComplexItemCollection(IList<BrokerComplexItem> list)
      : base(list)
    {
    }

    internal BrokerComplexItemCollection(JsonReader reader)
    {
      ReadJson(reader);
    }

    internal BrokerComplexItemCollection(string value)
    {
      Value = value;
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      if ((reader.JsonType == JsonReaderTypes.String || reader.JsonType == JsonReaderTypes.Null))
        Value = reader.ReadString();
      else
      {
        reader.ReadStartArray();
        while (reader.JsonType != JsonReaderTypes.EndArray)
        {
          BrokerComplexItem item = new BrokerComplexItem(reader);
          Add(item);
        }
        reader.ReadEndArray();
      }
    }
  }
}
