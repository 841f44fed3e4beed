/*
 * Represents one execution of an event, read from the attributes of an XML element and written
 * back as a JSON object. Both parsers walk every attribute of the element under the reader. IDs go
 * through Convert.ToInt32, Status is checked against EventStatus, and the dates become Unix
 * timestamps through Helpers.UnixTimestampUTC. Only the process-view parser keeps EventName and
 * ActName. The two writers emit the same fields in the same order and HTML-encode the names
 * through HttpContext.Current.
 */
namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    using System;
    using System.Web;
    using System.Xml;
    using SourceCode.Json;

    public class EventInstance
    {
        #region Constants

        private const string CONST_EVENTID = "EventID";
        private const string CONST_STATUS = "Status";
        private const string CONST_EVENTINSTID = "EventInstID";
        private const string CONST_EVENTNAME = "EventName";
        private const string CONST_ACTNAME = "ActName";
        private const string CONST_STARTDATE = "StartDate";
        private const string CONST_FINISHDATE = "FinishDate";

        #endregion

        #region Public Properties

        public int EventID { get; set; }

        /// <summary>
        /// Holds an EventStatus member name as text.
        /// </summary>
        public string Status { get; set; }

        public int EventInstID { get; set; }

        public string EventName { get; set; }

        public string ActName { get; set; }

        /// <summary>
        /// Unix timestamps; 0 when the matching attribute is absent.
        /// </summary>
        public long StartDate { get; set; }

        public long FinishDate { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads EventID, EventInstID, Status and both dates; EventName and ActName are not read
        /// here, so the web JSON writes them as empty strings.
        /// </summary>
        internal void CreateWebViewEventInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_EVENTID:
                            {
                                this.EventID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_EVENTINSTID:
                            {
                                this.EventInstID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_STATUS:
                            {
                                // Case-sensitive: a name not defined in EventStatus throws, while
                                // a numeric string becomes the matching member name, or stays a
                                // number if no member matches.
                                this.Status = Enum.Parse(typeof(EventStatus), reader.Value).ToString();
                                break;
                            }

                        case CONST_STARTDATE:
                            {
                                // DateTime.Parse follows the current culture, and a value it
                                // cannot read throws FormatException.
                                this.StartDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }

                        case CONST_FINISHDATE:
                            {
                                this.FinishDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }
                    }
                }
            }
            while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Writes the web-view JSON object; the dates go out as raw numbers through WriteName and
        /// WriteValue.
        /// </summary>
        internal void WriteWebViewToJaso(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_EVENTID, this.EventID);

            writer.WriteNameValue(CONST_STATUS, this.Status != null ? this.Status : string.Empty);

            writer.WriteNameValue(CONST_EVENTINSTID, this.EventInstID);

            // IsNullOrEmpty skips the encoder for null and empty names, writing an empty string in
            // both cases.
            writer.WriteNameValue(CONST_EVENTNAME, !string.IsNullOrEmpty(EventName) ? System.Web.HttpContext.Current.Server.HtmlEncode(EventName) : string.Empty);

            writer.WriteNameValue(CONST_ACTNAME, !string.IsNullOrEmpty(ActName) ? System.Web.HttpContext.Current.Server.HtmlEncode(ActName) : string.Empty);

            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(this.StartDate);

            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(this.FinishDate);

            writer.WriteEndObject();
        }

        /// <summary>
        /// The same attribute walk as CreateWebViewEventInstance, except that EventName and ActName
        /// are also kept.
        /// </summary>
        internal void CreateProcessViewEventInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_EVENTID:
                            {
                                this.EventID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_EVENTINSTID:
                            {
                                this.EventInstID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_STATUS:
                            {
                                this.Status = Enum.Parse(typeof(EventStatus), reader.Value).ToString();
                                break;
                            }

                        case CONST_STARTDATE:
                            {
                                this.StartDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }

                        case CONST_FINISHDATE:
                            {
                                this.FinishDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }

                        case CONST_EVENTNAME:
                            {
                                this.EventName = reader.Value;
                                break;
                            }

                        case CONST_ACTNAME:
                            {
                                this.ActName = reader.Value;
                                break;
                            }
                    }
                }
            }
            while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Writes the process-view JSON object; Event and ActivityInstance both call it for their
        /// nested instances, and its output matches WriteWebViewToJaso field for field.
        /// </summary>
        internal void WriteProcessViewToJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_EVENTID, this.EventID);

            writer.WriteNameValue(CONST_STATUS, this.Status != null ? this.Status : string.Empty);

            writer.WriteNameValue(CONST_EVENTINSTID, this.EventInstID);

            writer.WriteNameValue(CONST_EVENTNAME, !string.IsNullOrEmpty(EventName) ? System.Web.HttpContext.Current.Server.HtmlEncode(EventName) : string.Empty);

            writer.WriteNameValue(CONST_ACTNAME, !string.IsNullOrEmpty(ActName) ? System.Web.HttpContext.Current.Server.HtmlEncode(ActName) : string.Empty);

            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(this.StartDate);

            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(this.FinishDate);

            writer.WriteEndObject();
        }

        #endregion
    }
}
