/*
 * Models one activity of a workflow diagram and moves it between XML sources and the JSON sent to
 * the viewer. Attribute-walking parsers fill an instance from a reader positioned on an element.
 * The web-view pair reads an activity element, then merges layout data from a later XML stream
 * into a ViewProcess, matching by Name. The process-view parser reads an Act element's attributes
 * and its child Evt elements into Events. The two writers each emit one JSON object, nesting the
 * Evt and ActInst arrays produced by Event and ActivityInstance, and HTML-encode free text through
 * HttpContext.Current, so they must run inside an ASP.NET request.
 */
namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Xml;
    using SourceCode.Json;

    public class Activity
    {
        #region Constants

        /// <summary>
        /// Markers stored in ViewType by the default branch of each attribute parser, recording
        /// which parser built the activity.
        /// </summary>
        private const string CONST_VIEWTYPE_PROCESS = "PROCESSVIEW";
        private const string CONST_VIEWTYPE_WEB = "WEBVIEW";
        private const string CONST_EVENT = "Evt";
        private const string CONST_ACTINST = "ActInst";
        private const string CONST_ID = "ID";
        private const string CONST_ACTID = "ActID";
        private const string CONST_NAME = "Name";
        private const string CONST_DESC = "Description";
        private const string CONST_ISSTART = "IsStart";
        private const string CONST_TYPE = "Type";
        private const string CONST_X = "X";
        private const string CONST_Y = "Y";
        private const string CONST_WIDTH = "Width";
        private const string CONST_HEIGHT = "Height";
        private const string CONST_ICON = "Icon";
        private const string CONST_VIEWTYPE = "ViewType";
        private const string CONST_STATUS = "Status";
        private const string CONST_MAX = "Max";
        private const string CONST_STROPN = "StrOpn";
        private const string CONST_EXPDUR = "ExpDur";
        private const string CONST_ACTIVITY = "Activity";
        private const string CONST_WEBVIEW_NAME = "name";
        private const string CONST_WEBVIEW_DISPLAYNAME = "displayName";
        private const string CONST_ISSTART_LAYOUT = "isStart";
        private const string CONST_TEMPLATETYPE = "templateType";
        private const string CONST_ERRORSTATUS = "isError";
        private const string CONST_CLIENTEVENT_ICON = "runtimeuser.png";
        private const string CONST_SERVEREVENT_ICON = "server_event32.png";
        private const string CONST_ACTTEMPLATE_CLIENTSIDE = "ClientSide";
        private const string CONST_ACTTEMPLATE_SERVERSIDE = "ServerSide";
        private const string CONST_DISPLAYNAME = "DisplayName";
        /// <summary>
        /// Names of attributes that each hold two comma-separated integers.
        /// </summary>
        private const string CONST_LOC = "Loc";
        private const string CONST_SIZE = "Size";
        private const string CONST_ACT = "Act";
        private const string CONST_EVT = "Evt";
        private const string CONST_PROCESSVIEW_DESC = "Desc";
        /// <summary>
        /// Pixels removed from Height after parsing when StrOpn is true; for a Size of "200,126"
        /// the stored Height becomes 100.
        /// </summary>
        private const int CONST_STRHEIGHT = 26;

        #endregion

        #region Public Properties

        public int ActID { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Desc { get; set; }

        public bool IsStart { get; set; }

        public string Type { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Filled only from the ExpDur attribute; when it is zero, the process-view JSON leaves the
        /// ExpDur field out.
        /// </summary>
        public int ExpectedDuration { get; set; }

        public string Icon { get; set; }

        public string ViewType { get; set; }

        /// <summary>
        /// Never assigned in this class; only WriteProcessViewJson writes it, under the name
        /// isError.
        /// </summary>
        public bool isError { get; set; }

        public ActivityStatus Status { get; set; }

        /// <summary>
        /// An integer flag: the process-view parser stores 1 when the Max attribute is exactly
        /// "true" and 0 otherwise.
        /// </summary>
        public int Max { get; set; }

        /// <summary>
        /// When true, the process-view parser shrinks Height by CONST_STRHEIGHT.
        /// </summary>
        public bool StrOpn { get; set; }

        public List<Event> Events { get; set; }

        public List<ActivityInstance> ActivityInstances { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor
        /// </summary>
        public Activity()
        {
            // Both lists start empty, so the parsers can Add to them and the writers can enumerate
            // them without null checks; an activity with neither still writes empty Evt and
            // ActInst arrays.
            this.ActivityInstances = new List<ActivityInstance>();
            this.Events = new List<Event>();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads the attributes of the element the reader is on, mapping ID, Name and Description;
        /// any other attribute sets ViewType to WEBVIEW. The reader is left on the last attribute.
        /// If the element has no attributes, the loop body runs once, matches nothing and exits. ID
        /// goes through Int32.Parse, so a non-numeric value throws.
        /// </summary>
        internal void CreateWebViewActivity(XmlReader reader)
        {
            // Puts the reader on the first attribute, so reader.Name and reader.Value below refer
            // to attributes rather than the element.
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_ID:
                            {
                                this.ActID = Int32.Parse(reader.Value);
                                break;
                            }

                        case CONST_NAME:
                            {
                                this.Name = reader.Value;
                                break;
                            }

                        case CONST_DESC:
                            {
                                this.Desc = reader.Value;
                                break;
                            }

                        // Any unmapped attribute marks the source; an element holding only ID,
                        // Name and Description leaves ViewType null, which the writer emits as an
                        // empty string.
                        default:
                            {
                                this.ViewType = CONST_VIEWTYPE_WEB;
                                break;
                            }
                    }
                }
            }
            while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Reads layout XML to its end and builds a temporary Activity for every Activity element,
        /// from its name, displayName, isStart and templateType attributes and its Width, Height,
        /// X, Y and Icon children. It then copies those layout values onto each activity in
        /// viewProcess.Activities with the same Name. The instance the method is called on is not
        /// changed. If any parse throws, the copy step never runs and viewProcess keeps its
        /// previous values.
        /// </summary>
        internal void UpdateWebViewActivity(XmlReader reader, ViewProcess viewProcess)
        {
            try
            {
                // Parsed entries are gathered first and merged only after the whole stream has
                // been read.
                List<Activity> lstViewActivities = new List<Activity>();

                while (reader.Read())
                {
                    Activity viewActivity = new Activity();
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (reader.Name)
                            {
                                case CONST_ACTIVITY:
                                    {
                                        viewActivity.Name = reader.GetAttribute(CONST_WEBVIEW_NAME);
                                        viewActivity.DisplayName = reader.GetAttribute(CONST_WEBVIEW_DISPLAYNAME);
                                        // Boolean.Parse accepts "true" or "false" in any case; a
                                        // missing isStart attribute makes it throw.
                                        viewActivity.IsStart = Boolean.Parse(reader.GetAttribute(CONST_ISSTART_LAYOUT));
                                        viewActivity.Type = reader.GetAttribute(CONST_TEMPLATETYPE);

                                        // A GUID name is replaced by the display name, so the Name
                                        // comparison in the merge below uses the readable name.
                                        if (Helpers.IsNameGuid(viewActivity.Name))
                                        {
                                            viewActivity.Name = viewActivity.DisplayName;
                                        }
                                        
                                        // Walks the children of this Activity element, stopping at
                                        // its closing tag or at the end of the stream.
                                        while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.Name == CONST_ACTIVITY))
                                        {
                                            if (reader.NodeType == XmlNodeType.Element)
                                            {
                                                // Only the line whose element name matches calls
                                                // ReadInnerXml; that call moves the reader past the
                                                // element, so the lines after it test whatever node
                                                // follows.
                                                viewActivity.Width = reader.Name == CONST_WIDTH ? Int32.Parse(reader.ReadInnerXml()) : viewActivity.Width;
                                                viewActivity.Height = reader.Name == CONST_HEIGHT ? Int32.Parse(reader.ReadInnerXml()) : viewActivity.Height;
                                                viewActivity.X = reader.Name == CONST_X ? Int32.Parse(reader.ReadInnerXml()) : viewActivity.X;
                                                viewActivity.Y = reader.Name == CONST_Y ? Int32.Parse(reader.ReadInnerXml()) : viewActivity.Y;

                                                if (reader.Name == CONST_ICON)
                                                {
                                                    viewActivity.Icon = reader.ReadInnerXml();

                                                    // An empty Icon element falls back by template type:
                                                    // ClientSide gives runtimeuser.png, ServerSide gives
                                                    // server_event32.png, and any other type keeps the
                                                    // empty string.
                                                    if (string.IsNullOrEmpty(viewActivity.Icon))
                                                    {
                                                        switch (viewActivity.Type)
                                                        {
                                                            case CONST_ACTTEMPLATE_CLIENTSIDE:
                                                                viewActivity.Icon = CONST_CLIENTEVENT_ICON;
                                                                break;

                                                            case CONST_ACTTEMPLATE_SERVERSIDE:
                                                                viewActivity.Icon = CONST_SERVEREVENT_ICON;
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                    
                                                    // The activity is recorded only when its Icon
                                                    // element is reached, and reading its children stops
                                                    // there, so an Activity element without an Icon
                                                    // child is never merged.
                                                    lstViewActivities.Add(viewActivity);
                                                    break;
                                                }
                                            }
                                        }

                                        break;
                                    }
                            }

                            break;
                    }
                }

                // Every parsed entry is compared with every activity in the process, so duplicate
                // names all receive the values and entries with no match are dropped; ActID, Desc,
                // Events and ActivityInstances on the target stay as they were.
                foreach (Activity actRetrived in lstViewActivities)
                {
                    foreach (Activity viewProcessActivity in viewProcess.Activities)
                    {
                        if (viewProcessActivity.Name == actRetrived.Name)
                        {
                            viewProcessActivity.IsStart = actRetrived.IsStart;
                            viewProcessActivity.Height = actRetrived.Height;
                            viewProcessActivity.Width = actRetrived.Width;
                            viewProcessActivity.Icon = actRetrived.Icon;
                            viewProcessActivity.X = actRetrived.X;
                            viewProcessActivity.Y = actRetrived.Y;
                            viewProcessActivity.Type = actRetrived.Type;
                            viewProcessActivity.DisplayName = actRetrived.DisplayName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exMsg = ex.Message;
            }
        }

        /// <summary>
        /// Writes this activity as one JSON object in the web-view shape: scalar fields in a fixed
        /// order, null strings as empty strings, Status as its integer value, then the Evt array
        /// from Event.WriteWebViewToJason and the ActInst array from
        /// ActivityInstance.WriteWebViewJson.
        /// </summary>
        internal void WriteWebViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_ACTID, this.ActID);

            // Name, DisplayName and Desc are HTML-encoded before being written; Type, Icon and
            // ViewType are written as stored.
            writer.WriteNameValue(CONST_NAME, this.Name != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Name) : string.Empty);

            writer.WriteNameValue(CONST_DISPLAYNAME, this.DisplayName != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.DisplayName) : string.Empty);

            writer.WriteNameValue(CONST_DESC, this.Desc != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Desc) : string.Empty);

            writer.WriteNameValue(CONST_ISSTART, this.IsStart);

            writer.WriteNameValue(CONST_TYPE, this.Type != null ? this.Type : string.Empty);

            writer.WriteNameValue(CONST_X, this.X);

            writer.WriteNameValue(CONST_Y, this.Y);

            writer.WriteNameValue(CONST_WIDTH, this.Width);

            writer.WriteNameValue(CONST_HEIGHT, this.Height);

            writer.WriteNameValue(CONST_ICON, this.Icon != null ? this.Icon : string.Empty);

            writer.WriteNameValue(CONST_VIEWTYPE, this.ViewType != null ? this.ViewType : string.Empty);

            writer.WriteNameValue(CONST_STATUS, (int)this.Status);

            writer.WriteNameValue(CONST_MAX, this.Max);

            writer.WriteNameValue(CONST_STROPN, this.StrOpn);

            //Write Evt
            writer.WriteName(CONST_EVT);
            writer.WriteStartArray();
            foreach (Event evt in this.Events)
            {
                evt.WriteWebViewToJason(writer);
            }
            writer.WriteEndArray();

            //Write ActInst
            writer.WriteName(CONST_ACTINST);
            writer.WriteStartArray();
            foreach (ActivityInstance actInstance in this.ActivityInstances)
            {
                actInstance.WriteWebViewJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Fills this activity from an Act element and expects the reader to sit on that element.
        /// It reads the attributes first. Unless this is the process's start activity or the
        /// element is self-closing, it then reads each child Evt element up to the closing Act tag.
        /// Failures in Int32.Parse, in Boolean.Parse, or from a Loc or Size value without a comma
        /// reach the caller.
        /// </summary>
        internal void CreateProcesViewActivity(XmlReader reader, Process process)
        {
            // Captured before moving to the attributes, because IsEmptyElement is false whenever
            // the reader sits on an attribute node.
            bool isEmptString = reader.IsEmptyElement;

            try
            {
                reader.MoveToFirstAttribute();

                do
                {
                    if (reader.HasAttributes)
                    {
                        string currentAttribute = reader.Name;

                        switch (currentAttribute)
                        {
                            case CONST_NAME:
                                {
                                    this.Name = reader.Value;
                                    break;
                                }

                            case CONST_DISPLAYNAME:
                                {
                                    this.DisplayName = reader.Value;
                                    break;
                                }

                            case CONST_PROCESSVIEW_DESC:
                                {
                                    this.Desc = reader.Value;
                                    break;
                                }

                            case CONST_LOC:
                                {
                                    // Loc holds "x,y": "120,40" gives X 120 and Y 40; a value
                                    // without a comma throws IndexOutOfRangeException.
                                    string[] location = reader.Value.Split(',');
                                    this.X = Int32.Parse(location[0]);
                                    this.Y = Int32.Parse(location[1]);

                                    break;
                                }

                            case CONST_SIZE:
                                {
                                    // Size holds "width,height", the reverse of the order of the
                                    // assignments below: "200,126" gives Width 200 and Height 126.
                                    string[] size = reader.Value.Split(',');
                                    this.Height = Int32.Parse(size[1]);
                                    this.Width = Int32.Parse(size[0]);
                                    break;
                                }

                            case CONST_MAX:
                                {
                                    // The comparison is exact and case-sensitive, so "True" yields
                                    // 0.
                                    this.Max = reader.Value == "true" ? 1 : 0;
                                    break;
                                }

                            case CONST_STROPN:
                                {
                                    // Boolean.Parse ignores case; any value other than true or
                                    // false throws FormatException.
                                    this.StrOpn = Boolean.Parse(reader.Value);
                                    break;
                                }

                            case CONST_EXPDUR:
                                {
                                    // An empty ExpDur counts as 0, which WriteProcessViewJson then
                                    // omits.
                                    this.ExpectedDuration = Int32.Parse(reader.Value != string.Empty ? reader.Value : "0");
                                }

                                break;

                            default:
                                {
                                    // Any attribute not named above marks the activity as built by
                                    // the process-view parser.
                                    this.ViewType = CONST_VIEWTYPE_PROCESS;
                                    break;
                                }
                        }
                    }
                }
                while (reader.MoveToNextAttribute());

                // Done after the attribute loop, so it applies whether Size comes before or after
                // StrOpn; the reduction happens once per call.
                if (this.StrOpn)
                {
                    this.Height = this.Height - CONST_STRHEIGHT;
                }

                // An activity whose Name equals process.Start is the start activity.
                this.IsStart = process.Start == this.Name;

                // Child elements are read only for non-start, non-empty elements; reading on from
                // a self-closing element would consume the nodes that follow it.
                if (process.Start != this.Name && isEmptString == false)
                {
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                {
                                    string currentElement = reader.Name;

                                    switch (currentElement)
                                    {
                                        case CONST_EVT:
                                            {
                                                // Each Evt child becomes an Event filled from its
                                                // attributes alone; this loop skips any element that
                                                // is not Evt.
                                                Event viewEvent = new Event();
                                                
                                                viewEvent.CreateProcessViewEvent(reader);
                                                this.Events.Add(viewEvent);

                                                break;
                                            }

                                        default:
                                            {
                                                break;
                                            }
                                    }

                                    break;
                                }

                            case XmlNodeType.EndElement:
                                {
                                    // Only the closing Act tag ends the method, leaving the reader
                                    // on it; end tags of nested elements are passed over, and an
                                    // unclosed Act reads to the end of the stream.
                                    bool breakLoop = reader.Name == CONST_ACT;

                                    if (breakLoop)
                                    {
                                        return;
                                    }

                                    break;
                                }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the process-view JSON shape. Compared with WriteWebViewJson it adds isError and
        /// an optional ExpDur, writes different Evt content, and omits ActID, Icon and ViewType.
        /// </summary>
        internal void WriteProcessViewJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_NAME, this.Name != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Name) : string.Empty);

            // DisplayName falls back to the encoded Name, then to an empty string.
            writer.WriteNameValue(CONST_DISPLAYNAME, this.DisplayName != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.DisplayName) : this.Name != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Name) : string.Empty);

            writer.WriteNameValue(CONST_DESC, this.Desc != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Desc) : string.Empty);

            writer.WriteNameValue(CONST_X, this.X);

            writer.WriteNameValue(CONST_Y, this.Y);

            writer.WriteNameValue(CONST_HEIGHT, this.Height);

            writer.WriteNameValue(CONST_WIDTH, this.Width);

            writer.WriteNameValue(CONST_MAX, this.Max);

            writer.WriteNameValue(CONST_STATUS, (int)this.Status);

            writer.WriteNameValue(CONST_STROPN, this.StrOpn);

            writer.WriteNameValue(CONST_ISSTART, this.IsStart);

            writer.WriteNameValue(CONST_ERRORSTATUS, this.isError);

            writer.WriteNameValue(CONST_TYPE, this.Type != null ? this.Type : string.Empty);

            // A zero duration produces no ExpDur field at all.
            if (ExpectedDuration != 0)
            {
                writer.WriteNameValue(CONST_EXPDUR, this.ExpectedDuration);
            }

            //Write Evt
            writer.WriteName(CONST_EVT);
            writer.WriteStartArray();
            foreach (Event evt in this.Events)
            {
                // Events are written in their process-view form, which includes EventType and
                // icon16.
                evt.WriteProcessViewToJson(writer);
            }
            writer.WriteEndArray();

            //Write ActInst
            writer.WriteName(CONST_ACTINST);
            writer.WriteStartArray();
            foreach (ActivityInstance actInstance in this.ActivityInstances)
            {
                actInstance.WriteProcessViewJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        #endregion
    }
}
