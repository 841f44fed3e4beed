/*
 * Represents one event inside an activity, with an icon name chosen for display, and writes it as
 * JSON with its nested instances. The constructor opens a ResourceManager over the embedded
 * IconMapping resources. CreateProcessViewEvent uses it to map the EventType attribute to an icon
 * file, falling back to fixed icons by Type. CreateWebViewEvent instead walks the attributes for
 * IDs, name and type. The web JSON form carries EventID and ActID, while the process form carries
 * EventType and icon16; EventInst starts empty and nothing here adds to it.
 */
namespace SourceCode.Viewflow.HTML5Viewer.Model
{
    using System;
    using System.Collections.Generic;
    using System.Resources;
    using System.Reflection;
    using System.Web;
    using System.Xml;
    using SourceCode.Json;

    public class Event
    {
        #region Constant

        private const string CONST_EVTINST = "EvtInst";

        private const string CONST_ID = "ID";
        private const string CONST_NAME = "Name";
        private const string CONST_DESC = "Description";
        private const string CONST_TYPE = "Type";
        private const string CONST_STATUS = "Status";
        private const string CONST_EVENTID = "EventID";
        private const string CONST_ACTID = "ActID";
        private const string CONST_EVENTTYPE = "EventType";
        private const string CONST_ICON = "icon16";
        private const string CONST_PROCESSVIEW = "ProcessView";
        private const string CONST_EVENTTEMPLATES = "EventTemplates";

        private const string CONST_CLIENTEVENT = "ClientEvent";
        private const string CONST_SERVEREVENT = "ServerEvent";
        private const string CONST_CLIENTEVENTICON = "ClientEvent.png";
        private const string CONST_SERVEREVENTICON = "DefaultServerEventCodeWizard.png";
        private const string CONST_IPCEVENTICON = "IPCEventWizard.png";
        private const string CONST_GENERICEVENTICON = "GenericEventPlaceHolder16.png";

        private const string CONST_TEMPLATEICONMAP = "SourceCode.Viewflow.HTML5Viewer.Resources.IconMapping";

        #endregion

        #region Public Properties

        public string Name { get; set; }

        public string Desc { get; set; }

        /// <summary>
        /// Parsed case-insensitively from the Type attribute; an unknown name throws.
        /// </summary>
        public EventType Type { get; set; }

        public EventStatus Status { get; set; }

        public int EventID { get; set; }

        public int ActID { get; set; }

        /// <summary>
        /// Raw text of the EventType attribute, also used as the resource key for the icon.
        /// </summary>
        public string EventType { get; set; }

        public string Icon { get; set; }

        public List<EventInstance> EventInst { get; set; }

        /// <summary>
        /// Created for each Event in the constructor and looks up resources in the executing
        /// assembly.
        /// </summary>
        private ResourceManager rm;

        #endregion

        #region Constructor

        /// <summary>
        /// The Constructor
        /// </summary>
        public Event()
        {
            this.rm = new ResourceManager(CONST_TEMPLATEICONMAP, Assembly.GetExecutingAssembly());
            this.EventInst = new List<EventInstance>();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Walks every attribute of the current element, keeping ID, ActID, Name and Type and
        /// ignoring the rest; Desc, EventType and Icon stay null.
        /// </summary>
        internal void CreateWebViewEvent(XmlReader reader)
        {
            reader.MoveToFirstAttribute();
            do
            {
                if (reader.HasAttributes)
                {
                    switch (reader.Name)
                    {
                        case CONST_ID:
                            {
                                this.EventID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_ACTID:
                            {
                                this.ActID = Convert.ToInt32(reader.Value);
                                break;
                            }

                        case CONST_NAME:
                            {
                                this.Name = reader.Value;
                                break;
                            }

                        case CONST_TYPE:
                            {
                                this.Type = (EventType)Enum.Parse(typeof(EventType), reader.Value, true);
                                break;
                            }
                    }
                }
            }
            while (reader.MoveToNextAttribute());
        }

        /// <summary>
        /// Writes the web-view JSON object: encoded Name and Desc, Type as its member name, Status
        /// as an integer, the two IDs, then EvtInst through EventInstance.WriteWebViewToJaso.
        /// </summary>
        internal void WriteWebViewToJason(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_NAME, this.Name != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Name) : string.Empty);

            writer.WriteNameValue(CONST_DESC, this.Desc != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Desc) : string.Empty);

