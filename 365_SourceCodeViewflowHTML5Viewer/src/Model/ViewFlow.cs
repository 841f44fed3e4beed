/*
 * Turns XML strings into a JSON string for one of two view types, a process view or a web view. A
 * ViewFlow owns one ViewProcess, made in the constructor, and every parse and write step works on
 * that same instance. CreateViewProcess is the entry point. It parses the XML into the
 * ViewProcess, then serializes the ViewProcess to JSON wrapped in an array. The web view first
 * reads the instance XML. It then reads the layout XML twice, once for activities and once for
 * lines. The process view reads only the layout XML.
 */
using SourceCode.Forms.Utilities;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using SourceCode.Json;
using System.Xml;
using System.Xml.Xsl;

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    public class ViewFlow
    {
        #region Constants

        private const string CONST_VIEWTYPE_PROCESS = "PROCESSVIEW";
        private const string CONST_VIEWTYPE_WEB = "WEBVIEW";

        private const string CONST_VIEWPROCESS = "ViewProcess";

        #endregion
        #region Fields

        private ViewProcess _viewProcess;

        #endregion
        #region Constructors

        public ViewFlow()
        {
            _viewProcess = new ViewProcess();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an empty string for a null or empty view type and for any type other than the
        /// two constants; the caller cannot tell these cases apart from empty output.
        /// </summary>
        public string CreateViewProcess(string viewType, string instanceXml,string layoutXml)
        {
            try
            {
                if (String.IsNullOrEmpty(viewType))
                    return string.Empty;

                // Upper-casing makes the match case-insensitive, so "processView" selects the
                // process view path.
                switch (viewType.ToUpper())
                {
                    case CONST_VIEWTYPE_PROCESS:
                        CreateProcessView(layoutXml);
                        return ToProcessViewJson();
                    case CONST_VIEWTYPE_WEB:
                        CreateWebView(instanceXml, layoutXml);
                        return ToWebViewJson();
                    default:
                        return string.Empty;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Instance XML is parsed before the layout XML is checked, so a missing layout throws
        /// after the ViewProcess already holds the instance data.
        /// </summary>
        private void CreateWebView(string instanceXml,string layoutXml)
        {
            // Web View
            if (String.IsNullOrEmpty(instanceXml))
                throw new ArgumentOutOfRangeException("Instance XML is not available.");
            using (StringReader stringReader = new StringReader(instanceXml))
            {
                using (System.Xml.XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
                {
                    CreateWebViewProcess(reader);
                }
            }
            // Update activity and lines from the Layout XML
            if (String.IsNullOrEmpty(layoutXml))
                throw new ArgumentOutOfRangeException("Layout XML is not available.");

            // XmlReader is forward-only, so the layout string gets a fresh reader for the activity
            // pass and another for the line pass. Activities are updated before lines.
            using (StringReader stringReader = new StringReader(layoutXml))
            {
                using (System.Xml.XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
                {
                    UpdateWebViewActivity(reader);
                }
            }
            using (StringReader stringReader = new StringReader(layoutXml))
            {
                using (System.Xml.XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
                {
                    UpdateWebViewLines(reader);
                }
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Scans every element in the document. Each element named exactly "ViewProcess"
        /// (case-sensitive) is handed, with the reader at its position, to the owned ViewProcess.
        /// All other elements are skipped, so XML without that element leaves the ViewProcess
        /// untouched.
        /// </summary>
        internal void CreateWebViewProcess(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    var r = reader.Name;
                    switch (r)
                    {
                        case CONST_VIEWPROCESS:
                            _viewProcess.CreateWebViewProcess(reader, _viewProcess);
                            break;
                    }
                }
            }
        }

        internal void UpdateWebViewActivity(System.Xml.XmlReader reader)
        {
            _viewProcess.UpdateWebViewActivity(reader, _viewProcess);
        }

        internal void UpdateWebViewLines(System.Xml.XmlReader reader)
        {
            _viewProcess.UpdateWebViewLine(reader, _viewProcess);
        }

        /// <summary>
        /// Throws on a null writer. Otherwise it brackets the ViewProcess output in a JSON array
        /// start and end.
        /// </summary>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartArray();
            _viewProcess.WriteWebViewJson(writer);
            writer.WriteEndArray();
        }

        internal String ToWebViewJson()
        {
            string strRetVal = string.Empty;
            
            StringBuilder sb = new StringBuilder();
            // The writer is disposed at the end of the using block, before the builder is read.
            using (JsonWriter writer = new JsonWriter(sb, null))
            {
                WriteWebViewJson(writer);
            }
            return sb.ToString();
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Throws when layout XML is null or empty; instance XML plays no part in the process view.
        /// </summary>
        private void CreateProcessView(string layoutXml)
        {
            if (String.IsNullOrEmpty(layoutXml))
                throw new ArgumentOutOfRangeException("Layout XML is not available.");

            using (StringReader stringReader = new StringReader(layoutXml))
            {
                using (System.Xml.XmlReader reader = XmlHelper.CreateXmlReader(stringReader))
                {
                    CreateProcessView(reader);
                }
            }

        }

        #endregion
        #region Internal Methods
        /// <summary>
        /// Same scan as the web view parse, but it calls the process-view parse on ViewProcess,
        /// which receives only the reader.
        /// </summary>
        internal void CreateProcessView(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    var r = reader.Name;
                    switch (r)
                    {
                        case CONST_VIEWPROCESS:
                            _viewProcess.CreateProcessViewProcess(reader);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Like the web view writer, it throws on null and wraps the ViewProcess output in a JSON
        /// array.
        /// </summary>
        internal void WriteProcessViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartArray();
            _viewProcess.WriteProcessViewJson(writer);
            writer.WriteEndArray();
        }
        internal String ToProcessViewJson()
        {
            string strRetVal = string.Empty;
            StringBuilder sb = new StringBuilder();
            // The builder's text is returned only after the writer has been disposed.
            using (JsonWriter writer = new JsonWriter(sb, null))
            {
                WriteProcessViewJson(writer);
            }
            return sb.ToString();
        }
        #endregion
    }
}
