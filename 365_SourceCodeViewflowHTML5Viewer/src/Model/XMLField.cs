/*
 * Reads one XmlField element into a Name, a Value and a list of AuditValue entries, and writes
 * them as a JSON object with a nested AuditValues array. Its shape matches DataField's.
 * ProcessInstanceData creates one instance per XmlField element, and the reader it passes in is
 * advanced through this element's subtree.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class XmlField
  {
    private const string CONST_NAME = "Name";
    private const string CONST_VALUE = "Value";
    private const string CONST_AUDITVALUE_ARRAY = "AuditValues";

    public string Name { get; set; }
    public string Value { get; set; }
    public List<AuditValue> AuditValues { get; set; }

    public XmlField()
    {
      AuditValues = new List<AuditValue>();
    }

    internal void CreateXmlField(XmlReader reader)
    {
      // Must be taken before the attribute loop moves the reader onto attributes, so the audit
      // pass can start again from the element itself.
      XmlReader rootReader = reader.ReadSubtree();

      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_NAME:
              // Set first, because every audit entry built below copies this name.
              Name = reader.Value;
              break;
            case CONST_VALUE:
              Value = reader.Value;
              break;
          }
        }
      } while (reader.MoveToNextAttribute());

      //go back to top of subtree
      rootReader.ReadToDescendant(CONST_AUDITVALUE_ARRAY);

      // Only start elements named Value after the AuditValues element become audit entries, and
      // nested ones at any depth are included.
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

    internal void WriteJson(JsonWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      writer.WriteStartObject();
      writer.WriteNameValue(CONST_NAME, Name);
      writer.WriteNameValue(CONST_VALUE, Value);

      writer.WriteName(CONST_AUDITVALUE_ARRAY);
      // An empty AuditValues list still produces an empty array, so consumers can rely on the key.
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
