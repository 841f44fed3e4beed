/*
 * Leaf expression that points at a value held elsewhere in a form definition. It records a source
 * kind, the source's ID and name, an optional path, and GUIDs for the instance, subform and
 * subform instance involved. The strings and GUIDs are kept in fields that raise change
 * notifications, while the two display names live in a resource string collection keyed by the
 * current UI culture. ReadXml and WriteXml map these values to attributes of one element and
 * ignore child content. Cloning copies everything and then remaps each GUID reference to the
 * matching cloned object, and UpdateClonedGuids does the same on demand.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Utilities;

namespace SourceCode.Forms.Authoring.Filters
{
    [Serializable]
    [DebuggerDisplay("{SourceType} {SourceID}")]
    public class PropertyExpression : Expression, ISource<PropertyExpressionSourceType>
    {
        #region Fields

        /// <summary>
        /// Defaults to Item, and ReadXml overwrites it with the name of the element being read.
        /// </summary>
        private string _nodeName = "Item";
        /// <summary>
        /// Holds either a GUID string naming the source object, which UpdateGuids can remap, or
        /// another identifier, which it leaves alone.
        /// </summary>
        private string _sourceID;
        private string _sourceName;
        private PropertyExpressionSourceType _sourceType;
        /// <summary>
        /// For ControlProperty sources this holds a control GUID as text and is remapped on clone.
        /// For other source types it is kept exactly as written.
        /// </summary>
        private string _sourcePath;
        private string _sourcePathName;
        private Guid _sourceInstanceGuid;
        private Guid _sourceSubFormGuid;
        private Guid _sourceSubFormInstanceGuid;
        /// <summary>
        /// Created lazily by the ResourceStrings property and owned by this instance. It holds the
        /// culture-specific display names.
        /// </summary>
        private ResourceStringsCollection _resourceStrings;

        #endregion

        #region Constructors

        public PropertyExpression()
            : base()
        {
        }

        /// <summary>
        /// Forwards to the main constructor in that constructor's argument order, leaving the name
        /// and display name null.
        /// </summary>
        public PropertyExpression(PropertyExpressionSourceType sourceType, string sourceID, ExpressionType expressionType)
            : this(sourceType, expressionType, sourceID, null, null)
        {
        }

        /// <summary>
        /// Assigning SourceDisplayName here, even to null, goes through ResourceStrings and so
        /// creates that collection during construction.
        /// </summary>
        public PropertyExpression(PropertyExpressionSourceType sourceType, ExpressionType expressionType, string sourceID, string sourceName, string sourceDisplayName)
            : base(expressionType)
        {
            this.SourceID = sourceID;
            this.SourceType = sourceType;
            this.SourceName = sourceName;
            this.SourceDisplayName = sourceDisplayName;
        }

        #endregion

        #region Properties

        public string NodeName
        {
            get
            {
                return _nodeName;
            }
            set
            {
                OnNotifyPropertyChanged<string>("NodeName", ref _nodeName, value);
            }
        }

        public string SourceID
        {
            get
            {
                return _sourceID;
            }
            set
            {
                OnNotifyPropertyChanged<string>("SourceID", ref _sourceID, value);
            }
        }

        public string SourceName
        {
            get
            {
                return _sourceName;
            }
            set
            {
                OnNotifyPropertyChanged<string>("SourceName", ref _sourceName, value);
            }
        }

        /// <summary>
        /// Stored in the resource strings under the current thread's UI culture name rather than in
        /// a field, so the same call from threads with different UI cultures addresses different
        /// entries.
        /// </summary>
        public string SourceDisplayName
        {
            get
            {
                return this.ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourceDisplayName"];
            }
            set
            {
                this.ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourceDisplayName"] = value;
            }
        }

        public PropertyExpressionSourceType SourceType
        {
            get
            {
                return _sourceType;
            }
            set
            {
                OnNotifyPropertyChanged<PropertyExpressionSourceType>("SourceType", ref _sourceType, value);
            }
        }

        public string SourcePath
        {
            get
            {
                return _sourcePath;
            }
            set
            {
                OnNotifyPropertyChanged<string>("SourcePath", ref _sourcePath, value);
            }
        }

        public string SourcePathName
        {
            get
            {
                return _sourcePathName;
            }
            set
            {
                OnNotifyPropertyChanged<string>("SourcePathName", ref _sourcePathName, value);
            }
        }

        /// <summary>
        /// Uses the same culture-keyed storage as SourceDisplayName, under its own key.
        /// </summary>
        public string SourcePathDisplayName
        {
            get
            {
                return this.ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourcePathDisplayName"];
            }
            set
            {
                this.ResourceStrings[System.Threading.Thread.CurrentThread.CurrentUICulture.Name, "SourcePathDisplayName"] = value;
            }
        }

        public Guid SourceSubFormGuid
        {
            get
            {
                return _sourceSubFormGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SourceSubFormGuid", ref _sourceSubFormGuid, value);
            }
        }

        /// <summary>
        /// Guid.Empty means unset: WriteXml omits it and UpdateGuids does not look it up.
        /// </summary>
        public Guid SourceInstanceGuid
        {
            get
            {
                return _sourceInstanceGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SourceInstanceGuid", ref _sourceInstanceGuid, value);
            }
        }

        public Guid SourceSubFormInstanceGuid
        {
            get
            {
                return _sourceSubFormInstanceGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SourceSubFormInstanceGuid", ref _sourceSubFormInstanceGuid, value);
            }
        }

        /// <summary>
        /// Throws once disposed, because Dispose releases the collection. Otherwise it is created
        /// on first use, so display name access never meets a null collection.
        /// </summary>
        internal ResourceStringsCollection ResourceStrings
        {
            get
            {
                if (this.IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().FullName);
                }

                if (_resourceStrings == null)
                {
                    _resourceStrings = new ResourceStringsCollection(this);
                }

                return _resourceStrings;
            }
        }

        #endregion

        #region Methods

        #region Protected Methods

        /// <summary>
        /// Resource strings are disposed only on an explicit dispose, and every string field is
        /// cleared. The GUIDs and the source type are value types and keep their values.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!base.IsDisposed)
            {
                if (disposing && _resourceStrings != null)
                {
                    _resourceStrings.Dispose();
                }

                _nodeName = null;
                _sourceID = null;
                _sourceName = null;
                _sourcePath = null;
                _sourcePathName = null;
                _resourceStrings = null;
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Copies the current element's attributes into properties, keeps the element name as
        /// NodeName, and consumes the whole element, including any children, which it ignores.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Read while the reader is still on the element, before it moves to the attributes.
            this.NodeName = reader.Name;

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "SourceID":
                            this.SourceID = reader.Value;
                            break;
                        case "SourceName":
                            this.SourceName = reader.Value;
                            break;
                        case "SourceDisplayName":
                            this.SourceDisplayName = reader.Value;
                            break;
                        case "SourceType":
                            this.SourceType = EnumHelper.TryParsePropertyExpressionSourceType(reader.Value);
                            break;
                        case "SourcePath":
                            this.SourcePath = reader.Value;
                            break;
                        case "SourcePathName":
                            this.SourcePathName = reader.Value;
                            break;
                        case "SourcePathDisplayName":
                            this.SourcePathDisplayName = reader.Value;
                            break;
                        // The XML names end in ID while the properties end in Guid. A value that
                        // does not parse leaves the previous GUID in place.
                        case "SourceInstanceID":
                            Guid sourceInstanceID;
                            if (GuidHelper.TryParse(reader.Value, out sourceInstanceID))
                            {
                                this.SourceInstanceGuid = sourceInstanceID;
                            }
                            break;
                        case "SourceSubFormID":
                            Guid sourceSubFormID;
                            if (GuidHelper.TryParse(reader.Value, out sourceSubFormID))
                            {
                                this.SourceSubFormGuid = sourceSubFormID;
                            }
                            break;
                        case "SourceSubFormInstanceID":
                            Guid sourceSubFormInstanceID;
                            if (GuidHelper.TryParse(reader.Value, out sourceSubFormInstanceID))
                            {
                                this.SourceSubFormInstanceGuid = sourceSubFormInstanceID;
                            }
                            break;
                        // DataType carries the result type, and WriteXml writes it only when it is
                        // not Unknown.
                        case "DataType":
                            this.ExpressionType = EnumHelper.TryParseExpressionType(reader.Value);
                            break;
                        // Any attribute not listed, including those the base writes, is handed to
                        // the base reader.
                        default:
                            base.ReadXmlAttribute(reader);
                            break;
                    }
                } 
                while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // Kept so the loop below stops at this element's own end tag.
            string elementName = reader.Name;
            bool skip = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (skip)
            {
                return;
            }

            // Each Skip jumps over one whole child node, so any content in the element is
            // discarded and cannot change the expression.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                reader.Skip();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes only and never opens or closes an element, so an element must already
        /// be open in the writer.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (this.IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // SourceType is always written, even for the default value, so reading back always
            // sets it.
            writer.WriteAttributeString("SourceType", _sourceType.ToString());
            // SourceID and the three GUIDs are written only when SourceID is non-empty; with an
            // empty ID none of them appear.
            if (!string.IsNullOrEmpty(_sourceID))
            {
                if (this.SourceSubFormGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceSubFormID", this.SourceSubFormGuid.ToString());
                }

                if (this.SourceInstanceGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceInstanceID", this.SourceInstanceGuid.ToString());
                }

                if (this.SourceSubFormInstanceGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceSubFormInstanceID", this.SourceSubFormInstanceGuid.ToString());
                }

                writer.WriteAttributeString("SourceID", _sourceID);
            }

            if (!string.IsNullOrEmpty(_sourceName))
            {
                writer.WriteAttributeString("SourceName", _sourceName);
            }

            // Display names are read through the current UI culture, so only that culture's entry
            // is written.
            if (!string.IsNullOrEmpty(this.SourceDisplayName))
            {
                writer.WriteAttributeString("SourceDisplayName", this.SourceDisplayName);
            }

            if (!string.IsNullOrEmpty(_sourcePath))
            {
                writer.WriteAttributeString("SourcePath", _sourcePath);
            }

            if (!string.IsNullOrEmpty(_sourcePathName))
            {
                writer.WriteAttributeString("SourcePathName", _sourcePathName);
            }

            if (!string.IsNullOrEmpty(this.SourcePathDisplayName))
            {
                writer.WriteAttributeString("SourcePathDisplayName", this.SourcePathDisplayName);
            }

            // Unknown counts as no type and produces no DataType attribute.
            if (this.ExpressionType != ExpressionType.Unknown)
            {
                writer.WriteAttributeString("DataType", this.ExpressionType.ToString());
            }

            base.WriteXmlAttributes(writer);
        }

        /// <summary>
        /// Replaces each GUID reference with the GUID of the object that GetClonedInstance returns
        /// for it. A reference with no match keeps its old value.
        /// </summary>
        private void UpdateGuids()
        {
            Guid tmpGuid;
            BaseObject clonedInstance;

            // Only a SourceID that parses as a GUID is looked up, with a lookup type chosen by the
            // source kind. Kinds not in the switch, such as ControlProperty, leave the ID
            // unchanged.
            if (!string.IsNullOrEmpty(_sourceID) && GuidHelper.TryParse(_sourceID, out tmpGuid))
            {
                clonedInstance = null;
                switch (_sourceType)
                {
                    case PropertyExpressionSourceType.ViewField:
                        clonedInstance = GetClonedInstance<Field>(tmpGuid);
                        break;
                    case PropertyExpressionSourceType.Control:
                        clonedInstance = GetClonedInstance<Control>(tmpGuid);
                        break;
                    case PropertyExpressionSourceType.Expression:
                        clonedInstance = GetClonedInstance<ControlExpression>(tmpGuid);
                        break;
                    case PropertyExpressionSourceType.ViewParameter:
                        clonedInstance = GetClonedInstance<ViewParameter>(tmpGuid);
                        break;
                    case PropertyExpressionSourceType.FormParameter:
                        clonedInstance = GetClonedInstance<FormParameter>(tmpGuid);
                        break;
                    case PropertyExpressionSourceType.Form:
                        clonedInstance = GetClonedInstance<Form>(tmpGuid);

                        if (clonedInstance == null)
                        {
                            // We persist form properties as Control instances, need to cater for that
                            clonedInstance = GetClonedInstance<Control>(tmpGuid);
                        }
                        break;
                    case PropertyExpressionSourceType.View:
                        clonedInstance = GetClonedInstance<View>(tmpGuid);

                        if (clonedInstance == null)
                        {
                            // We persist view properties as Control instances, need to cater for that
                            clonedInstance = GetClonedInstance<Control>(tmpGuid);
                        }
                        break;
                }
                if (clonedInstance != null)
                {
                    _sourceID = clonedInstance.Guid.ToString();
                }

            }

            // The path is remapped only for ControlProperty sources. For example, a path holding
            // an original control's GUID becomes the GUID of that control's clone.
            if (GuidHelper.TryParse(_sourcePath, out tmpGuid) &&
                _sourceType == PropertyExpressionSourceType.ControlProperty)
            {
                clonedInstance = GetClonedInstance<Control>(new Guid(_sourcePath));
                if (clonedInstance != null)
                {
                    _sourcePath = clonedInstance.Guid.ToString();
                }
            }

            // The subform GUID is looked up as an Eventing.DefinitionReference, while both
            // instance GUIDs are looked up as controls.
            if (_sourceSubFormGuid != Guid.Empty)
            {
                Eventing.DefinitionReference subFormRef = base.GetClonedInstance<Eventing.DefinitionReference>(_sourceSubFormGuid);
                if (subFormRef != null)
                {
                    _sourceSubFormGuid = subFormRef.Guid;
                }
            }

            if (_sourceInstanceGuid != Guid.Empty)
            {
                Control control = base.GetClonedInstance<Control>(_sourceInstanceGuid);
                if (control != null)
                {
                    _sourceInstanceGuid = control.Guid;
                }
            }

            if (_sourceSubFormInstanceGuid != Guid.Empty)
            {
                Control control = base.GetClonedInstance<Control>(_sourceSubFormInstanceGuid);
                if (control != null)
                {
                    _sourceSubFormInstanceGuid = control.Guid;
                }
            }
        }

        /// <summary>
        /// Reached when OperatorExpression or ValueExpression pass the remap down to their
        /// children.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            UpdateGuids();
        }

        #region ICloneable Members

        /// <summary>
        /// Fields are assigned directly, bypassing change notification, and the resource strings
        /// are cloned entry by entry so the copy owns its own.
        /// </summary>
        public override T Clone<T>()
        {
            PropertyExpression clone = base.Clone<PropertyExpression>();

            clone._sourceInstanceGuid = _sourceInstanceGuid;
            clone._sourceSubFormGuid = _sourceSubFormGuid;
            clone._sourceSubFormInstanceGuid = _sourceSubFormInstanceGuid;
            clone._sourcePathName = _sourcePathName;
            clone._sourcePath = _sourcePath;
            clone._sourceID = _sourceID;
            clone._sourceName = _sourceName;
            clone._sourceType = _sourceType;

            if (_resourceStrings != null)
            {
                // Creates the clone's collection if needed and empties it, so only this instance's
                // culture entries end up in it.
                clone.ResourceStrings.Clear();

                foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
                {
                    ResourceStrings rStrings = (ResourceStrings)entry.Value;
                    clone.ResourceStrings.Add(rStrings.Culture, rStrings.Clone<ResourceStrings>());
                }
            }

            // Update our clone's Guids
            clone.UpdateGuids();

            return clone as T;
        }

        #endregion

        /// <summary>
        /// A leaf: the visitor sees only this expression, and the result of Visit is not used.
        /// </summary>
        internal override void Traverse(IExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion
    }
}
