/*
 * Holds a display name and description pair that is persisted two ways: OnLoad and OnSave move the
 * values through the framework's serialization info, while WriteXml and ReadXml use a display
 * element with displayname and description children. Setters go through OnNotifyPropertyChanged,
 * and Metadata exposes the owning container when it is a MetaDataDefinition.
 */
using System;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{

    public class Display : PersistableContainerObjectXmlTextSerializable
    {
        #region Static variables 

        #endregion

        #region Fields

        string _displayName;
        string _description;

        #endregion

        #region Constructors

        /// <summary>
        /// Unlike the other public constructors, this one assigns through the property setters
        /// rather than the fields.
        /// </summary>
        public Display() 
        {
            this.DisplayName = string.Empty;
            this.Description = string.Empty;
        }

        public Display(string displayName, string description)
        {
            _displayName = displayName;
            _description = description;
        }

        public Display(string displayName)
        {
            _displayName = displayName;
            _description = string.Empty;
        }
        #endregion

 
        #region Internal Constructors 

        /// <summary>
        /// Setting Container here is what lets Metadata return the owner.
        /// </summary>
        internal Display(PersistableContainerObjectXmlTextSerializable container) 
            : base() 
        {
            base.Container = container; 
            _displayName = string.Empty;
            _description = string.Empty;
        }     

        #endregion

        #region IDisposable overrides



        protected override void Dispose(bool disposing)
        {
            // Returns at once when IsDisposed is already set, so the fields are not cleared and
            // the base is not disposed again.
            if (IsDisposed) return;

            _displayName = null;
            _description = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Properties
        public string DisplayName
        {
            get { return _displayName; }
            set { OnNotifyPropertyChanged<string>("DisplayName", ref _displayName, value); }
        }

        public string Description
        {
            get { return _description; }
            set { OnNotifyPropertyChanged<string>("Description", ref _description, value); }
        }

        public MetaDataDefinition Metadata 
        {
            get
            {
                // The as cast makes Metadata null both when there is no container and when the
                // container is some other type.
                if (this.Container != null)
                {
                    return this.Container as MetaDataDefinition;
                }
                return null;
            }            
        }
        #endregion

        #region Load/Save methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("DisplayName"))
            {
                this.DisplayName = content.GetPropertyAsString("DisplayName");
            }
            
            if (content.HasProperty("Description"))
            {
                this.Description = content.GetPropertyAsString("Description");
            }

            // Runs after the setters above, so a freshly loaded object is left marked as
            // unmodified; a property missing from content keeps its current value.
            base.SetModified(false);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null or empty values are not written, so on load the property is absent and the
            // target keeps whatever value it had, for example string.Empty from the default
            // constructor.
            if (!String.IsNullOrEmpty(_displayName))
            {
                content.SetProperty("DisplayName", _displayName);
            }

            if (!String.IsNullOrEmpty(_description))
            {
                content.SetProperty("Description", _description);
            }

            base.SetModified(false);
        }
        
        #endregion

        #region XmlSerializable methods

        /// <summary>
        /// Both child elements are always written, even when a value is empty, which matches
        /// ReadXml taking the first child as displayname.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("display");
            writer.WriteStartElement("displayname");
            writer.WriteValue(this.DisplayName);
            writer.WriteEndElement();
            writer.WriteStartElement("description");
            writer.WriteValue(this.Description);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("display"))
            {
                reader.ReadStartElement("display");
                // MoveToContent skips whitespace and similar nodes so the empty-element test
                // applies to the first child; that child is read as displayname, and an empty one
                // is skipped, leaving DisplayName unchanged.
                reader.MoveToContent();
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("displayname");
                    this.DisplayName = reader.ReadContentAsString();
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }

                // The description element is optional here; when it is absent or empty,
                // Description keeps its current value.
                if (reader.IsStartElement("description"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("description");
                        this.Description = reader.ReadContentAsString();
                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }

                // Consumes the closing display tag so the reader ends up positioned after the
                // element.
                reader.ReadEndElement();
            }
        }
        #endregion
    }
}
