/*
 * Parses process detail XML into a list of ProcessInfo objects and writes the list as a JSON
 * object with one ProcessDetail array. CreateProcessDetail walks every node of the document and
 * hands the reader to a new ProcessInfo at each ProcessInfo start element. Each ProcessInfo then
 * reads its own attributes and is appended in document order. ToJson wraps WriteJson in a writer
 * over a StringBuilder.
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
  public class ProcessDetails
  {
    private const string CONST_PROCESSINFO = "ProcessInfo";
    private const string CONST_PROCESSDETAIL_ARRAY = "ProcessDetail";

    public List<ProcessInfo> ProcessInfo { get; set; }

    public ProcessDetails()
    {
      // Created empty, so ToJson before any parsing yields an object with an empty ProcessDetail
      // array.
      this.ProcessInfo = new List<ProcessInfo>();
    }

    public void CreateProcessDetail(string procDetailXml)
    {
      // Null or empty XML throws before the list is touched; repeated calls append to the existing
      // entries.
      if (string.IsNullOrEmpty(procDetailXml))
      {
        throw new ArgumentOutOfRangeException("xml");
      }

      using (StringReader reader = new StringReader(procDetailXml))
      {
        using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
        {
          while (xmlReader.Read())
          {
            if (xmlReader.IsStartElement())
            {
              switch (xmlReader.Name)
              {
                case CONST_PROCESSINFO:
                  // The type is written as Model.ProcessInfo because the property ProcessInfo has
                  // the same name inside this class.
                  Model.ProcessInfo procInfo = new Model.ProcessInfo();
                  procInfo.CreateProcessInfo(xmlReader);
                  this.ProcessInfo.Add(procInfo);
                  break;
              }
            }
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
      writer.WriteName(CONST_PROCESSDETAIL_ARRAY);
      writer.WriteStartArray();

      // Entries are written in the order they were parsed.
      foreach (var procInfo in this.ProcessInfo)
      {
        procInfo.WriteToJson(writer);
      }
      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    /// <summary>
    /// Method to convert process detail to Json
    /// </summary>
    public string ToJson()
    {
      StringBuilder sb = new StringBuilder();

      using (JsonWriter writer = new JsonWriter(sb, null))
      {
        WriteJson(writer);
      }
      return sb.ToString();
    }
  }
}
