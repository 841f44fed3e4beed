/*
 * Reads a JSON object whose entries are named parameters into a collection, and clones it entry by
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerParameterCollection : Collection<BrokerParameter>
  {
    internal BrokerParameterCollection()
    {
    }

    internal BrokerParameterCollection(IList<BrokerParameter> list)
      : base(list)
    {
    }

    internal BrokerParameterCollection(JsonReader reader)
      : this()
    {
      ReadJson(reader);
    }

    /// <summary>
    /// Each entry is copied with BrokerProperty.Clone, a member-wise copy, so Parameter and
    /// MultipleValues objects stay shared with the original.
    /// </summary>
    internal BrokerParameterCollection Clone()
    {
      var clone = new List<BrokerParameter>(Count);
      foreach (var parameter in this)
      {
        clone.Add(parameter.Clone() as BrokerParameter);
      }
      return new BrokerParameterCollection(clone);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      // Parameters arrive as an object rather than an array: each BrokerParameter reads its own
      // name and nested object, so the loop stops at the outer closing brace.
      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        var parameter = new BrokerParameter(reader);
        Add(parameter);
      }
      reader.ReadEndObject();
    }
  }
}
