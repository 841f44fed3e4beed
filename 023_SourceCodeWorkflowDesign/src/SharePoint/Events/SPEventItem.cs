/*
 * Holds the settings of one SharePoint event binding for a property wizard: source type, site,
 * list, folder, content type, chosen events, folio and metadata. Each field is persisted in OnSave
 * and OnLoad, copied by Clone and released by Dispose, all keyed on the same property names, so a
 * new field has to be handled in all four. Reference-type properties are created lazily on first
 * read. GetXML flattens the current state into an XML string, expanding the site and folio parts
 * through GetSiteDefinition and GetFolioPartsText.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.SharePoint.WebServices;
using SourceCode.Workflow.Design.SharePoint;

using Xml = System.Xml;
using System.Collections;
using SourceCode.Workflow.ItemReferences.SmartObjectItem.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Events
{
    public class SPEventItem : PersistableContainerObject
    {
        #region Fields

        /// <summary>The type of sharepoint event</summary>
        private K2SPObjectType _eventSourceType;
        /// <summary>
        /// Has no lazy default. An instance made with the parameterless constructor keeps the
        /// enum's zero value until OnLoad or the setter changes it, while the parenting constructor
        /// sets Item.
        /// </summary>
        public K2SPObjectType EventSourceType
        {
            get
            {
                return _eventSourceType;
            }
            set { OnNotifyPropertyChanged("EventSourceType", ref this._eventSourceType, value); }
        }

        /// <summary>The sharepoint site. Displyed when SourceType is a list or item</summary>
        private K2Field _siteURL;
        public K2Field SiteURL
        {
            get
            {
                if (_siteURL == null)
                {
                    // The empty field is created through the setter rather than the backing field,
                    // so the first read routes the new K2Field through OnNotifyPropertyChanged;
                    // the field receives this item as its parent. The other lazy getters below
                    // follow the same pattern.
                    SiteURL = new K2Field(this);
                }
                return _siteURL;
            }
            set { OnNotifyPropertyChanged("SiteURL", ref this._siteURL, value); }
        }

        /// <summary>The sharepoint list. Displyed when SourceType is a list or item</summary>
        private K2Field _list;
        public K2Field List
        {
            get
            {
                if (_list == null)
                {
                    List = new K2Field(this);
                }
                return _list;
            }
            set { OnNotifyPropertyChanged("List", ref this._list, value); }
        }

        /// <summary>
        /// Specifies the folder url component of the upload events.
        /// </summary>
        private string _folderURL;
        public string FolderURL
        {
            get
            {
                if (_folderURL == null)
                {
                    // Stores an empty string instead of null, so readers never see null. OnSave
                    // and Clone still skip it because it is empty.
                    FolderURL = "";
                }
                return _folderURL;
            }
            set { OnNotifyPropertyChanged("FolderURL", ref this._folderURL, value); }
        }

        /// <summary>The sharepoint content type. Displyed when SourceType is an item</summary>
        private K2Field _contentType;
        public K2Field ContentType
        {
            get
            {
                if (_contentType == null)
                {
                    ContentType = new K2Field(this);
                }
                return _contentType;
            }
            set { OnNotifyPropertyChanged("ContentType", ref this._contentType, value); }
        }

        /// <summary>the selected event types. Displyed when EventSourceType is a list or item</summary>
        private string _selectedEvents;
        public string SelectedEvents
        {
            get
            {
                if (_selectedEvents == null)
                {
                    SelectedEvents = "";
                }
                return _selectedEvents;
            }
            set { OnNotifyPropertyChanged("SelectedEvents", ref this._selectedEvents, value); }
        }


        /// <summary>The concatenated folio.  Constructed from _listValues fields. COnatins all fields</summary>
        private K2Field _folio;
        public K2Field Folio
        {
            get
            {
                if (_folio == null)
                {
                    Folio = new K2Field(this);
                }
                return _folio;
            }
            set { OnNotifyPropertyChanged("Folio", ref this._folio, value); }
        }

        /// <summary>When event Type is AddUpdate/CheckIN we can specify the exact metadata fields rather than would could just be blank fields</summary>
        private K2Field _metaData;
        public K2Field MetaData
        {
            get
            {
                if (_metaData == null)
                {
                    MetaData = new K2Field(this);
                }
                return _metaData;
            }
            set { OnNotifyPropertyChanged("MetaData", ref this._metaData, value); }
        }

        /// <summary>This indicates whether the CALRELIO generated metadata xml should be used or whether we should use user defined metadata xml</summary>
        private bool _useCustomMetaDataXML;
        /// <summary>
        /// Defaults to false. It is always saved and cloned, but GetXML does not write it.
        /// </summary>
        public bool UseCustomMetaDataXML {
            get { return _useCustomMetaDataXML; }
            set { OnNotifyPropertyChanged("UseCustomMetaDataXML", ref _useCustomMetaDataXML, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Only here for deserialization
        /// </summary>
        public SPEventItem() { }
        /// <summary>
        /// Normal constructor used for initialising the object used in the wizard.
        /// </summary>
        /// <param name="Parent"></param>
        public SPEventItem(PersistableContainerObject Parent)
            : this()
        {
            this.Container = Parent;
            // Applies the default source type only on this path, after the parent has been
            // attached.
            InitializeFields();
        }

        #endregion

        #region Base class Overrides

        /// <summary>
        /// Each value is read only when present, so a document saved without it leaves the lazy
        /// default in place. Values are assigned through the setters, so loaded values also pass
        /// through OnNotifyPropertyChanged.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("EventSourceType"))
                this.EventSourceType = (K2SPObjectType)content.GetPropertyAsEnum("EventSourceType", typeof(K2SPObjectType));

            if (content.HasProperty("SiteURL"))
                this.SiteURL = (K2Field)content.GetPropertyAsPersistableObject("SiteURL");
            if (content.HasProperty("List"))
                this.List = (K2Field)content.GetPropertyAsPersistableObject("List");
            if (content.HasProperty("FolderURL"))
                this.FolderURL = content.GetPropertyAsString("FolderURL");
            if (content.HasProperty("ContentType"))
                this.ContentType = (K2Field)content.GetPropertyAsPersistableObject("ContentType");
            if (content.HasProperty("SelectedEvents"))
                this.SelectedEvents = content.GetPropertyAsString("SelectedEvents");
            if (content.HasProperty("Folio"))
                this.Folio = (K2Field)content.GetPropertyAsPersistableObject("Folio");
            if (content.HasProperty("MetaData"))
                this.MetaData = (K2Field)content.GetPropertyAsPersistableObject("MetaData");
            if (content.HasProperty("UseCustomMetaDataXML"))
                this.UseCustomMetaDataXML = content.GetPropertyAsBoolean("UseCustomMetaDataXML");
        }

        /// <summary>
        /// EventSourceType and UseCustomMetaDataXML are always written. Every other field is
        /// written only when it is not null or empty, which pairs with the HasProperty checks in
        /// OnLoad. Backing fields are read directly, so saving does not create the lazy defaults.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("EventSourceType", _eventSourceType);
            if (!K2Field.IsNullOrEmpty(_siteURL))
                content.SetProperty("SiteURL", _siteURL);
            if (!K2Field.IsNullOrEmpty(_list))
                content.SetProperty("List", _list);
            if (!string.IsNullOrEmpty(_folderURL))
                content.SetProperty("FolderURL", this._folderURL);
            if (!K2Field.IsNullOrEmpty(_contentType))
                content.SetProperty("ContentType", _contentType);

            if (!string.IsNullOrEmpty(_selectedEvents))
                content.SetProperty("SelectedEvents", _selectedEvents);
            if (!K2Field.IsNullOrEmpty(_folio))
                content.SetProperty("Folio", _folio);
            if (!K2Field.IsNullOrEmpty(_metaData))
                content.SetProperty("MetaData", _metaData);
            content.SetProperty("UseCustomMetaDataXML", this._useCustomMetaDataXML);

        }

        /// <summary>
        /// Each K2Field is copied with its own Clone so the copy shares no field objects with this
        /// item, while strings are assigned directly. Empty fields are skipped and are recreated
        /// lazily on the copy. The result is converted with as, so a T that SPEventItem cannot
        /// convert to yields null.
        /// </summary>
        public override T Clone<T>()
        {
            SPEventItem newItem = base.Clone<SPEventItem>();
            newItem.EventSourceType = _eventSourceType;
            if (!K2Field.IsNullOrEmpty(_siteURL))
                newItem.SiteURL = _siteURL.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_list))
                newItem.List = _list.Clone<K2Field>();
            if (!string.IsNullOrEmpty(_folderURL))
                newItem.FolderURL = _folderURL;
            if (!K2Field.IsNullOrEmpty(_contentType))
                newItem.ContentType = _contentType.Clone<K2Field>();

            if (!string.IsNullOrEmpty(_selectedEvents))
                newItem.SelectedEvents = _selectedEvents;
            if (!K2Field.IsNullOrEmpty(_folio))
                newItem.Folio = _folio.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_metaData))
                newItem.MetaData = _metaData.Clone<K2Field>();
            newItem.UseCustomMetaDataXML = this._useCustomMetaDataXML; ;

            return newItem as T;
        }

        /// <summary>
        /// The K2Field children are disposed only on the disposing path, but every reference,
        /// strings included, is cleared in both cases. A later read of a property would create a
        /// fresh default through its lazy getter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._siteURL != null)
                    this._siteURL.Dispose();
                if (this._list != null)
                    this._list.Dispose();
                if (this._contentType != null)
                    this._contentType.Dispose();
                if (this._folio != null)
                    this._folio.Dispose();
                if (this._metaData != null)
                    this._metaData.Dispose();
            }
            _siteURL = null;
            _list = null;
            _contentType = null;
            _folio = null;
            _metaData = null;
            _folderURL = null;
            _selectedEvents = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null, so this item reports no contained child collection to the base class.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }
        #endregion

        #region Helper methods

        private void InitializeFields()
        {
            // Sets the backing field directly, so construction raises no change notification.
            _eventSourceType = K2SPObjectType.Item;
        }

        /// <summary>
        /// Writes the elements in a fixed order (EventSourceType, SiteURL, List, ContentType,
        /// Events, Folio, MetaData) inside one SPEventItem root. A null field produces an empty
        /// element rather than leaving it out, so every element is present. FolderURL and
        /// UseCustomMetaDataXML are not written. Because WriteStartDocument is never called, the
        /// returned string has no XML declaration. Example: an Item source with nothing else set
        /// gives EventSourceType containing Item, followed by six empty elements.
        /// </summary>
        public string GetXML()
        {
            XmlTextWriter xtw = null;
            System.IO.StringWriter sw = null;

            sw = new System.IO.StringWriter();
            xtw = new XmlTextWriter(sw);

            xtw.WriteStartElement("SPEventItem");

            xtw.WriteStartElement("EventSourceType");
            xtw.WriteValue(_eventSourceType.ToString());
            xtw.WriteEndElement();

            xtw.WriteStartElement("SiteURL");
            if (_siteURL != null)
            {
                // The site is not written as its plain design-time value. GetSiteDefinition turns
                // artifact-library parts into placeholders that the server can resolve.
                xtw.WriteValue(GetSiteDefinition());
            }
            xtw.WriteEndElement();

            xtw.WriteStartElement("List");
            if (_list != null)
            {
                xtw.WriteValue(_list.DesignTimeValue);
            }

            xtw.WriteEndElement();///List

            xtw.WriteStartElement("ContentType");
            if (_contentType != null)
            {
                xtw.WriteValue(_contentType.DesignTimeValue);
            }
            xtw.WriteEndElement();///ContentType

            xtw.WriteStartElement("Events");
            if (_selectedEvents != null)
            {
                xtw.WriteValue(_selectedEvents);
            }
            xtw.WriteEndElement(); //Events

            xtw.WriteStartElement("Folio");
            // Reads Folio through its property, so calling GetXML creates an empty Folio if none
            // existed. An empty folio text leaves the element empty.
            string folioText = GetFolioPartsText();
            if (!string.IsNullOrEmpty(folioText))
            {
                xtw.WriteValue(folioText);
            }
            xtw.WriteEndElement(); //Folio

            xtw.WriteStartElement("MetaData");
            if (_metaData != null)
            {
                // Written as CDATA, so metadata that is itself XML stays as text instead of being
                // escaped.
                xtw.WriteCData(_metaData.DesignTimeValue);
            }
            xtw.WriteEndElement(); //MetaData

            xtw.WriteEndElement(); //SPEventItem

            return sw.ToString();
        }
        /// <summary>
        /// Concatenates the Site parts in a format we can use on the server
        /// </summary>
        /// <returns></returns>

        private string GetSiteDefinition()
        {
            // Any exception while walking the parts falls back to the whole field's
            // DesignTimeValue as text.
            try
            {
                string returnText = "";
                // Concatenates the parts in order. Artifact-library parts become a placeholder
                // token holding their FieldName, and every other part adds its DesignTimeValue.
                // Example: an artifact part named Site followed by a text part /sub gives
                // {ArtifactLibraryFieldPart:SharePointSite:Site}/sub.
                foreach (K2FieldPart part in SiteURL.Parts)
                {
                    if (part is ArtifactLibraryFieldPart)
                    {
                        ///Format {ArtifactLibraryFieldPart:SharePointSite:U T}
                        string fieldName = (part as ArtifactLibraryFieldPart).FieldName;

                        returnText += "{ArtifactLibraryFieldPart:SharePointSite:" + fieldName + "}";
                    }
                    else
                    {
                        returnText += part.DesignTimeValue;
                    }
                }
                return returnText;
            }
            catch
            {
                ///Just set the text;
                return SiteURL.DesignTimeValue.ToString();
            }
        }

        private string GetFolioPartsText()
        {
            string folioParts = "";
            // Every part is followed by a pipe, including a part that matches none of the four
            // type checks, which adds only the separator. Example: a ValueTypePart "Order " and a
            // DataFieldPart named ID give "Order |[DataField:ID]|". A folio with no parts gives an
            // empty string.
            foreach (K2FieldPart part in Folio.Parts)
            {
                if (part is ValueTypePart)
                {
                    folioParts += part.Text;
                }
                if (part is XmlFieldPart)
                {
                    XmlFieldPart xmlField = (XmlFieldPart)part;
                    folioParts += "[XmlField:" + xmlField.XmlFieldName + ":" + xmlField.XPath + "]";
                }
                if (part is DataFieldPart)
                {
                    folioParts += "[DataField:" + (part as DataFieldPart).DataFieldName + "]";
                }
                if(part is WorkflowContextFieldPart)
                {
                    folioParts += "[WorkflowContext:" + (part as WorkflowContextFieldPart).ContextXPath + "]";
                }
                folioParts += "|";
            }
            return folioParts;
        }
        #endregion

    }
}
