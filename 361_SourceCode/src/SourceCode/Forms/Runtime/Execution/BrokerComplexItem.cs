/*
 * Represents one item that is either a plain string Value or a nested BrokerMapping, chosen by the
 * JSON token the reader is on.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
  internal class BrokerComplexItem : BrokerItem
  {
    internal string Value { get; set; }

    internal BrokerMapping Mapping { get; set; }

    #region Constructors

    internal BrokerComplexItem()
    {
      Mapping = new BrokerMapping();
    }

    internal BrokerComplexItem(JsonReader reader)
      : this()
    {
      ReadJson(reader);
    }

    #endregion

    #region Private methods

    private void ReadJson(JsonReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException(nameof (reader));

      // A string or null token fills Value and keeps the empty Mapping from the constructor; any
      // other token replaces Mapping with one parsed from the reader.
      if ((reader.JsonType == JsonReaderTypes.String || reader.JsonType == JsonReaderTypes.Null))
        Value = reader.ReadString();
      else
        Mapping = new BrokerMapping(reader);
    }

    #endregion

    /// <summary>
    /// Shallow copy: the clone shares the same Mapping instance.
    /// </summary>
    internal override object Clone()
    {
      return this.MemberwiseClone() as BrokerComplexItem;
    }

    #region json

    /// <summary>
    /// Writing is not supported, so every call throws.
    /// </summary>
    internal override void WriteJson(JsonWriter writer)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
