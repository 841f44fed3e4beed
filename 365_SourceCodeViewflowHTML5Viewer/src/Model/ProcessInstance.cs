/*
 * Holds the run-time state of one workflow instance: status, start and finish times, originator,
 * id and folio. A Create method reads these from the attributes of the element the reader is on
 * and converts the dates to timestamps. The matching Write method emits them as a ProcessInstance
 * object. The web-view and process-view pairs parse and write the same fields; the only difference
 * in output is the ViewType value, WEBVIEW or PROCESSVIEW, which is written last.
 */
#region Using directives

using System;
using System.Xml;
using SourceCode.Json;

#endregion

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    public class ProcessInstance
    {
        #region Private Members

        private const string CONST_STATUS = "Status";
        private const string CONST_STARTDATE = "StartDate";
        private const string CONST_FINISHDATE = "FinishDate";
        private const string CONST_ORIGINATOR = "Originator";
        private const string CONST_PROCINSTID = "ProcInstID";
        private const string CONST_FOLIO = "Folio";
        private const string CONST_PROCESSINSTANCE = "ProcessInstance";
        /// <summary>
        /// ViewType values, one per view, written as the last key of each object.
        /// </summary>
        private const string CONST_VIEWTYPE_PROCESS = "PROCESSVIEW";
        private const string CONST_VIEWTYPE_WEB = "WEBVIEW";
        private const string CONST_VIEWTYPE = "ViewType";

        #endregion

        #region Public Properties

        /// <summary>
        /// Raw integer status as read; it is not mapped to names here.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// StartDate and EndDate hold the values returned by Helpers.UnixTimestampUTC rather than a
        /// DateTime, and stay 0 when their attribute is missing. EndDate is read from the
        /// FinishDate attribute and written under that key.
        /// </summary>
        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public string Originator { get; set; }
        public int ProcInstID { get; set; }
        public string Folio { get; set; }
        #endregion

        #region Public Methods
        internal void CreateWebViewInstance(XmlReader reader)
        {
            // Walks each attribute; unknown ones are ignored. Date text is parsed by
            // DateTime.Parse under the current culture and then converted by
            // Helpers.UnixTimestampUTC. An unparseable date, or a non-numeric id or status, throws
            // and stops the read.
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_PROCINSTID:
                            ProcInstID = int.Parse(reader.Value);
                            break;
                        case CONST_STATUS:
                            Status = int.Parse(reader.Value);
                            break;
                        case CONST_STARTDATE:
                            StartDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                            break;
                        case CONST_FINISHDATE:
                            EndDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                            break;
                        case CONST_ORIGINATOR:
                            Originator = reader.Value;
                            break;
                        case CONST_FOLIO:
                            Folio = reader.Value;
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Writes the key ProcessInstance and then an object, so the writer must already be inside
        /// an enclosing object. The dates are written as numbers through separate name and value
        /// calls. Originator and Folio become empty strings when null and are otherwise written as
        /// stored.
        /// </summary>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteName("ProcessInstance");
            writer.WriteStartObject();
            writer.WriteNameValue(CONST_STATUS, Status);
            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(StartDate);
            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(EndDate);
            writer.WriteNameValue(CONST_ORIGINATOR, (Originator != null) ? Originator : string.Empty);
            writer.WriteNameValue(CONST_PROCINSTID, ProcInstID);
            writer.WriteNameValue(CONST_FOLIO, (Folio != null) ? Folio : string.Empty);
            //Do not remove this as Viewflow expects the webview to have a <ViewType></ViewType> tag, if it is not there --> error.
            writer.WriteNameValue(CONST_VIEWTYPE, CONST_VIEWTYPE_WEB);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Identical to CreateWebViewInstance; the two views differ only in how the object is
        /// written.
        /// </summary>
        internal void CreateProcessViewInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_PROCINSTID:
                            ProcInstID = int.Parse(reader.Value);
                            break;
                        case CONST_STATUS:
                            Status = int.Parse(reader.Value);
                            break;
                        case CONST_STARTDATE:
                            StartDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                            break;
                        case CONST_FINISHDATE:
                            EndDate = Helpers.UnixTimestampUTC(DateTime.Parse(reader.Value));
                            break;
                        case CONST_ORIGINATOR:
                            Originator = reader.Value;
                            break;
                        case CONST_FOLIO:
                            Folio = reader.Value;
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Same fields and enclosing key as WriteWebViewJson; only the ViewType value differs.
        /// </summary>
        internal void WriteProcessViewJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteName(CONST_PROCESSINSTANCE);
            writer.WriteStartObject();
            writer.WriteNameValue(CONST_STATUS, Status);
            writer.WriteName(CONST_STARTDATE);
            writer.WriteValue(StartDate);
            writer.WriteName(CONST_FINISHDATE);
            writer.WriteValue(EndDate);
            writer.WriteNameValue(CONST_ORIGINATOR, (Originator != null) ? Originator : string.Empty);
            writer.WriteNameValue(CONST_PROCINSTID, ProcInstID);
            writer.WriteNameValue(CONST_FOLIO, (Folio != null) ? Folio : string.Empty);
            //Do not remove this as Viewflow expects the view to have a <ViewType></ViewType> tag, if it is not there --> error.
            writer.WriteNameValue(CONST_VIEWTYPE, CONST_VIEWTYPE_PROCESS);
            writer.WriteEndObject();
        }
        #endregion
    }

}
