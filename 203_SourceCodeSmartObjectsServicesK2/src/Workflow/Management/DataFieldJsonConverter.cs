using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  /// <seealso cref="Newtonsoft.Json.JsonConverter" />
  public class DataFieldJsonConverter : JsonConverter
  {
    #region Constants
    /// <summary>
    /// These are the JSON property names for a data field, which ReadJson reads.
    /// </summary>
    const string DataFieldName = "Name";
    const string DataFieldType = "Type";
    const string DataFieldValue = "Value";
    #endregion Constants

    /// <summary>
    /// Determines whether this instance can convert the specified object type.
    /// </summary>
    /// <param name="objectType">Type of the object.</param>
    /// <returns>
    ///   <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
    /// </returns>
    public override bool CanConvert(Type objectType)
    {
      // Only exact DataField matches. Subclasses are not handled by this converter.
      return objectType == typeof(DataField);
    }

    /// <summary>
    /// Writes the JSON.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="value">The value.</param>
    /// <param name="serializer">The serializer.</param>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      // do nothing
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="DataFieldJsonConverter"/> can read.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can read; otherwise, <c>false</c>.
    /// </value>
    public override bool CanRead
    {
      get { return true; }
    }

    /// <summary>
    /// Reads a data field from its name, type and value; a value that is not text (such as a
    /// number or an object) is kept as its JSON text.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.TokenType == JsonToken.Null)
        return null;

      var item = JObject.Load(reader);
      var value = item[DataFieldValue];
      return new DataField
      {
        Name = (string)item[DataFieldName],
        Type = (string)item[DataFieldType],
        Value = value == null || value.Type == JTokenType.Null ? null : value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None)
      };
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="DataFieldJsonConverter"/> can write.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance can write; otherwise, <c>false</c>.
    /// </value>
    public override bool CanWrite
    {
      // Writing is switched off, so the serializer never calls WriteJson and the default output is
      // used.
      get { return false; }
    }

  }
}