            writer.WriteNameValue(CONST_TYPE, this.Type.ToString() != null ? this.Type.ToString() : string.Empty);

            writer.WriteNameValue(CONST_STATUS, (int)this.Status);

            writer.WriteNameValue(CONST_EVENTID, this.EventID);

            writer.WriteNameValue(CONST_ACTID, this.ActID);

            //Write EventInst
            writer.WriteName(CONST_EVTINST);
            writer.WriteStartArray();
            foreach (EventInstance eventInstance in this.EventInst)
            {
                eventInstance.WriteWebViewToJaso(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }

        /// <summary>
        /// Uses GetAttribute, which reads by name without moving the reader, so the caller's loop
        /// continues from the Evt element itself. A missing Type attribute makes Enum.Parse throw.
        /// </summary>
        internal void CreateProcessViewEvent(XmlReader reader)
        {
            this.Name = reader.GetAttribute(CONST_NAME);
            this.Desc = reader.GetAttribute(CONST_DESC);
            this.Type = (EventType)Enum.Parse(typeof(EventType), reader.GetAttribute(CONST_TYPE), true);
            this.EventType = reader.GetAttribute(CONST_EVENTTYPE);
            

            if (!string.IsNullOrEmpty(this.EventType))
            {
                // Resource keys use underscores in place of dots: an EventType of
                // "Some.Event.Kind" is looked up as "Some_Event_Kind". GetString returns null for
                // a missing key, and the writer then emits an empty icon16.
                this.Icon = rm.GetString(this.EventType.Replace('.', '_'));
            }
            else
            {
                // Without an EventType, the icon follows Type: client, server and IPC events each
                // get their own image, and any other type gets the generic placeholder.
                switch (this.Type)
                {
                    case Viewflow.HTML5Viewer.Model.EventType.ClientEvent:
                        {
                            this.Icon = CONST_CLIENTEVENTICON;
                            break;
                        }
                    case Viewflow.HTML5Viewer.Model.EventType.ServerEvent:
                        {
                            this.Icon = CONST_SERVEREVENTICON;
                            break;
                        }
                    case Viewflow.HTML5Viewer.Model.EventType.IPCEvent:
                        {
                            this.Icon = CONST_IPCEVENTICON;
                            break;
                        }
                    default:
                        {
                            this.Icon = CONST_GENERICEVENTICON;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Writes the process-view JSON object, which omits EventID and ActID, adds EventType and
        /// icon16, and nests instances through EventInstance.WriteProcessViewToJson.
        /// </summary>
        internal void WriteProcessViewToJson(JsonWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartObject();

            writer.WriteNameValue(CONST_NAME, this.Name != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Name) : string.Empty);

            writer.WriteNameValue(CONST_DESC, this.Desc != null ? System.Web.HttpContext.Current.Server.HtmlEncode(this.Desc) : string.Empty);

            writer.WriteNameValue(CONST_TYPE, this.Type.ToString() != null ? this.Type.ToString() : string.Empty);

            writer.WriteNameValue(CONST_STATUS, (int)this.Status);

            writer.WriteNameValue(CONST_EVENTTYPE, this.EventType != null ? this.EventType : string.Empty);

            writer.WriteNameValue(CONST_ICON, this.Icon != null ? this.Icon : string.Empty);

            //Write EventInst
            writer.WriteName(CONST_EVTINST);
            writer.WriteStartArray();
            foreach (EventInstance eventInstance in this.EventInst)
            {
                eventInstance.WriteProcessViewToJson(writer);
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
        #endregion

    }
}
