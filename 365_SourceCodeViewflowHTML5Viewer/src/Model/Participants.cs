/*
 * Parses an XML string into a list of Participant objects and serialises the list as a JSON object
 * with a single Participants array. CreateParticipants reads the whole document and appends one
 * entry for each Participant start element at any depth. ToJson runs WriteToJson into a
 * StringBuilder and returns the text. A second call to CreateParticipants adds to the list already
 * held.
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
  public class Participants
  {
    private const string CONST_PARTICIPANT = "Participant";
    private const string CONST_PARTICIPANT_ARRAY = "Participants";

    /// <summary>
    /// Private, so the list is filled only through CreateParticipants and read only by the JSON
    /// methods.
    /// </summary>
    private List<Participant> ActParticipants { get; set; }

    public Participants()
    {
      ActParticipants = new List<Participant>();
    }

    public void CreateParticipants(string participantsXml)
    {
      // Null or empty input throws before any reader is opened, so the list is left unchanged.
      if (string.IsNullOrEmpty(participantsXml))
      {
        throw new ArgumentOutOfRangeException("writer");
      }

      using (StringReader reader = new StringReader(participantsXml))
      {
        using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
        {
          // After CreateParticipant the reader rests on one of that element's attributes; the next
          // Read continues into the element's content, so nested Participant elements are still
          // found.
          while (xmlReader.Read())
          {
            if (xmlReader.IsStartElement())
            {
              switch (xmlReader.Name)
              {
                case CONST_PARTICIPANT:
                  Participant participant = new Participant();
                  participant.CreateParticipant(xmlReader);
                  ActParticipants.Add(participant);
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
      writer.WriteName(CONST_PARTICIPANT_ARRAY);
      writer.WriteStartArray();

      foreach (var participant in ActParticipants)
      {
        participant.WriteToJson(writer);
      }
      writer.WriteEndArray();
      writer.WriteEndObject();
    }

    /// <summary>
    /// Method to convert Participant list to Json
    /// </summary>
    public string ToJson()
    {
      StringBuilder sb = new StringBuilder();

      // With an empty list the result is an object holding an empty Participants array.
      using (JsonWriter writer = new JsonWriter(sb, null))
      {
        WriteToJson(writer);
      }

      return sb.ToString();
    }
  }
}
