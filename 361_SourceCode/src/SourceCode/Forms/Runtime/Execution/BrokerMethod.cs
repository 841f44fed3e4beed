/*
 * Describes a method call by name with an optional filter and a set of sorters, filled directly or
 * from a JSON object. Every constructor starts with an empty Sorters collection, which ReadJson
 * may replace, and Clone copies all three members into a new instance.
 */
using System;
using System.Diagnostics;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  [DebuggerDisplay("Name={Name}, Filter={Filter}")]
  internal class BrokerMethod
  {
    internal string Name { get; set; }

    internal string Filter { get; set; }

    internal BrokerSorterCollection Sorters { get; private set; }

    internal BrokerMethod()
    {
      this.Sorters = new BrokerSorterCollection();
    }

    public BrokerMethod(string name, string filter)
      : this()
    {
      Name = name;
      Filter = filter;
    }

    internal BrokerMethod(JsonReader reader)
      : this()
    {
      ReadJson(reader);
    }

    /// <summary>
    /// Expects the reader at an object's start and leaves it past the end; names are compared
    /// upper-cased, SORTERS replaces the default empty collection, and any other name throws
    /// NotSupportedException.
    /// </summary>
    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        string name = reader.ReadName();
        switch (name.ToUpperInvariant())
        {
          case "NAME":
            this.Name = reader.ReadString();
            break;
          case "FILTER":
            this.Filter = reader.ReadString();
            break;
          case "SORTERS":
            this.Sorters = new BrokerSorterCollection(reader);
            break;
          default:
            throw new NotSupportedException(SR.GetString("ErrorPropertyNotSupported", (object) this.GetType().FullName, (object) name));
        }
      }
      reader.ReadEndObject();
    }

    /// <summary>
    /// Sorters is copied through its own Clone instead of the new method getting the same
    /// reference.
    /// </summary>
    internal BrokerMethod Clone()
    {
      return new BrokerMethod()
      {
        Name = this.Name,
        Filter = this.Filter,
        Sorters = this.Sorters.Clone()
      };
    }
  }
}
