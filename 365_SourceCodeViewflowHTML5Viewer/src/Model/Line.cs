/*
 * Holds one connecting line of a workflow diagram and moves it between XML and JSON in two shapes,
 * a web view and a process view. For the web view, CreateWebViewLine fills the line's ids, name
 * and coordinates from the attributes of one element. UpdateWebViewLine then scans a layout
 * document and copies positions, labels and display names onto the lines of a ViewProcess whose
 * Name matches, and WriteWebViewToJson emits the result. For the process view,
 * CreateProcessViewLine reads the line element and its Anchor and Label children, and
 * WriteProcessViewToJson emits them. Both writers end each line object with a LineInst array built
 * by the LineInstance objects in LineInstances.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Json;
using System.Web;

#endregion

namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    /// <summary>
    /// Plain data holder whose properties are filled by one of the Create methods and read back by
    /// the matching Write method; values are stored as read, except Start and End, which are
    /// HTML-encoded when read.
    /// </summary>
    public class Line
    {
        #region Private Members

        /// <summary>
        /// XML attribute names and JSON keys; some share the same text (CONST_LABEL and
        /// CONST_LAYOUT_LABEL, CONST_LINE and CONST_LAYOUT_LINE), so either constant matches the
        /// same name.
        /// </summary>
        private const string CONST_LINEINSTANCE = "LineInst";
        private const string CONST_ID = "ID";
        private const string CONST_LINEID = "LineID";
        private const string CONST_NAME = "Name";
        private const string CONST_STARTX = "StartX";
        private const string CONST_STARTY = "StartY";
        private const string CONST_ENDX = "EndX";
        private const string CONST_ENDY = "EndY";
        private const string CONST_DISPLAYNAME = "DisplayName";
        private const string CONST_COORDINATES = "Coordinates";
        private const string CONST_LABELX = "LabelX";
        private const string CONST_LABELY = "LabelY";
        private const string CONST_LABELMOVED = "LabelMoved";
        private const string CONST_STARTID = "StartID";
        private const string CONST_FINISHID = "FinishID";
        private const string CONST_RESULT = "Result";
        /// <summary>
        /// Element and attribute names of the layout document read by UpdateWebViewLine, where
        /// attribute names are lower case unlike the view XML.
        /// </summary>
        private const string CONST_LAYOUT_LINE = "Line";
        private const string CONST_LAYOUT_NAME = "name";
        private const string CONST_LAYOUT_DISPLAYNAME = "displayName";
        private const string CONST_LAYOUT_DATA = "Data";
        private const string CONST_LAYOUT_LABEL = "Label";
        private const string CONST_LAYOUT_MOVED = "moved";
        private const string CONST_LAYOUT_X = "X";
        private const string CONST_LAYOUT_Y = "Y";
        /// <summary>
        /// Names used only by the process view: the Anchor and Label children, their attributes,
        /// and the Start and End keys.
        /// </summary>
        private const string CONST_ANCHOR = "Anchor";
        private const string CONST_ANCHORSTART = "AnchorStart";
        private const string CONST_ANCHOREND = "AnchorEnd";
        private const string CONST_ANCHORCOORDS = "AnchorCoords";
        private const string CONST_LABEL = "Label";
        private const string CONST_COORDS = "Coords";
        private const string CONST_ROT = "Rot";
        private const string CONST_POS = "Pos";
        private const string CONST_LOC = "Loc";
        private const string CONST_START = "Start";
        private const string CONST_END = "End";
        private const string CONST_LINE = "Line";

        #endregion

        #region Public Properties

        public int LineID { get; set;}
        public string Name { get; set;}
        public int StartX { get; set;}
        public int StartY { get; set;}
        public int EndX { get; set;}
        public int EndY { get; set;}
        public string DisplayName { get; set;}
        /// <summary>
        /// Raw text that is never parsed. In the web view it comes from a Coordinates attribute or
        /// a layout Data element, and in the process view from the Anchor's Coords attribute; it is
        /// written out unchanged.
        /// </summary>
        public string Coordinates { get; set;}
        public int LabelX { get; set;}
        public int LabelY { get; set;}
        public bool LabelMoved { get; set;}
        public int StartID { get; set;}
        public int FinishID { get; set;}
        public string Result { get; set;}
        /// <summary>
        /// Set only by CreateProcessViewLine and already HTML-encoded there, so
        /// WriteProcessViewToJson passes them through without encoding again.
        /// </summary>
        public string Start { get; set;}
        public string End { get; set;}
        /// <summary>
        /// Filled only from a process-view Label element's Rot and Pos attributes and written only
        /// by WriteProcessViewToJson.
        /// </summary>
        public int LabelRot { get; set;}
        public bool LabelPos { get; set;}
        public string AnchorStart { get; set; }
        public string AnchorEnd { get; set; }

        /// <summary>
        /// Emitted as the LineInst array; the constructor starts it empty, so a line with no
        /// instances writes an empty array.
        /// </summary>
        public List<LineInstance> LineInstances { get; set;}

        #endregion

        #region Constuctor

        public Line()
        {
            this.LineInstances = new List<LineInstance>();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// using as current view
        /// </summary>
        /// <param name="reader"></param>
        internal void CreateWebViewLine(XmlReader reader)
        {
            // Walks every attribute of the element the reader is on. Unknown names are ignored,
            // and a missing attribute leaves its property at the default (0 or null). The reader
            // ends on the last attribute, not back on the element.
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_ID:
                            // Convert.ToInt32 and int.Parse both throw on non-numeric text here,
                            // so a malformed id aborts the whole read.
                            LineID = Convert.ToInt32(reader.Value);
                            break;
                        case CONST_STARTID:
                            StartID = int.Parse(reader.Value);
                            break;
                        case CONST_FINISHID:
                            FinishID = int.Parse(reader.Value);
                            break;
                        case CONST_COORDINATES:
                            Coordinates = reader.Value;
                            break;
                        case CONST_NAME:
                            Name = reader.Value;
                            break;
                    }
                }
            } while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Consumes the rest of the reader as a layout document in two passes: first it builds a
        /// temporary Line for each layout Line element, then it merges those into viewProcess.Lines
        /// by Name. This instance's own properties are neither read nor set.
        /// </summary>
        internal void UpdateWebViewLine(XmlReader reader, ViewProcess viewProcess)
        {
            List<Line> linesList = new List<Line>();

            // A fresh Line is made on every node, but only the one created on a Line start tag is
            // filled and kept.
            while (reader.Read())
            {
                Line line = new Line();
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case CONST_LAYOUT_LINE:
                                line.Name = reader.GetAttribute(CONST_LAYOUT_NAME);
                                line.DisplayName = reader.GetAttribute(CONST_LAYOUT_DISPLAYNAME);

                                // Scans the Line element's children until its end tag.
                                // ReadInnerXml returns an element's content and moves the reader
                                // past it, so each test below sees whatever node the reader is on
                                // at that moment, and the order of the tests matters.
                                while (reader.Read())
                                {

                                    if (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == CONST_LAYOUT_LINE))
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            // For an element such as <StartX>40</StartX> this sets
                                            // StartX to 40; any other element name keeps the
                                            // current value.
                                            line.StartX = (reader.Name == CONST_STARTX) ? int.Parse(reader.ReadInnerXml()) : line.StartX;
                                            line.StartY = (reader.Name == CONST_STARTY) ? int.Parse(reader.ReadInnerXml()) : line.StartY;
                                            line.EndX = (reader.Name == CONST_ENDX) ? int.Parse(reader.ReadInnerXml()) : line.EndX;
                                            line.EndY = (reader.Name == CONST_ENDY) ? int.Parse(reader.ReadInnerXml()) : line.EndY;
                                            line.Coordinates = (reader.Name == CONST_LAYOUT_DATA) ? reader.ReadInnerXml() : string.Empty;

                                            // The Label child both finishes and commits the line.
                                            // Its moved attribute goes through bool.Parse, which
                                            // throws if the attribute is absent; then X and Y are
                                            // read and the line is added to linesList. A layout
                                            // Line with no Label child is never added and so
                                            // updates nothing.
                                            if (reader.Name == CONST_LAYOUT_LABEL)
                                            {
                                                line.LabelMoved = bool.Parse(reader.GetAttribute(CONST_LAYOUT_MOVED));

                                                // Reads inside Label until its Y child has been read
                                                // or the Label end tag is reached.
                                                while (reader.Read())
                                                {
                                                    if (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == CONST_LAYOUT_LABEL))
                                                    {
                                                        if (reader.NodeType == XmlNodeType.Element)
                                                        {
                                                            // Example: <Label
                                                            // moved="true"><X>15</X><Y>30</Y></Label> gives
                                                            // LabelMoved true, LabelX 15 and LabelY 30, because
                                                            // reading X leaves the reader on the Y element.
                                                            line.LabelX = (reader.Name == CONST_LAYOUT_X) ? int.Parse(reader.ReadInnerXml()) : 0;
                                                            if (reader.Name == CONST_LAYOUT_Y)
                                                            {
                                                                line.LabelY = int.Parse(reader.ReadInnerXml());
                                                                break; //closure additional read after reached the end of section.
                                                            }
                                                        }
                                                    }
                                                    else { break; } //prevent unwanted looping
                                                }

                                                linesList.Add(line);
                                                // Leaves the child loop once the line is stored. The
                                                // remaining nodes of this Line are then handled by
                                                // the outer loop, where only another Line start tag
                                                // does anything.
                                                break;
                                            }

                                        }
                                    }
                                    else { break; }
                                }
                                break;
                        }
                        break;
                }

            }

            // Every view line whose Name equals a layout line's Name is overwritten, so duplicate
            // names update all matches, and layout lines with no match are dropped. The view
            // line's Name, LineID, StartID, FinishID and Result stay as they were.
            foreach (var layoutLine in linesList)
            {

                foreach (var viewLine in viewProcess.Lines)
                {
                    if (viewLine.Name == layoutLine.Name)
                    {
                        viewLine.DisplayName = layoutLine.DisplayName;
                        viewLine.StartX = layoutLine.StartX;
                        viewLine.StartY = layoutLine.StartY;
                        viewLine.LabelX = layoutLine.LabelX;
                        viewLine.LabelY = layoutLine.LabelY;
                        viewLine.EndX = layoutLine.EndX;
                        viewLine.EndY = layoutLine.EndY;
                        viewLine.Coordinates = layoutLine.Coordinates;
                        viewLine.LabelMoved = layoutLine.LabelMoved;
                    }
                }
            }
        }

        /// <summary>
        /// Emits one JSON object for the web view. Name and DisplayName are HTML-encoded through
        /// HttpContext.Current, so a current HTTP request is needed when they are set. Null strings
        /// become empty strings, and Result is written as empty when null or empty.
        /// </summary>
        internal void WriteWebViewToJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            //start object
            writer.WriteStartObject();
            writer.WriteNameValue(CONST_LINEID, this.LineID);
            writer.WriteNameValue(CONST_NAME, (null != Name) ? HttpContext.Current.Server.HtmlEncode(Name) : string.Empty);
            writer.WriteNameValue(CONST_STARTX, StartX);
            writer.WriteNameValue(CONST_STARTY, StartY);
            writer.WriteNameValue(CONST_ENDX, EndX);
            writer.WriteNameValue(CONST_ENDY, EndY);
            writer.WriteNameValue(CONST_DISPLAYNAME, (null != DisplayName) ? HttpContext.Current.Server.HtmlEncode(DisplayName) : string.Empty);
            writer.WriteNameValue(CONST_COORDINATES, (null != Coordinates) ? Coordinates : string.Empty);
            writer.WriteNameValue(CONST_LABELX, LabelX);
            writer.WriteNameValue(CONST_LABELY, LabelY);
            writer.WriteNameValue(CONST_LABELMOVED, LabelMoved);
            writer.WriteNameValue(CONST_STARTID, StartID);
            writer.WriteNameValue(CONST_FINISHID, FinishID);
            writer.WriteNameValue(CONST_RESULT, (!string.IsNullOrEmpty(Result)) ? Result : string.Empty);

            //start array
            writer.WriteName(CONST_LINEINSTANCE);
            // Each instance writes its own complete object into this array, and the array is
            // closed only after all of LineInstances has been written.
            writer.WriteStartArray();

            //start line instances array
            foreach (LineInstance lineInstance in LineInstances)
            {
                lineInstance.WriteWebViewToJson(writer);
            }

            //end array
            writer.WriteEndArray();

            //end line object
            writer.WriteEndObject();

        }

        /// <summary>
        /// Called with the reader on a process-view Line element. It reads the Name, Start and End
        /// attributes, then the children up to the matching end tag, leaving the reader on that end
        /// tag.
        /// </summary>
        internal void CreateProcessViewLine(XmlReader reader)
        {
            Name = reader.GetAttribute(CONST_NAME);
            string tmpstart = reader.GetAttribute(CONST_START);
            string tmpend = reader.GetAttribute(CONST_END);
            Start = (null != tmpstart) ? HttpUtility.HtmlEncode(tmpstart) : string.Empty; //We need to encode for correct Line connection in the Helper page.
            End = (null != tmpend) ? HttpUtility.HtmlEncode(tmpend) : string.Empty; //We need to encode for correct Line connection in the Helper page.
            // Stops at the first Line end tag. Anchor and Label children fill the anchor and label
            // properties; any other child is skipped.
            while (reader.Read())
            {
                if (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == CONST_LINE))
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.Name)
                        {
                            case CONST_ANCHOR:
                                AnchorStart = reader.GetAttribute(CONST_START);
                                AnchorEnd = reader.GetAttribute(CONST_END);
                                Coordinates = reader.GetAttribute(CONST_COORDS);
                                break;
                            case CONST_LABEL:
                                DisplayName = reader.GetAttribute(CONST_LABEL);
                                // Loc holds "x,y": "120,45" gives LabelX 120 and LabelY 45. A
                                // missing Loc, Rot or Pos attribute, or a Loc without a comma,
                                // throws here.
                                string[] loc = reader.GetAttribute(CONST_LOC).Split(',');
                                LabelX = int.Parse(loc[0]);
                                LabelY = int.Parse(loc[1]);
                                LabelRot = int.Parse(reader.GetAttribute(CONST_ROT));
                                LabelPos = bool.Parse(reader.GetAttribute(CONST_POS));
                                break;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Emits one JSON object for the process view. Start and End were encoded when read and go
        /// out as stored, while Name and DisplayName (written under Label) are encoded here.
        /// Coordinates goes out as AnchorCoords, LabelRot as Rot and LabelPos as Pos.
        /// </summary>
        internal void WriteProcessViewToJson(JsonWriter writer)
        {
            if (null == writer)
            {
                throw new ArgumentNullException("writer");
            }

            //start object
            writer.WriteStartObject();
            writer.WriteNameValue(CONST_NAME, (null != Name) ? HttpContext.Current.Server.HtmlEncode(Name) : string.Empty);
            writer.WriteNameValue(CONST_START, (null != Start) ? Start : string.Empty);
            writer.WriteNameValue(CONST_END, (null != End) ? End : string.Empty);
            writer.WriteNameValue(CONST_ANCHORSTART, (null != AnchorStart) ? AnchorStart : string.Empty);
            writer.WriteNameValue(CONST_ANCHOREND, (null != AnchorEnd) ? AnchorEnd : string.Empty);
            writer.WriteNameValue(CONST_ANCHORCOORDS, (null != Coordinates) ? Coordinates : string.Empty);
            writer.WriteNameValue(CONST_LABEL, (null != DisplayName) ? HttpContext.Current.Server.HtmlEncode(DisplayName) : string.Empty);
            writer.WriteNameValue(CONST_LABELX, LabelX);
            writer.WriteNameValue(CONST_LABELY, LabelY);
            writer.WriteNameValue(CONST_ROT, LabelRot);
            writer.WriteNameValue(CONST_POS, LabelPos);
            writer.WriteNameValue(CONST_RESULT, (!string.IsNullOrEmpty(Result)) ? Result : string.Empty);

            //start array
            writer.WriteName(CONST_LINEINSTANCE);
            writer.WriteStartArray();

            //start line instances array
            foreach (LineInstance lineInstance in this.LineInstances)
            {
                lineInstance.WriteProcessViewToJson(writer);
            }

            //end array
            writer.WriteEndArray();
            //end line object
            writer.WriteEndObject();
        }
        #endregion
    }

}
