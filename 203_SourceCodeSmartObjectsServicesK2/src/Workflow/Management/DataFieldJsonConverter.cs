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
    /// These are the JSON property names for a data field. None of them is read in this class.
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
      // CanRead is true, but ReadJson is not overridden here, so reading depends on the base
      // class.
      get { return true; }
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
