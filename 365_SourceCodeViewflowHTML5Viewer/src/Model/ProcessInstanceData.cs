/*
 * Parses process instance data XML into lists of DataField and XmlField objects and writes both as
 * one JSON object with DataFields and XmlFields arrays. CreateProcessInstanceData scans the
 * document once and passes the reader to a new field object at each matching start element. That
 * object reads its attributes and audit entries through a subtree of the same reader, so the scan
 * resumes after them. ToJson runs WriteToJson into a StringBuilder and returns the text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class ProcessInstanceData
  {
    private const string CONST_DATAFIELD = "DataField";
    private const string CONST_XMLFIELD = "XmlField";
    private const string CONST_AUDITVALUES = "AuditValues";
    private const string CONST_DATAFIELD_ARRAY = "DataFields";
    private const string CONST_XMLFIELD_ARRAY = "XmlFields";

    /// <summary>
    /// Both lists are created empty in the constructor, so JSON output before parsing gives two
    /// empty arrays; parsing more XML appends to them.
    /// </summary>
    public List<DataField> DataFields { get; set; }
    public List<XmlField> XmlFields { get; set; }

    public ProcessInstanceData()
    {
      DataFields = new List<DataField>();
      XmlFields = new List<XmlField>();
    }

    public void CreateProcessInstanceData(string instanceDataXml)
    {
      // Null or empty input throws before any reader is created, leaving both lists as they were.
      if (string.IsNullOrEmpty(instanceDataXml))
      {
        throw new ArgumentOutOfRangeException("xml");
      }

      using (StringReader reader = new StringReader(instanceDataXml))
      {
        using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
        {
          while (xmlReader.Read())
          {
            if (xmlReader.IsStartElement())
            {
              switch (xmlReader.Name)
              {
                case CONST_DATAFIELD:
                  DataField field = new DataField();
                  // The DataField consumes its own audit children through a subtree of this
                  // reader, so their Value elements are not revisited by this loop.
                  field.CreateDataFields(xmlReader);
                  DataFields.Add(field);
                  break;

                case CONST_XMLFIELD:
                  XmlField xmlField = new XmlField();
                  // An XmlField is read the same way as a DataField, from its Name and Value
                  // attributes and its AuditValues children.
                  xmlField.CreateXmlField(xmlReader);
                  XmlFields.Add(xmlField);
                  break;
              }
            }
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

      // DataFields is always written before XmlFields, and each array keeps document order.
      writer.WriteName(CONST_DATAFIELD_ARRAY);
      writer.WriteStartArray();
      foreach (var df in DataFields)
      {
        df.WriteToJson(writer);
      }
      writer.WriteEndArray();

      writer.WriteName(CONST_XMLFIELD_ARRAY);
      writer.WriteStartArray();
      foreach (var xmldf in XmlFields)
      {
        // Each XML field writes the same Name, Value and AuditValues shape as a data field.
        xmldf.WriteJson(writer);
      }
      writer.WriteEndArray();

      writer.WriteEndObject();
    }

    /// <summary>
    /// Method to convert process instance Data to JSON
    /// </summary>
    public string ToJson()
    {
      StringBuilder sb = new StringBuilder();

      using (JsonWriter writer = new JsonWriter(sb, null))
      {
        WriteToJson(writer);
      }
      return sb.ToString();
    }
  }
}
