/*
 * Reads one DataField element into a Name, a Value and a list of AuditValue entries, then writes
 * them as one JSON object with a nested AuditValues array. Attributes are read first from the main
 * reader. A subtree reader taken beforehand is then used to find the AuditValues child and each
 * Value element below it. Name must be set before the audit entries are built, because each entry
 * copies it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class DataField
  {
    private const string CONST_NAME = "Name";
    private const string CONST_VALUE = "Value";
    private const string CONST_AUDIT_VALUE_ARRAY = "AuditValues";

    public string Name { get; set; }
    public string Value { get; set; }
    public List<AuditValue> AuditValues { get; set; }

    public DataField()
    {
      AuditValues = new List<AuditValue>();
    }

    internal void CreateDataFields(XmlReader reader)
    {
      // Taken while the reader is still on the DataField element, so the second pass is bounded to
      // this element and its descendants; reading it also advances the main reader.
      XmlReader rootReader = reader.ReadSubtree();

      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_NAME:
              Name = reader.Value;
              break;
            case CONST_VALUE:
              Value = reader.Value;
              break;
          }
        }
      } while (reader.MoveToNextAttribute());

      //go back to top of subtree
      rootReader.ReadToDescendant(CONST_AUDIT_VALUE_ARRAY);

      // Every start element named Value after AuditValues becomes an audit entry, at any depth
      // within this field.
      while (rootReader.Read())
      {
        if (rootReader.IsStartElement())
        {
          switch (rootReader.Name)
          {
            case CONST_VALUE:
              AuditValue auditValue = new AuditValue();
              auditValue.CreateAuditData(rootReader, Name);

              AuditValues.Add(auditValue);
              break;
          }
        }
      }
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

      writer.WriteName(CONST_AUDIT_VALUE_ARRAY);
      // An empty AuditValues list still writes an empty array, so the key is always present.
      writer.WriteStartArray();

      foreach (var auditValue in AuditValues)
      {
        auditValue.WriteToJson(writer);
      }

      writer.WriteEndArray();
      writer.WriteEndObject();
    }
  }
}
