using System;
using System.IO;
using System.Xml;
using SourceCode.Framework;
using System.Collections;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// Provides a object to encapsulate HistoryListTitle
    /// </summary>
    public class HistoryList : PersistableContainerObject
    {
        /// <summary>
        /// Starts null; the Title getter and the constructor both replace null with a new K2Field.
        /// </summary>
        private K2Field _title = null;
        /// <summary>
        /// Provides a property to get or set HistoryListTitle
        /// </summary>
        /// <value>The HistoryListTitle</value>
        public K2Field Title
        {
            get
            {
                // Goes through the setter, so even a read can raise a change notification the
                // first time.
                if (_title == null)
                    this.Title = new K2Field();
                return _title;
            }
            set
            {
                // The property key "HistoryListTitle" is also the key used in OnLoad and OnSave;
                // keep all three the same.
                base.OnNotifyPropertyChanged("HistoryListTitle", ref _title, value);
            }
        }

        private Guid _id;
        /// <summary>
        /// Provides a property to get or set HistoryListID
        /// </summary>
        /// <value>The HistoryListID</value>
        public Guid ID
        {
            get
            {
                return _id;
            }
            set
            {
                base.OnNotifyPropertyChanged("HistoryListID", ref _id, value);
            }
        }

        private string _description;
        /// <summary>
        /// Provides a property to get or set HistoryListDescription
        /// </summary>
        /// <value>The HistoryListDescription</value>
        public string Description
        {
            get
            {
                // Goes through the setter, so the first read of a null description raises a change
                // notification.
                if (_description == null)
                    this.Description = string.Empty;
                return _description;
            }
            set
            {
                base.OnNotifyPropertyChanged("HistoryListDescription", ref _description, value);
            }
        }

        private bool _createNew;
        /// <summary>
        /// Provides a property to get or set HistoryListCreateNew
        /// </summary>
        /// <value>The HistoryListCreateNew</value>
        public bool CreateNew
        {
            get
            {
                return _createNew;
            }
            set
            {
                base.OnNotifyPropertyChanged("HistoryListCreateNew", ref _createNew, value);
            }
        }

        /// <summary>
        /// Provides a object for HistoryList
        /// </summary>
        public HistoryList()
            : base()
        {
            // Every field is assigned through its setter, so each raises a change notification
            // during construction.
            this.Title = new K2Field();
            this.ID = Guid.Empty;
            this.Description = string.Empty;
            this.CreateNew = false;
        }

        /// <summary>
        /// Provides a object for HistoryList
        /// </summary>
        /// <param name="Parent">Parent object of the PersistableContainerObject</param>
        public HistoryList(PersistableContainerObject Parent)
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
            if (content.HasProperty("HistoryListTitle"))
                this.Title = (K2Field)content.GetPropertyAsPersistableObject("HistoryListTitle");
            if (content.HasProperty("HistoryListID"))
                this.ID = new Guid(content.GetPropertyAsString("HistoryListID"));
            if (content.HasProperty("HistoryListDescription"))
                this.Description = content.GetPropertyAsString("HistoryListDescription");
            if (content.HasProperty("HistoryListCreateNew"))
                this.CreateNew = content.GetPropertyAsBoolean("HistoryListCreateNew");
        }

        /// <summary>
        /// Saves the specified ISerializationInfo.
        /// </summary>
        /// <param name="content">The ISerializationInfo.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!K2Field.IsNullOrEmpty(this._title))
                content.SetProperty("HistoryListTitle", (PersistableObject)this._title);
            // A Guid's text is never empty, so the ID is always saved.
            if (!string.IsNullOrEmpty(this._id.ToString()))
                content.SetProperty("HistoryListID", this._id.ToString());
            if (!string.IsNullOrEmpty(this._description))
                content.SetProperty("HistoryListDescription", this._description);
            // Only true is written; on load a missing flag leaves the default false.
            if (this._createNew)
                content.SetProperty("HistoryListCreateNew", this._createNew);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Cloned instance of HistoryList</returns>
        public override T Clone<T>()
        {
            HistoryList clone = base.Clone<HistoryList>();
            // The title is copied with Clone so the copy does not share a K2Field instance with
            // this object.
            if (!K2Field.IsNullOrEmpty(this._title))
                clone.Title = this._title.Clone<K2Field>();
            if (!string.IsNullOrEmpty(this._id.ToString()))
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
                if (_title != null)
                    _title.Dispose();
            }
            // Cleared even when called from the finalizer; a later read of Title would create a
            // new field.
            _title = null;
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
            // <HistoryList><Title>…</Title><ID>…</ID><Description></Description><CreateNew>False</CreateNew></HistoryList>.
            xWriter.WriteStartElement("HistoryList");
            xWriter.WriteStartElement("Title");
            // Reads the property rather than the field, so a null title becomes a new K2Field
            // instead of failing here.
            xWriter.WriteValue(((K2FieldPart)this.Title).DesignTimeValue);
            xWriter.WriteEndElement();
            xWriter.WriteStartElement("ID");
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
