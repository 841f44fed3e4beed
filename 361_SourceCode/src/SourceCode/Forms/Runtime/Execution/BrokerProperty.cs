/*
 * Represents a named value that can be marked cleared, linked to a parameter mapping or given
 * multiple values; it is read from a JSON entry whose name becomes Name and whose object holds the
 * details.
 */
using System;
using System.Diagnostics;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  [DebuggerDisplay("Name={Name}, Value={Value}, Cleared={Cleared}, Parameter={Parameter}")]
  internal class BrokerProperty
  {
    internal string Name { get; set; }
    internal bool Cleared { get; set; }
    internal string Value { get; set; }
    internal BrokerMapping Parameter { get; set; }

    internal BrokerComplexItemCollection MultipleValues { get; set; }

    #region Constructors

    internal BrokerProperty()
    {
    }

    internal BrokerProperty(string name, string value, bool cleared)
    {
      Name = name;
      Cleared = cleared;
      Value = value;
    }

    internal BrokerProperty(string name, string value, bool cleared, BrokerMapping parameter)
      : this(name, value, cleared)
    {
      Parameter = parameter;
    }

    internal BrokerProperty(JsonReader reader)
    {
      ReadJson(reader);
    }

    #endregion

    /// <summary>
    /// Reads the entry's name first and then its object, so the reader must stand on a name rather
    /// than an opening brace.
    /// </summary>
    protected void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      this.Name = reader.ReadName();

      reader.ReadStartObject();

      while (reader.JsonType != JsonReaderTypes.EndObject)
      {
        string name = reader.ReadName();
        switch (name.ToUpperInvariant())
        {
          case "CLEARED":
            // Any non-empty string sets Cleared, so "false" also yields true and only empty text
            // leaves it false.
            this.Cleared = !string.IsNullOrEmpty(reader.ReadString());
            break;
          case "PARAMETER":
            this.Parameter = new BrokerMapping(reader);
            break;
          case "MULTIPLEVALUES":
            MultipleValues = new BrokerComplexItemCollection(reader);
            break;
          // Every unrecognised name is taken as the value, so with several such names the last one
          // wins.
          default:
            Value = reader.ReadString();
            break;
        }
      }
      reader.ReadEndObject();
    }

    /// <summary>
    /// Member-wise copy: Parameter and MultipleValues stay shared with the original.
    /// </summary>
    internal object Clone()
    {
      return this.MemberwiseClone();
    }
  }
}
