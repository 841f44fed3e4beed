using System.IO;
using System.Xml;
using SourceCode.Framework;
using System.Collections;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// Provides a object to encapsulate ContentTypeName
    /// </summary>
    public class ContentType : PersistableContainerObject
    {
        /// <summary>
        /// Starts null; the Name getter and the constructor both replace null with a new K2Field.
        /// </summary>
        private K2Field _name = null;
        /// <summary>
        /// Provides a property to get or set ContentTypeName
        /// </summary>
        /// <value>The ContentTypeName</value>
        public K2Field Name
        {
            get
            {
                // Goes through the setter, so even a read can raise a change notification the
                // first time.
                if (_name == null)
                    this.Name = new K2Field();
                return _name;
            }
            set
            {
                // The property key "ContentTypeName" is also the key used in OnLoad and OnSave;
                // keep all three the same.
                base.OnNotifyPropertyChanged("ContentTypeName", ref _name, value);
            }
        }

        /// <summary>
        /// Unlike HistoryList, the identifier here is kept as free text and is not parsed as a
        /// Guid.
        /// </summary>
        private string _id;
        /// <summary>
        /// Provides a property to get or set ContentTypeID
        /// </summary>
        /// <value>The ContentTypeID</value>
        public string ID
        {
            get
            {
                // A null identifier reads back as an empty string and raises a change notification
                // through the setter.
                if (_id == null)
                    this.ID = string.Empty;
                return _id;
            }
            set
            {
                base.OnNotifyPropertyChanged("ContentTypeID", ref _id, value);
            }
        }

        private string _description;
        /// <summary>
        /// Provides a property to get or set ContentTypeDescription
        /// </summary>
        /// <value>The ContentTypeDescription</value>
        public string Description
        {
            get
            {
                if (_description == null)
                    this.Description = string.Empty;
                return _description;
            }
            set
            {
                base.OnNotifyPropertyChanged("ContentTypeDescription", ref _description, value);
            }
        }

        private bool _createNew;
        /// <summary>
        /// Provides a property to get or set ContentTypeCreateNew
        /// </summary>
        /// <value>The ContentTypeCreateNew</value>
        public bool CreateNew
        {
            get
            {
                return _createNew;
            }
            set
            {
                base.OnNotifyPropertyChanged("ContentTypeCreateNew", ref _createNew, value);
            }
        }

        /// <summary>
        /// Provides a object for ContentType
        /// </summary>
        public ContentType()
            : base()
        {
            // Every field is assigned through its setter, so each raises a change notification
            // during construction.
            this.Name = new K2Field();
            this.ID = string.Empty;
            this.Description = string.Empty;
            this.CreateNew = false;
        }

        /// <summary>
        /// Provides a object for ContentType
        /// </summary>
        /// <param name="Parent">Parent object of the PersistableContainerObject</param>
        public ContentType(PersistableContainerObject Parent)
            : this()
        {
            // Set after this() runs, so the default values are already in place when the parent is
            // attached.
            base.Container = Parent;
        }

        /// <summary>
        /// Loads the specified ISerializationInfo.
        /// </summary>
        /// <param name="content">The ISerializationInfo.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Any property missing from the stored content keeps the value the constructor gave
            // it.
            if (content.HasProperty("ContentTypeName"))
                this.Name = (K2Field)content.GetPropertyAsPersistableObject("ContentTypeName");
            if (content.HasProperty("ContentTypeID"))
                this.ID = content.GetPropertyAsString("ContentTypeID");
            if (content.HasProperty("ContentTypeDescription"))
                this.Description = content.GetPropertyAsString("ContentTypeDescription");
            if (content.HasProperty("ContentTypeCreateNew"))
                this.CreateNew = content.GetPropertyAsBoolean("ContentTypeCreateNew");
        }

        /// <summary>
        /// Saves the specified ISerializationInfo.
        /// </summary>
        /// <param name="content">The ISerializationInfo.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(this._name))
                content.SetProperty("ContentTypeName", (PersistableObject)this._name);
            if (!string.IsNullOrEmpty(this._id))
                content.SetProperty("ContentTypeID", this._id.ToString());
            if (!string.IsNullOrEmpty(this._description))
                content.SetProperty("ContentTypeDescription", this._description);
            // Only true is written; on load a missing flag leaves the default false.
            if (this._createNew)
                content.SetProperty("ContentTypeCreateNew", this._createNew);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Cloned instance of ContentType</returns>
        public override T Clone<T>()
        {
            ContentType clone = base.Clone<ContentType>();
            // The name is copied with Clone so the copy does not share a K2Field instance with
            // this object.
            if (!K2Field.IsNullOrEmpty(this._name))
                clone.Name = this._name.Clone<K2Field>();
            if (!string.IsNullOrEmpty(this._id))
                clone.ID = this._id;
            if (!string.IsNullOrEmpty(this._description))
                clone.Description = this._description;
            // A false flag is not copied, so the clone keeps whatever value base.Clone gave it.
            if (this._createNew)
                clone.CreateNew = this._createNew;
            return clone as T;
        }

        /// <summary>
        /// Dispose object.
        /// </summary>
        /// <param name="disposing">Specifies whether called from Dispose or Finalizer</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_name != null)
                    _name.Dispose();
            }
            // Cleared even when called from the finalizer; a later read of Name would create a new
            // field.
            _name = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the XML.
        /// </summary>
        /// <returns>Returns the XML in string format</returns>
        public string GetXML()
        {
            StringWriter sWriter = new StringWriter();
            XmlTextWriter xWriter = new XmlTextWriter(sWriter);

            // Produces one element with no XML declaration, for example
            // <ContentType><Name>…</Name><ID>…</ID><Description></Description><CreateNew>False</CreateNew></ContentType>.
            xWriter.WriteStartElement("ContentType");
            xWriter.WriteStartElement("Name");
            // Reads the property rather than the field, so a null name becomes a new K2Field
            // instead of failing here.
            xWriter.WriteValue(((K2FieldPart)this.Name).DesignTimeValue);
            xWriter.WriteEndElement();
            xWriter.WriteStartElement("ID");
            // Reads the property, so a null identifier is written as an empty element.
            xWriter.WriteValue(this.ID.ToString());
            xWriter.WriteEndElement();
            xWriter.WriteStartElement("Description");
            xWriter.WriteValue(this.Description);
            xWriter.WriteEndElement();
            xWriter.WriteStartElement("CreateNew");
            // bool.ToString gives "True" or "False", not the lower-case XML boolean form.
            xWriter.WriteValue(this.CreateNew.ToString());
            xWriter.WriteEndElement();
            xWriter.WriteEndElement();

            return sWriter.ToString();
        }

        /// <summary>
        /// Returns null; this object has no contained children to list.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
