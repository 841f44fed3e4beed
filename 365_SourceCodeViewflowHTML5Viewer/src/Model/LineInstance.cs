/*
 * Holds one traversal record of a line and converts it from XML attributes to a JSON object,
 * through a web-view pair and a process-view pair of methods. A Create method is called with the
 * reader on an element and copies recognised attributes into the properties. The matching Write
 * method then emits one object, which Line places into its LineInst array. The two pairs differ
 * only in that CreateWebViewLineInstance does not read LineName, so web-view JSON carries an empty
 * LineName unless it was set elsewhere.
 */
#region Using directives

using System;
using System.Xml;
using SourceCode.Json;
using System.Web;

#endregion

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    public class LineInstance
    {
        #region Private Members

        /// <summary>
        /// The XML attribute names and the JSON keys are the same text, so each name is declared
        /// once and used for both.
        /// </summary>
        private const string CONST_LINEID = "LineID";
        private const string CONST_STARTACTINSTID = "StartActInstID";
        private const string CONST_FINISHACTINSTID = "FinishActInstID";
        private const string CONST_RESULT = "Result";
        private const string CONST_LINEINSTID = "LineInstID";
        private const string CONST_LINENAME = "LineName";

        #endregion

        #region Public Properties

        public int LineID { get; set; }
        public int StartActInstID { get; set; }
        public int FinishActInstID { get; set; }
        public string Result { get; set; }
        public int LineInstID { get; set; }
        public string LineName { get; set; }

        #endregion
       
        #region Public Methods
        /// <summary>
        /// using as current view
        /// </summary>
        /// <param name="reader"></param>
        internal void CreateWebViewLineInstance(XmlReader reader)
        {
            // Loops over every attribute of the current element. Unrecognised names are ignored,
            // and absent ones leave their property at 0 or null. Numeric attributes go through
            // Convert.ToInt32, which throws FormatException on non-numeric text.
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_LINEID:
                            LineID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_STARTACTINSTID:
                            StartActInstID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_FINISHACTINSTID:
                            FinishActInstID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_RESULT:
                            Result = reader.Value;
                            break;
                        case CONST_LINEINSTID:
                            LineInstID = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());

        }

        /// <summary>
        /// Writes the properties as one flat object. A null Result becomes an empty string, but an
        /// empty Result is kept. LineName is HTML-encoded through HttpContext.Current only when it
        /// is non-empty, so an empty name never touches the request context.
        /// </summary>
        internal void WriteWebViewToJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            writer.WriteNameValue(CONST_LINEID, LineID);
            writer.WriteNameValue(CONST_STARTACTINSTID, StartActInstID);
            writer.WriteNameValue(CONST_FINISHACTINSTID, FinishActInstID);
            writer.WriteNameValue(CONST_RESULT, (Result != null) ? Result : string.Empty);
            writer.WriteNameValue(CONST_LINEINSTID, LineInstID);
            writer.WriteNameValue(CONST_LINENAME, (!string.IsNullOrEmpty(LineName)) ? HttpContext.Current.Server.HtmlEncode(LineName) : string.Empty);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Same attribute walk as CreateWebViewLineInstance, with LineName also read. LineName is
        /// kept as read and is encoded only when written.
        /// </summary>
        internal void CreateProcessViewLineInstance(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_LINEID:
                            LineID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_STARTACTINSTID:
                            StartActInstID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_FINISHACTINSTID:
                            FinishActInstID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_RESULT:
                            Result = reader.Value;
                            break;
                        case CONST_LINEINSTID:
                            LineInstID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_LINENAME:
                            LineName = reader.Value;
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Produces the same keys and encoding as WriteWebViewToJson, so instance objects look
        /// alike in both views.
        /// </summary>
        internal void WriteProcessViewToJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            writer.WriteNameValue(CONST_LINEID, LineID);
            writer.WriteNameValue(CONST_STARTACTINSTID, StartActInstID);
            writer.WriteNameValue(CONST_FINISHACTINSTID, FinishActInstID);
            writer.WriteNameValue(CONST_RESULT, (Result != null) ? Result : string.Empty);
            writer.WriteNameValue(CONST_LINEINSTID, LineInstID);
            writer.WriteNameValue(CONST_LINENAME, (!string.IsNullOrEmpty(LineName)) ? HttpContext.Current.Server.HtmlEncode(LineName) : string.Empty);
            writer.WriteEndObject();
        }
        #endregion
    }

}
