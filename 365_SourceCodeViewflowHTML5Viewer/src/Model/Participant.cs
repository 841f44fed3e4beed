/*
 * Holds one participant's user, action, status and start and finish times. These are read from the
 * attributes of an XML element and written as a JSON object. Participants builds one instance per
 * Participant element, calls CreateParticipant on it, and later calls WriteToJson.
 */
using System;
using System.Xml;
using SourceCode.Json;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
  public class Participant
  {
    private const string CONST_USER = "User";
    private const string CONST_STARTDATE = "StartDate";
    private const string CONST_FINISHDATE = "FinishDate";
    private const string CONST_ACTION = "Action";
    private const string CONST_STATUS = "Status";

    public string User { get; set; }
    public long StartDate { get; set; }
    public long FinishDate { get; set; }
    public string Status { get; set; }
    public string Action { get; set; }

    internal void CreateParticipant(XmlReader reader)
    {
      // If the element has no attributes, the reader stays on the element, HasAttributes is false,
      // and the single pass sets nothing.
      reader.MoveToFirstAttribute();
      do
      {
        if (reader.HasAttributes)
        {
          switch (reader.Name)
          {
            case CONST_ACTION:
              Action = reader.Value;
              break;
            case CONST_STATUS:
              Status = reader.Value;
              break;
            case CONST_USER:
              User = reader.Value;
              break;
            case CONST_STARTDATE:
              // Both dates are parsed with the invariant culture and stored as Unix seconds; empty
              // text gives 0, and text Convert.ToDateTime cannot parse throws FormatException.
              StartDate = Helpers.UnixTimestampUTC(reader.Value);
              break;
            case CONST_FINISHDATE:
              FinishDate = Helpers.UnixTimestampUTC(reader.Value);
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
      writer.WriteNameValue(CONST_USER, User);
      // The JSON key order is User, StartDate, FinishDate, Status, Action, with the two dates as
      // numbers rather than strings.
      writer.WriteName(CONST_STARTDATE);
      writer.WriteValue(StartDate);
      writer.WriteName(CONST_FINISHDATE);
      writer.WriteValue(FinishDate);
      writer.WriteNameValue(CONST_STATUS, Status);
      writer.WriteNameValue(CONST_ACTION, Action);
      writer.WriteEndObject();
    }
  }
}
