/*
 * Holds the header data of a workflow definition: name, description, version, folder, start and
 * expected duration. A Create method copies recognised attributes from the element the reader is
 * on, and the matching Write method emits them as a named Process object. The web-view reader
 * takes only Name, Description and Version. The process-view reader also takes Start, Folder and
 * ExpDur, and reads the description from a Desc attribute.
 */
#region Using directives

using System;
using System.Xml;
using SourceCode.Json;
using System.Web;

#endregion

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    public class Process
    {
        #region Private Members

        private const string CONST_VERSION = "Version";
        private const string CONST_START = "Start";
        private const string CONST_NAME = "Name";
        private const string CONST_FOLDER = "Folder";
        private const string CONST_DESCRIPTION = "Description";
        private const string CONST_PROCESS = "Process";
        private const string CONST_DESC = "Desc";
        private const string CONST_EXPDUR = "ExpDur";

        #endregion

        #region Public Properties

        public int Version { get; set; }
        public string Start { get; set; }
        public string Name { get; set; }
        public string Folder { get; set; }
        public string Desc { get; set; }
        public int ExpectedDuration { get; set; }

        #endregion

        #region Public Methods
        internal void CreateWebViewProcess(XmlReader reader)
        {
            // Walks each attribute; unknown ones are skipped, and absent ones leave the property
            // null or 0. Version goes through Convert.ToInt32 and throws on non-numeric text.
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_NAME:
                            this.Name = reader.Value;
                            break;

                        case CONST_DESCRIPTION:
                            this.Desc = reader.Value;
                            break;

                        case CONST_VERSION:
                            this.Version = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Writes the key Process followed by an object, so the writer must already be inside an
        /// enclosing object. Name, Folder and Desc are HTML-encoded through HttpContext.Current
        /// when non-null. Start is written as stored, and null strings become empty strings.
        /// </summary>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteName(CONST_PROCESS);
            writer.WriteStartObject();

            writer.WriteNameValue(CONST_VERSION, Version);
            writer.WriteNameValue(CONST_START, (Start != null) ? Start : string.Empty);
            writer.WriteNameValue(CONST_NAME, (Name != null) ? HttpContext.Current.Server.HtmlEncode(Name) : string.Empty);
            writer.WriteNameValue(CONST_FOLDER, (Folder != null) ? HttpContext.Current.Server.HtmlEncode(Folder) : string.Empty);
            // The web view sends the description under Description, while the process view uses
            // Desc.
            writer.WriteNameValue(CONST_DESCRIPTION, (Desc != null) ? HttpContext.Current.Server.HtmlEncode(this.Desc) : string.Empty);

            writer.WriteEndObject();
        }

        internal void CreateProcessViewProcess(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_NAME:
                            Name = reader.Value;
                            break;
                        case CONST_DESC:
                            Desc = reader.Value;
                            break;
                        case CONST_START:
                            Start = reader.Value;
                            break;
                        case CONST_FOLDER:
                            Folder = reader.Value;
                            break;
                        case CONST_VERSION:
                            Version = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_EXPDUR:
                            // An empty ExpDur attribute counts as 0, so ExpDur="" gives 0 and
                            // ExpDur="30" gives 30; any other non-numeric text throws.
                            ExpectedDuration = int.Parse((reader.Value == string.Empty) ? "0" : reader.Value);
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        internal void WriteProcessViewJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteName(CONST_PROCESS);
            writer.WriteStartObject();

            writer.WriteNameValue(CONST_VERSION, Version);
            writer.WriteNameValue(CONST_START, (Start != null) ? Start : string.Empty);
            writer.WriteNameValue(CONST_NAME, (Name != null) ? HttpContext.Current.Server.HtmlEncode(Name) : string.Empty);
            writer.WriteNameValue(CONST_FOLDER, (Folder != null) ? HttpContext.Current.Server.HtmlEncode(Folder) : string.Empty);
            writer.WriteNameValue(CONST_DESC, (Desc != null) ? HttpContext.Current.Server.HtmlEncode(Desc) : string.Empty);
            // Omitted when 0, so a missing or empty ExpDur produces no ExpDur key at all.
            if (ExpectedDuration != 0) { writer.WriteNameValue(CONST_EXPDUR, ExpectedDuration); }

            writer.WriteEndObject();
        }
        #endregion
    }
}
