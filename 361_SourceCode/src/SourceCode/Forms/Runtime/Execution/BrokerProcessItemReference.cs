/*
 * Points to an item used by a process: its name, object, view, control, context and instance
 * GUIDs, an optional counter and a collection set. GUID strings that fail to parse become
 * Guid.Empty, and an unrecognised JSON name is taken as XML for the collection set. Clone copies
 * each field into a new instance.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerProcessItemReference
  {
    internal string Name { get; set; }

    internal Guid ObjectGuid { get; set; }

    internal Guid ViewGuid { get; set; }

    internal Guid ControlGuid { get; set; }

    internal Guid ContextGuid { get; set; }

    internal string ContextType { get; set; }

    internal Guid InstanceGuid { get; set; }

    internal int? Counter { get; set; }

    /// <summary>
    /// Starts as an empty set in the constructor so it is not null after construction; ReadJson may
    /// replace it.
    /// </summary>
    internal BrokerCollectionSet Collection { get; private set; }

    internal BrokerProcessItemReference()
    {
      Collection = new BrokerCollectionSet();
    }

    internal BrokerProcessItemReference(JsonReader reader)
      : this()
    {
      ReadJson(reader);
    }

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));
      reader.ReadStartObject();
      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        string upperInvariant = reader.ReadName().ToUpperInvariant();
        switch (upperInvariant)
        {
          case "NAME":
            Name = reader.ReadString();
            break;
          case "OBJECTID":
            ObjectGuid = GetGuid(reader.ReadString());
            break;
          case "VIEWID":
            ViewGuid = GetGuid(reader.ReadString());
            break;
          case "CONTROLID":
            ControlGuid = GetGuid(reader.ReadString());
            break;
          case "CONTEXTID":
            ContextGuid = GetGuid(reader.ReadString());
            break;
          case "CONTEXTTYPE":
            ContextType = reader.ReadString();
            break;
          case "INSTANCEID":
            InstanceGuid = GetGuid(reader.ReadString());
            break;
          case "COUNTER":
            // int.Parse throws on text that is not a whole number: "3" gives 3, while "abc" stops
            // the read with a FormatException.
            Counter = (int.Parse(reader.ReadString()));
            break;
          case "COLLECTIONS":
            Collection = new BrokerCollectionSet(reader);
            break;
          default:
            // Any other name is read as a string; non-empty text replaces Collection with a set
            // built by FromXml, so the last such entry wins, while empty text leads to
            // reader.Skip.
            var xml = reader.ReadString();
            if (!string.IsNullOrEmpty(xml))
            {
              Collection = new BrokerCollectionSet();
              Collection.FromXml(xml);
            }
            else
              reader.Skip();
            break;
        }
      }
      reader.ReadEndObject();
    }

    /// <summary>
    /// Returns Guid.Empty when GuidHelper.TryParse reports failure, so a bad id reads the same as a
    /// missing one.
    /// </summary>
    private static Guid GetGuid(string value)
    {
      Guid g;
      if (AppFramework.GuidHelper.TryParse(value, out g))
        return g;

      return Guid.Empty;
    }

    internal BrokerProcessItemReference Clone()
    {
      return new BrokerProcessItemReference()
      {
        Name = Name,
        ObjectGuid = ObjectGuid,
        ViewGuid = ViewGuid,
        ControlGuid = ControlGuid,
        ContextGuid = ContextGuid,
        ContextType = ContextType,
        InstanceGuid = InstanceGuid,
        Counter = Counter,
        Collection = Collection.Clone()
      };
    }
  }
}
