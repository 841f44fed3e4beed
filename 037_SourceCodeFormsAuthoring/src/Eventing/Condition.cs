/*
 * Models one condition attached to a handler: a set of flags, several Guids pointing at
 * definitions and controls, and three child collections (properties, design properties and logical
 * expressions) that are created when first used. The state is persisted two ways: through
 * OnLoad/OnSave against an ISerializationInfo, and through ReadXml/WriteXml as XML attributes and
 * child elements. Both ways write only non-default values, so the readers must supply defaults for
 * whatever is absent. Cloning copies the fields and children; when new Guids are issued,
 * UpdateGuids repoints the stored Guids at the cloned counterparts. The owning Handler comes from
 * the container, which also supplies the sibling list used for predecessor ordering.
 */
using System;
using System.Collections;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring.Eventing
{
    public sealed class Condition : BaseObject, IPredecessorSortable<Condition>, IPropertyContainer
    {
        #region Members

        internal const string COLLECTION_NODE_NAME = "Conditions";
        /// <summary>
        /// Element name for each condition; ConditionCollection writes it around every condition
        /// and reads only children with this name.
        /// </summary>
        internal const string ITEM_NODE_NAME = "Condition";

        private bool _isReference;
        private bool _isInherited;
        private bool _isExternal;
        /// <summary>
        /// Starts as a fresh random Guid, so a new condition already has a non-empty DefinitionGuid
        /// and both OnSave and WriteXml will emit it.
        /// </summary>
        private Guid _definitionGuid = Guid.NewGuid();
        private Guid _instanceGuid;
        private Guid _subFormGuid;
        private Guid _subFormInstanceGuid;
        private PropertyCollection _properties;
        private PropertyCollection _designProperties;
        private LogicalExpressionCollection _expressions;
        /// <summary>
        /// Enabled by default; serialization writes IsEnabled only when it is false, and OnLoad
        /// restores true when the key is absent.
        /// </summary>
        private bool _isEnabled = true;

        #endregion

        #region Constructors

        public Condition() { }

        public Condition(Guid guid)
        {
            this.Guid = guid;
        }

        #endregion

        #region Publics

        /// <summary>
        /// Null when the condition's container is not a Handler.
        /// </summary>
        public Handler Handler
        {
            get
            {
                return this.Container as Handler;
            }
        }

        public Guid DefinitionGuid
        {
            get
            {
                return _definitionGuid;
            }
            set
            {
                // The change notification and the serialized key both use the name DefinitionID
                // rather than the property name.
                OnNotifyPropertyChanged<Guid>("DefinitionID", ref _definitionGuid ,value);
            }
        }

        public Guid PredecessorGuid
        {
            get
            {
                // Finds the sibling just before this one in the handler's condition list;
                // ContainedList yields that list, or null when there is no Handler container, in
                // which case null is passed to the helper.
                return Helper.FindPredecessorGuid<Handler, Condition>(this.ContainedList as BaseCollection<Handler, Condition>, this);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return _isEnabled;

            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsEnabled", ref _isEnabled, value);
            }
        }

        public bool IsReference
        {
            get
            {
                return _isReference;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsReference", ref _isReference, value);
            }
        }

        public bool IsInherited
        {
            get
            {
                return _isInherited;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsInherited", ref _isInherited, value);
            }
        }

        public bool IsExternal
        {
            get
            {
                return _isExternal;
            }
            set
            {
                OnNotifyPropertyChanged<bool>("IsExternal", ref _isExternal, value);
            }
        }

        public Guid InstanceGuid
        {
            get
            {
                return _instanceGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("InstanceID", ref _instanceGuid, value);
            }
        }

        public Guid SubFormGuid
        {
            get
            {
                return _subFormGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SubFormID", ref _subFormGuid, value);
            }
        }

        public Guid SubFormInstanceGuid
        {
            get
            {
                return _subFormInstanceGuid;
            }
            set
            {
                OnNotifyPropertyChanged<Guid>("SubFormInstanceID", ref _subFormInstanceGuid, value);
            }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                // The collection is created on first access and bound to this condition, and
                // Properties, DesignProperties and Expressions all throw once disposed. OnSave and
                // WriteXml test the field instead of the getter, so they never create an empty
                // collection.
                if (_properties == null)
                    _properties = new PropertyCollection(this);
                return _properties;
            }
        }

        public PropertyCollection DesignProperties
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (_designProperties == null)
                    _designProperties = new PropertyCollection(this);
                return _designProperties;
            }
        }

        public LogicalExpressionCollection Expressions
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (_expressions == null)
                    _expressions = new LogicalExpressionCollection(this);
                return _expressions;
            }
        }

        #endregion

        #region Protected Overriden Members

        /// <summary>
        /// Returns the owning handler's Conditions, which PredecessorGuid treats as the ordered
        /// sibling list; any other container type, or none, gives null.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                if (this.Container != null)
                {
                    var handler = this.Container as Handler;
                    if (handler != null)
                    {
                        return handler.Conditions;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Applies saved values over the current state. Flags, InstanceGuid and SubFormInstanceGuid
        /// are reset to their defaults when absent, which matches OnSave omitting default values.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // DefinitionGuid and SubFormGuid are left unchanged when their keys are missing, so a
            // new instance keeps its generated DefinitionGuid.
            if (content.HasProperty("DefinitionID"))
                this.DefinitionGuid = content.GetPropertyAsGuid("DefinitionID");
            if (content.HasProperty("IsEnabled"))
                this.IsEnabled = content.GetPropertyAsBoolean("IsEnabled");
            else
                this.IsEnabled = true;
            if (content.HasProperty("IsReference"))
                this.IsReference = content.GetPropertyAsBoolean("IsReference");
            else
                this.IsReference = false;
            if (content.HasProperty("IsInherited"))
                this.IsInherited = content.GetPropertyAsBoolean("IsInherited");
            else
                this.IsInherited = false;
            if (content.HasProperty("IsExternal"))
                this.IsExternal = content.GetPropertyAsBoolean("IsExternal");
            else
                this.IsExternal = false;
            if (content.HasProperty("InstanceID"))
                this.InstanceGuid = content.GetPropertyAsGuid("InstanceID");
            else
                InstanceGuid = Guid.Empty;
            if (content.HasProperty("SubFormID"))
                this.SubFormGuid = content.GetPropertyAsGuid("SubFormID");
            if (content.HasProperty("SubFormInstanceID"))
                this.SubFormInstanceGuid = content.GetPropertyAsGuid("SubFormInstanceID");
            else
                SubFormInstanceGuid = Guid.Empty;
            // The lists are filled through the getters, which create the collections when needed.
            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", this.Properties);
            if (content.HasProperty("DesignProperties"))
                content.GetListProperty("DesignProperties", this.DesignProperties);
            if (content.HasProperty("Expressions"))
                content.GetListProperty("Expressions", this.Expressions);
        }

        /// <summary>
        /// Writes only values that differ from the defaults OnLoad restores: for example, IsEnabled
        /// is stored only as false and each Guid only when it is non-empty.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!this.DefinitionGuid.Equals(Guid.Empty))
                content.SetProperty("DefinitionID", this.DefinitionGuid);
            if (!this.IsEnabled)
                content.SetProperty("IsEnabled", this.IsEnabled);
            if (this.IsReference)
                content.SetProperty("IsReference", this.IsReference);
            if (this.IsInherited)
                content.SetProperty("IsInherited", this.IsInherited);
            if (this.IsExternal)
                content.SetProperty("IsExternal", this.IsExternal);
            if (!this.InstanceGuid.Equals(Guid.Empty))
                content.SetProperty("InstanceID", this.InstanceGuid);
            if (!this.SubFormGuid.Equals(Guid.Empty))
                content.SetProperty("SubFormID", this.SubFormGuid);
            if (!this.SubFormInstanceGuid.Equals(Guid.Empty))
                content.SetProperty("SubFormInstanceID", this.SubFormInstanceGuid);
            // Property lists are written only when they exist and hold items; the expression list
            // is written whenever it has been created, even when it is empty.
            if (_properties != null && _properties.Count > 0)
                content.SetListProperty("Properties", this.Properties);
            if (_designProperties != null && _designProperties.Count > 0)
                content.SetListProperty("DesignProperties", this.DesignProperties);
            if (_expressions != null)
                content.SetListProperty("Expressions", this.Expressions);
        }

        /// <summary>
        /// Owned child collections are disposed only on the explicit disposing path, but the
        /// references are dropped in both cases. The base call runs last, so IsDisposed is still
        /// false while the children are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    if (_properties != null)
                        _properties.Dispose();
                    if (_designProperties != null)
                        _designProperties.Dispose();
                    if (_expressions != null)
                        _expressions.Dispose();
                }
                _properties = null;
                _designProperties = null;
                _expressions = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Internals

        /// <summary>
        /// Expects the reader on the condition's start element. It reads the attributes, then the
        /// child elements, and leaves the reader after the matching end tag.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            // new Guid throws FormatException on a malformed value, which aborts
                            // the read.
                            this.Guid = new Guid(reader.Value);
                            break;
                        case "DefinitionID":
                            this.DefinitionGuid = new Guid(reader.Value);
                            break;
                        case "IsEnabled":
                            // Lower-casing lets the "True" or "False" that WriteXml produces
                            // through bool.ToString be parsed, since XmlConvert.ToBoolean accepts
                            // only true, false, 1 and 0.
                            this.IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsReference":
                            this.IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsInherited":
                            this.IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "InstanceID":
                            // These three Guids are assigned to the fields directly, so unlike the
                            // attributes above they raise no change notification.
                            _instanceGuid = new Guid(reader.Value);
                            break;
                        case "SubFormID":
                            _subFormGuid = new Guid(reader.Value);
                            break;
                        case "SubFormInstanceID":
                            _subFormInstanceGuid = new Guid(reader.Value);
                            break;
                        default:
                            // Unrecognised attributes go to the base handler first; any it does
                            // not claim is stored in Properties under the attribute's name.
                            // IsExternal has no case of its own, so it also reaches this branch.
                            if (!ReadXmlAttribute(reader))
                                this.Properties[reader.Name] = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves back from the attributes to the element, so that IsEmptyElement and
                // ReadStartElement act on the element itself.
                reader.MoveToElement();
            }

            string name = reader.Name;
            // Captured before ReadStartElement moves past the start tag; an empty element has no
            // content or end tag left to read.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) return;
            
            // Loops until the end tag of this condition's own element, found by the saved name.
            // Each case must consume its whole child so that the loop advances, and unknown
            // children are skipped.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case "Properties":
                        // A child element replaces any existing collection with a newly created
                        // one.
                        _properties = new PropertyCollection(this);
                        _properties.ReadXml(reader);
                        break;
                    case "DesignProperties":
                        _designProperties = new PropertyCollection(this);
                        _designProperties.ReadXml(reader);
                        break;
                    case "Expressions":
                        _expressions = new LogicalExpressionCollection(this);
                        _expressions.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only attributes and children: the caller opens the element beforehand and closes
        /// it afterwards, as ConditionCollection.WriteXml does. All attributes, including those
        /// from WriteXmlAttributes, precede the first child element because XmlWriter rejects
        /// attributes after content.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            if (writer == null)
                throw new ArgumentNullException("writer");

            //required.
            writer.WriteAttributeString("ID", this.Guid.ToString());

            if (_definitionGuid != Guid.Empty)
                writer.WriteAttributeString("DefinitionID", _definitionGuid.ToString());
            if (!_isEnabled)
                writer.WriteAttributeString("IsEnabled", _isEnabled.ToString());
            if (_isReference)
                writer.WriteAttributeString("IsReference", _isReference.ToString());
            if (_isInherited)
                writer.WriteAttributeString("IsInherited", _isInherited.ToString());
            if (!_instanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("InstanceID", _instanceGuid.ToString());
            if (!_subFormGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormID", _subFormGuid.ToString());
            if (!_subFormInstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormInstanceID", _subFormInstanceGuid.ToString());

            WriteXmlAttributes(writer);

            if (_properties != null && _properties.Count > 0)
            {
                writer.WriteStartElement("Properties");
                _properties.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (_designProperties != null && _designProperties.Count > 0)
            {
                writer.WriteStartElement("DesignProperties");
                _designProperties.WriteXml(writer);
                writer.WriteEndElement();
            }
            // Unlike OnSave, this method does not write an empty expression list.
            if (_expressions != null && _expressions.Count > 0)
            {
                writer.WriteStartElement("Expressions");
                _expressions.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Adds one error to the base errors when this condition's own Guid is empty.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            var errors = base.Validate();
            if (this.Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationConditionGuidNullOrEmpty, false, this, "ValidationConditionGuidNullOrEmpty"));
            return errors;
        }

        /// <summary>
        /// Builds a reference copy through Helper using the owning Handler, which is null when the
        /// condition is not inside a handler.
        /// </summary>
        public Condition AsReference(Guid viewInstanceGuid, Guid subFormGuid)
        {
            return Helper.CreateConditionReference(Handler, this, viewInstanceGuid, subFormGuid);
        }

        /// <summary>
        /// Merges source into this condition and returns this condition, so calls can be chained.
        /// </summary>
        public Condition MergeReference(Condition source, Guid viewInstanceGuid, Guid subFormGuid)
        {
            Helper.MergeCondition(source, this, viewInstanceGuid, subFormGuid);
            return this;
        }

        /// <summary>
        /// Used after cloning: repoints each non-empty stored Guid to the Guid of the cloned
        /// counterpart that GetClonedInstance returns. DefinitionGuid and SubFormGuid map to
        /// definitions, and the two instance Guids map to controls. A Guid with no cloned
        /// counterpart keeps its old value and still points at the original.
        /// </summary>
        private void UpdateGuids()
        {
            if (_definitionGuid != Guid.Empty)
            {
                var definition = GetClonedInstance<DefinitionReference>(_definitionGuid);
                if (definition != null)
                    _definitionGuid = definition.Guid;
            }
            if (_subFormGuid != Guid.Empty)
            {
                var definition = GetClonedInstance<DefinitionReference>(_subFormGuid);
                if (definition != null)
                    _subFormGuid = definition.Guid;
            }
            if (_instanceGuid != Guid.Empty)
            {
                var control = GetClonedInstance<Control>(_instanceGuid);
                if (control != null)
                    _instanceGuid = control.Guid;
            }
            if (_subFormInstanceGuid != Guid.Empty)
            {
                var control = GetClonedInstance<Control>(_subFormInstanceGuid);
                if (control != null)
                    _subFormInstanceGuid = control.Guid;
            }
        }

        /// <summary>
        /// Children are remapped before this condition's own Guids; each property, design property
        /// and expression updates its own references.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_properties != null)
            {
                foreach (Property property in _properties)
                    property.UpdateClonedGuids();
            }
            if (_designProperties != null)
            {
                foreach (Property property in DesignProperties)
                    property.UpdateClonedGuids();
            }
            if (_expressions != null)
            {
                foreach (LogicalExpression expression in _expressions)
                    expression.UpdateClonedGuids();
            }
            UpdateGuids();
        }

        /// <summary>
        /// The parameterless form always issues new Guids.
        /// </summary>
        public override T Clone<T>()
        {
            return Clone<T>(true);
        }

        /// <summary>
        /// With cloneGuids false the copy keeps this condition's Guid, giving an identical twin.
        /// With true it keeps the Guid the base clone produced and remaps the stored references
        /// through UpdateGuids.
        /// </summary>
        public T Clone<T>(bool cloneGuids) where T : PersistableObject
        {
            var condition = base.Clone<Condition>();

            if (!cloneGuids)
                condition.SetGuid(this.Guid);

            // Fields are copied directly, so building the copy raises no change notifications.
            condition._isEnabled = _isEnabled;
            condition._isReference = _isReference;
            condition._isInherited = _isInherited;
            condition._isExternal = _isExternal;
            condition._definitionGuid = _definitionGuid;
            condition._subFormGuid = _subFormGuid;
            condition._instanceGuid = _instanceGuid;
            condition._subFormInstanceGuid = _subFormInstanceGuid;
            if (cloneGuids)
                condition.UpdateGuids();
            
            if (_properties != null)
            {
                // Clearing first makes the copy hold exactly the cloned items, even if the base
                // clone had already filled the collection; the getter creates the collection when
                // needed.
                condition.Properties.Clear();
                foreach (Property property in _properties)
                {
                    condition.Properties.Add(property.Clone<Property>(cloneGuids));                    
                }
            }
            
            if (_designProperties != null)
            {
                condition.DesignProperties.Clear();
                foreach (Property property in DesignProperties)
                {
                    condition.DesignProperties.Add(property.Clone<Property>(cloneGuids));
                }
            }

            if (_expressions != null)
            {
                condition.Expressions.Clear();
                foreach (LogicalExpression expression in _expressions)
                {
                    // Expressions are cloned with the parameterless overload, so the cloneGuids
                    // choice is not passed on to them.
                    condition.Expressions.Add(expression.Clone<LogicalExpression>());
                }
            }
            // Yields null when Condition cannot be cast to T.
            return condition as T;
        }

        #endregion
    }
}
