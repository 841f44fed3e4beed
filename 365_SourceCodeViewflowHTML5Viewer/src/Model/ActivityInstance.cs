/*
 * Represents one run of an activity, built from the attributes of an XML element and written out
 * as a JSON object for the viewer. Each parser walks every attribute of the element the reader is
 * on. IDs go through Convert.ToInt32, Status is checked against ActivityStatus, and StartDate and
 * FinishDate become Unix timestamps through Helpers.UnixTimestampUTC. Only the process-view parser
 * keeps ActName. Neither parser fills Outcome or LinkEventInstances, yet the writers still emit
 * them, encoding text through HttpContext.Current.
 */
namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Xml;
    using SourceCode.Json;

    public class ActivityInstance
    {
        #region Constants

        private const string CONST_ACTID = "ActID";
        private const string CONST_STATUS = "Status";
        private const string CONST_STARTDATE = "StartDate";
        private const string CONST_FINISHDATE = "FinishDate";
        private const string CONST_ACTINSTID = "ActInstID";
        private const string CONST_ACTNAME = "ActName";
        private const string CONST_OUTCOME = "Outcome";
        private const string CONST_LINKEDEVENTINST = "LinkedEventInstances";

        #endregion

        #region Public Properties

        public int ActID { get; set; }

        /// <summary>
        /// Holds an ActivityStatus member name as text, not the enum value itself.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Unix timestamp produced by Helpers.UnixTimestampUTC; stays 0 if the attribute is
        /// missing.
        /// </summary>
        public long StartDate { get; set; }

        public long FinishDate { get; set; }

        public int ActInstID { get; set; }

        public string ActName { get; set; }

        public string Outcome { get; set; }

        /// <summary>
        /// Created empty so the writers always produce a LinkedEventInstances array, even when
        /// nothing has been added.
        /// </summary>
        public List<EventInstance> LinkEventInstances { get; set; }

        #endregion

        #region Collaborations

        public ActivityInstance()
        {
            this.LinkEventInstances = new List<EventInstance>();
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads ActID, Status, StartDate, FinishDate and ActInstID from the current element's
        /// attributes and ignores any other attribute, ActName included. A conversion failure
        /// propagates and leaves set the fields read before it.
        /// </summary>
        internal void CreateWebViewActivityInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_ACTID:
                            {
                                this.ActID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_STATUS:
                            {
                                // Enum.Parse is case-sensitive here and throws for an unknown
                                // name; a numeric string is accepted, and ToString then yields the
                                // member name for that value if one exists, otherwise the number
                                // itself.
                                this.Status = Enum.Parse(typeof(ActivityStatus), reader.Value).ToString();
                                break;
                            }

                        case CONST_STARTDATE:
                            {
                                // DateTime.Parse uses the current culture, so which date formats
                                // are accepted depends on the server's settings; an unreadable
                                // value throws FormatException.
                                this.StartDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }

                        case CONST_FINISHDATE:
                            {
                                this.FinishDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                                break;
                            }

                        case CONST_ACTINSTID:
                            {
                                this.ActInstID = Convert.ToInt32(reader.Value);
                                break;
                            }
                    }
                }
            }
            while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Emits the instance with the dates as raw numbers, ActName and Outcome HTML-encoded or
        /// empty, then the linked event instances; the fields and their order match
        /// WriteProcessViewJson.
        /// </summary>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_ACTID, this.ActID);

            writer.WriteNameValue(CONST_STATUS, this.Status != null ? this.Status : string.Empty);

            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(this.StartDate);

            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(this.FinishDate);

            writer.WriteNameValue(CONST_ACTINSTID, this.ActInstID);

            writer.WriteNameValue(CONST_ACTNAME, this.ActName != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.ActName) : string.Empty);

            writer.WriteNameValue(CONST_OUTCOME, this.Outcome != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Outcome) : string.Empty);

            //Write EventInst
            writer.WriteName(CONST_LINKEDEVENTINST);
            writer.WriteStartArray();
            foreach (EventInstance eventInstance in this.LinkEventInstances)
            {
                eventInstance.WriteProcessViewToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// The same attribute walk as CreateWebViewActivityInstance, except that ActName is also
        /// kept, so ActName is filled only on this path.
        /// </summary>
        internal void CreateProcessViewActivityInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_ACTID:
                            {
                                this.ActID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_STATUS:
                            {
                                this.Status = Enum.Parse(typeof(ActivityStatus), reader.Value).ToString();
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

                        case CONST_ACTINSTID:
                            {
                                this.ActInstID = Convert.ToInt32(reader.Value);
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
        /// Writes the process-view JSON; linked event instances are written by
        /// EventInstance.WriteProcessViewToJson, which includes EventName and ActName.
        /// </summary>
        internal void WriteProcessViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_ACTID, this.ActID);

            writer.WriteNameValue(CONST_STATUS, this.Status != null ? this.Status : string.Empty);

            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(this.StartDate);

            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(this.FinishDate);

            writer.WriteNameValue(CONST_ACTINSTID, this.ActInstID);

            writer.WriteNameValue(CONST_ACTNAME, this.ActName != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.ActName) : string.Empty);

            // Outcome is never set by the parsers here, so it is written as an empty string unless
            // assigned through the property.
            writer.WriteNameValue(CONST_OUTCOME, this.Outcome != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Outcome) : string.Empty);

            //Write LinkedEventInstances
            writer.WriteName(CONST_LINKEDEVENTINST);
            writer.WriteStartArray();
            foreach (EventInstance eventInstance in this.LinkEventInstances)
            {
                eventInstance.WriteProcessViewToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
        #endregion
    }
}
