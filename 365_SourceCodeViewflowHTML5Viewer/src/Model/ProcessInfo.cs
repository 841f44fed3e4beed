/*
 * Holds one process entry: two integer IDs and four text values taken from the attributes of a
 * ProcessInfo element. ProcessDetails creates one instance per element and later has it write
 * itself as a JSON object. All four text keys are written as strings even when unset, and FullName
 * is HTML-encoded on the way out.
 */
using System;
using System.Web;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class ProcessInfo
  {
    private const string CONST_ID = "ID";
    private const string CONST_EVENTINSTID = "EventInstID";
    private const string CONST_VIEWTYPE = "ViewType";
    private const string CONST_NAME = "Name";
    private const string CONST_FULLNAME = "FullName";
    private const string CONST_FOLIO = "Folio";

    public int ID { get; set; }

    public int EventInstID { get; set; }

    public string ViewType { get; set; }

    public string Name { get; set; }

    public string FullName { get; set; }

    public string Folio { get; set; }

    internal void CreateProcessInfo(XmlReader reader)
    {
      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_ID:
              // Convert.ToInt32 throws FormatException on non-numeric text and OverflowException
              // beyond the Int32 range; a missing attribute leaves 0.
              ID = Convert.ToInt32(reader.Value);
              break;
            case CONST_EVENTINSTID:
              EventInstID = Convert.ToInt32(reader.Value);
              break;
            case CONST_VIEWTYPE:
              ViewType = reader.Value;
              break;
            case CONST_NAME:
              Name = reader.Value;
              break;
            case CONST_FULLNAME:
              FullName = reader.Value;
              break;
            case CONST_FOLIO:
              Folio = reader.Value;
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

      // The IDs are written as numbers and show as 0 when the attribute was absent.
      writer.WriteNameValue(CONST_ID, ID);
      writer.WriteNameValue(CONST_EVENTINSTID, EventInstID);
      // A null and an empty value are both written as an empty string, so the JSON never carries
      // null for these keys.
      writer.WriteNameValue(CONST_VIEWTYPE, !string.IsNullOrEmpty(this.ViewType) ? ViewType : string.Empty);
      writer.WriteNameValue(CONST_NAME, !string.IsNullOrEmpty(this.Name) ? Name : string.Empty);
      // Only FullName is HTML-encoded, so "a<b" is written as "a&lt;b". Because this goes through
      // HttpContext.Current, it needs an active ASP.NET request whenever FullName is non-empty.
      writer.WriteNameValue(CONST_FULLNAME, !string.IsNullOrEmpty(this.FullName) ? HttpContext.Current.Server.HtmlEncode(FullName) : string.Empty);
      writer.WriteNameValue(CONST_FOLIO, !string.IsNullOrEmpty(this.Folio) ? Folio : string.Empty);

      writer.WriteEndObject();
    }
  }
}
