using System;
using System.Globalization;
using System.Xml;


namespace SourceCode.Forms.Authoring.Filters
{
    /// <summary>
    /// Represents a sort instruction.
    /// </summary>
    public class Sorter : BaseObject
    {
        #region Constants

        /// <summary>
        /// Element names for the collection and its items. Changing them breaks reading of saved
        /// sort lists.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Sorters";
        internal const string ITEM_NODE_NAME = "Sorter";

        #endregion Constants

        #region Fields

        SortDirection _direction;
        string _sourceID;
        string _sourceName;
        PropertyExpressionSourceType _sourceType;
        ResourceStringsCollection _resourceStrings;

        #endregion Fields

        #region Construction

        internal Sorter()
            : base()
        {
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Gets or sets the sort direction to use.
        /// </summary>
        public SortDirection Direction
        {
            get { return _direction; }
            set { OnNotifyPropertyChanged("Direction", ref _direction, value); }
        }

        /// <summary>
        /// Gets or sets the ID of the property used by the sorter.
        /// </summary>
        /// <value>The source ID.</value>
        public string SourceID
        {
            get { return _sourceID; }
            set { OnNotifyPropertyChanged("SourceID", ref _sourceID, value); }
        }

        /// <summary>
        /// Gets or sets the name of the property used by the sorter.
        /// </summary>
        /// <value>The source name.</value>
        public string SourceName
        {
            get { return _sourceName; }
            set { OnNotifyPropertyChanged("SourceName", ref _sourceName, value); }
        }

        /// <summary>
        /// Gets or sets the display name of the property used by the sorter.
        /// </summary>
        /// <value>The source display name.</value>
        public string SourceDisplayName
        {
            // The display name is stored per current UI culture. Reading under another culture may
            // return a different value or none.
            get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"]; }
            set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"] = value; }
        }

        /// <summary>
        /// Gets or sets a value specifying the source type of the property used by the sorter.
        /// </summary>
        /// <value>The type of the source.</value>
        public PropertyExpressionSourceType SourceType
        {
            get { return _sourceType; }
            set { OnNotifyPropertyChanged("SourceType", ref _sourceType, value); }
        }

        /// <summary>
        /// Gets the localized strings for the label.
        /// </summary>
        /// <value>The localized strings.</value>
        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                // Access after disposal throws rather than quietly recreating the collection.
                if (IsDisposed)
                    throw new System.ObjectDisposedException(this.GetType().FullName);

                if (_resourceStrings == null)
                    _resourceStrings = new ResourceStringsCollection(this);
                return _resourceStrings;
            }
        }

        #endregion Properties

        #region BaseObject Members

        /// <summary>
        /// Gets the logical children of this object.
        /// </summary>
        /// <value>The logical children of this object.</value>
        /// <remarks>This property returns the list that reflects the logical tree.</remarks>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        /// <summary>
        /// Releases all resources used.
        /// </summary>
        /// <param name="disposing">Indicates are there any managed resources to dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                _sourceID = null;
                _sourceName = null;
                // The collection is dropped without being disposed.
                _resourceStrings = null;
            }

            base.Dispose(disposing);
        }

        #endregion BaseObject Members

        #region Methods

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "Direction":
                            SortDirection direction;
                            // An unrecognized direction is ignored and the current direction is
                            // kept.
                            if (EnumParser<SortDirection>.TryParse(reader.Value, true, out direction))
                                Direction = direction;
                            break;

                        case "SourceID":
                            SourceID = reader.Value;
                            break;

                        case "SourceName":
                            SourceName = reader.Value;
                            break;

                        case "SourceDisplayName":
                            // The attribute is stored only under the current UI culture, so
                            // loading under another culture files it there.
                            SourceDisplayName = reader.Value;
                            break;

                        case "SourceType":
                            // Unlike Direction, an invalid source type throws from Parse and
                            // aborts the load.
                            SourceType = EnumParser<PropertyExpressionSourceType>.Parse(reader.Value, true);
                            break;

                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // The name is needed after ReadStartElement to find the matching end tag.
            var name = reader.Name; // Store the element name, due to ReadStartElement()
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Child content is skipped; all sorter data lives in attributes.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
            {
                reader.Skip();
            }
            reader.ReadEndElement();//Sorter
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().FullName);

            // SourceType and Direction are always written. The string values are written only when
            // non-empty.
            writer.WriteAttributeString("SourceType", this._sourceType.ToString());
            if (!string.IsNullOrEmpty(this._sourceID))
                writer.WriteAttributeString("SourceID", this._sourceID);
            if (!string.IsNullOrEmpty(this._sourceName))
                writer.WriteAttributeString("SourceName", this._sourceName);
            // Only the current culture's display name is written; other cultures are lost on save.
            if (!string.IsNullOrEmpty(this.SourceDisplayName))
                writer.WriteAttributeString("SourceDisplayName", this.SourceDisplayName);

            writer.WriteAttributeString("Direction", this._direction.ToString());

            base.WriteXmlAttributes(writer);
        }

        private void UpdateGuids()
        {
            Guid id;
            // An id that is not a GUID is left as is.
            if (!string.IsNullOrEmpty(_sourceID) && GuidHelper.TryParse(_sourceID, out id))
            {
                BaseObject instance = null;

                switch (_sourceType)
                {
                    // Only ViewField sources are remapped. Other source types keep the original id.
                    case PropertyExpressionSourceType.ViewField:
                        instance = base.GetClonedInstance<Field>(id);
                        break;
                }

                if (null != instance)
                {
                    // Points the sorter at the cloned field so it does not refer back to the
                    // original.
                    _sourceID = instance.Guid.ToString();
                }
            }
        }

        internal override void UpdateClonedGuids()
        {
            this.UpdateGuids();
        }

        /// <summary>
        /// Creates a copy of the current <see cref="Sorter"/>.
        /// </summary>
        /// <typeparam name="T"><see cref="Sorter"/> or a descedant type</typeparam>
        /// <returns>A copy of the current <see cref="Sorter"/>.</returns>
        public override T Clone<T>()
        {
            var sorter = base.Clone<Sorter>();

            sorter._direction = this._direction;
            sorter._sourceID = this._sourceID;
            sorter._sourceName = this._sourceName;
            sorter._sourceType = this._sourceType;

            if (this._resourceStrings != null)
            {
                // The copy is cleared before the per-culture entries are cloned into it, so no
                // entries are shared.
                sorter.ResourceStrings.Clear();

                foreach (SourceCode.Framework.PersistableObjectDictionaryEntry entry in this._resourceStrings)
                {
                    var resource = (ResourceStrings)entry.Value;
                    sorter.ResourceStrings.Add(resource.Culture, resource.Clone<ResourceStrings>());
                }
            }

            // Remaps straight away, so the cloned sorter targets any already-cloned field.
            sorter.UpdateGuids();

            return sorter as T;
        }
        #endregion Methods
    }
}
