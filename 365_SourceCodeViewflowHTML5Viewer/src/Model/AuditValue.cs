/*
 * Holds one audited value of a field: what it was set to, who changed it and when. The data comes
 * from the attributes of an XML element, and WriteToJson writes it back out as a JSON object. The
 * field name comes from the caller, since the element carries only the Value, ChangedBy and
 * DateChanged attributes.
 */
using System;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class AuditValue
  {
    private const string CONST_NAME = "Name";
    private const string CONST_VALUE = "Value";
    private const string CONST_CHANGEDBY = "ChangedBy";
    private const string CONST_DATECHANGED = "DateChanged";

    public string Name { get; set; }
    public string Value { get; set; }
    public string ChangedBy { get; set; }
    public long DateChanged { get; set; }

    internal void CreateAuditData(XmlReader reader, string fieldName)
    {
      Name = fieldName;

      // An element with no attributes leaves the reader on the element, so HasAttributes is false
      // and nothing is set; unknown attribute names are skipped.
      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_VALUE:
              Value = reader.Value;
              break;
            case CONST_DATECHANGED:
              // An empty attribute gives 0, and a missing one leaves the default 0, so both read
              // as the epoch.
              DateChanged = Helpers.UnixTimestampUTC(reader.Value);
              break;
            case CONST_CHANGEDBY:
              ChangedBy = reader.Value;
              break;
          }
        }
      } while (reader.MoveToNextAttribute());
    }

    internal void WriteToJson(JsonWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteStartObject();
      writer.WriteNameValue(CONST_NAME, Name);
      writer.WriteNameValue(CONST_VALUE, Value);
      writer.WriteNameValue(CONST_CHANGEDBY, ChangedBy);
      // The date is written as a number of seconds, through WriteName and WriteValue rather than
      // as a string pair.
      writer.WriteName(CONST_DATECHANGED);
      writer.WriteValue(DateChanged);
      writer.WriteEndObject();
    }
  }
}
