/*
 * Reads a JSON array of association objects into a collection, and copies that collection element
 * by element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerAssociationCollection : Collection<BrokerAssociation>
  {
    internal BrokerAssociationCollection()
    {
    }

    internal BrokerAssociationCollection(IList<BrokerAssociation> list)
      : base(list)
    {
    }

    internal BrokerAssociationCollection(JsonReader reader)
    {
      ReadJson(reader);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      // Each BrokerAssociation reader constructor consumes one whole object, so the loop runs once
      // per element and an empty array gives an empty collection.
      reader.ReadStartArray();
      while (reader.JsonType != JsonReaderTypes.EndArray)
      {
        var association = new BrokerAssociation(reader);
        Add(association);
      }
      reader.ReadEndArray();
    }

    /// <summary>
    /// Each element is cloned, so the new collection holds separate objects rather than the same
    /// references.
    /// </summary>
    internal BrokerAssociationCollection Clone()
    {
      var list = new List<BrokerAssociation>(Count);
      foreach (var association in this)
      {
        list.Add(association.Clone());
      }
      return new BrokerAssociationCollection(list);
    }
  }
}
