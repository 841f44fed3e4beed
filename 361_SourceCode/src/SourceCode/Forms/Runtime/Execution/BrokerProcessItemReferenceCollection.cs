/*
 * Reads a JSON array of process item references into a collection and clones it element by
 * element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerProcessItemReferenceCollection : Collection<BrokerProcessItemReference>
  {
    internal BrokerProcessItemReferenceCollection()
    {
    }

    internal BrokerProcessItemReferenceCollection(IList<BrokerProcessItemReference> list)
      : base(list)
    {
    }

    internal BrokerProcessItemReferenceCollection(JsonReader reader)
    {
      ReadJson(reader);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      reader.ReadStartArray();
      // Each BrokerProcessItemReference consumes one object, so the loop runs once per element and
      // an empty array yields an empty collection.
      while (reader.JsonType != JsonReaderTypes.EndArray)
      {
        var reference = new BrokerProcessItemReference(reader);
        Add(reference);
      }
      reader.ReadEndArray();
    }

    /// <summary>
    /// Each reference is cloned, giving the copy its own reference objects.
    /// </summary>
    internal BrokerProcessItemReferenceCollection Clone()
    {
      var list = new List<BrokerProcessItemReference>(Count);
      foreach (var reference in this)
      {
        list.Add(reference.Clone());
      }
      return new BrokerProcessItemReferenceCollection(list);
    }
  }
}
