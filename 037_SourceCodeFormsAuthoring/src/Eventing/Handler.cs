#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework.Collections;
using SCAction = SourceCode.Forms.Authoring.Eventing.Action;

#endregion

namespace SourceCode.Forms.Authoring.Eventing
{
    /// <summary>
    /// Handles the event behavior and contains the definition of the handler.
    /// </summary>
    /// <remarks>
    /// The Handler is the parent object for all properties, the condition(s) and action(s) 
    /// associated with a particular event.
    /// </remarks>
    public sealed class Handler : BaseObject, IPredecessorSortable<Handler>, IPropertyContainer
    {
        internal const string COLLECTION_NODE_NAME = "Handlers";
        internal const string ITEM_NODE_NAME = "Handler";

        /// <summary>
        /// A fresh handler starts with its own new definition guid, so it is written out unless it
        /// is set to Guid.Empty on purpose.
        /// </summary>
        private Guid _definitionGuid = Guid.NewGuid();
        private bool _isEnabled = true;
        private bool _isReference;
        private bool _isInherited;
        private bool _isExternal;
        private HandlerType _handlerType;
        private PropertyCollection _properties;
        private PropertyCollection _designProperties;
        private ConditionCollection _conditions;
        private ActionCollection _actions;
        private HandlerFunction _function;

        /// <summary>
        /// Initializes a new instance of the <see cref="Handler"/> class.
        /// </summary>
        public Handler()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Handler"/> class.
        /// </summary>
        public Handler(Guid guid)
        {
            this.Guid = guid;
        }

        /// <summary>
        /// Gets/Sets the handler definition ID this handler is based on.
        /// </summary>
        public Guid DefinitionGuid
        {
            get { return _definitionGuid; }
            set { OnNotifyPropertyChanged("DefinitionID", ref _definitionGuid, value); }
        }

        /// <summary>
        /// Implements IPredecessorSortable.PredecessorGuid, returns the guid of the preceding handler in the parent event.
        /// </summary>
        public Guid PredecessorGuid
        {
            // Returns the guid of the handler before this one in the parent event's list;
            // ContainedList is null when the container is not an Event.
            get { return Helper.FindPredecessorGuid<Event, Handler>(this.ContainedList as BaseCollection<Event, Handler>, this); }
        }

        /// <summary>
        /// Gets or sets whether this handler is enabled or disabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { OnNotifyPropertyChanged("IsEnabled", ref _isEnabled, value); }
        }

        /// <summary>
        /// Gets or sets whether this handler is a reference.
        /// </summary>
        public bool IsReference
        {
            get { return _isReference; }
            set { OnNotifyPropertyChanged("IsReference", ref _isReference, value); }
        }

        /// <summary>
        /// Gets or sets whether this handler is inherited.
        /// </summary>
        public bool IsInherited
        {
            get { return _isInherited; }
            set { OnNotifyPropertyChanged("IsInherited", ref _isInherited, value); }
        }

        /// <summary>
        /// Gets or sets wether this Handler is external from another event or not.
        /// </summary>
        public bool IsExternal
        {
            get { return _isExternal; }
            set { OnNotifyPropertyChanged("IsExternal", ref _isExternal, value); }
        }

        /// <summary>
        /// Gets or sets the type of the handler.
        /// </summary>
        public HandlerType HandlerType
        {
            get { return _handlerType; }
            set { OnNotifyPropertyChanged<HandlerType>("HandlerType", ref _handlerType, value); }
        }

        /// <summary>
        /// Gets a reference to the parent event of this handler.
        /// </summary>
        public Event Event
        {
            get { return this.Container as Event; }
        }

        /// <summary>
        /// Gets a reference to the parent action of this handler.
        /// </summary>
        public SourceCode.Forms.Authoring.Eventing.Action Action
        {
            get { return this.Container as SourceCode.Forms.Authoring.Eventing.Action; }
        }

        /// <summary>
        /// Gets the collection of properties.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                // The collection getters refuse access after disposal, because Dispose nulls the
                // fields and a later get would quietly build a new, unowned collection.
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                // Collections are created on first access, so a null field means the collection
                // was never touched; OnSave, WriteXml and Clone use that to skip work.
                if (_properties == null)
                    _properties = new PropertyCollection(this);

                return _properties;
            }
        }

        /// <summary>
        /// Gets the collection of design properties.
        /// </summary>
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

        /// <summary>
        /// Gets the collection of conditions.
        /// </summary>
        public ConditionCollection Conditions
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (_conditions == null)
                    _conditions = new ConditionCollection(this);

                return _conditions;
            }
        }

        /// <summary>
        /// Gets the collection of actions.
        /// </summary>
        public ActionCollection Actions
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(this.GetType().FullName);

                if (_actions == null)
                    _actions = new ActionCollection(this);

                return _actions;
            }
        }

        /// <summary>
        /// Gets or sets the function details for this handler.
        /// </summary>
        public HandlerFunction Function
        {
            get { return _function; }
            set { OnNotifyPropertyChanged<HandlerFunction>("Function", ref _function, value); }
        }

        /// <summary>
        /// Gets a reference to the complete list the instance is a member of.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Handlers held by an Action rather than an Event have no contained list, so
                // predecessor lookup gets null for them.
                if (this.Container != null && this.Container is Event)
                {
                    return (this.Container as Event).Handlers;
                }

                return null;
            }
        }

        /// <summary>
        /// Loads this object from the specified serialization info block.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo"/> source to load from.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("DefinitionID"))
                this.DefinitionGuid = content.GetPropertyAsGuid("DefinitionID");
            // Missing flags are reset to their defaults rather than left as they were, so loading
            // into a reused instance cannot keep stale values; OnSave writes only non-default
            // flags.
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

            // HandlerType keeps its current value when absent, unlike the flags above.
            if (content.HasProperty("HandlerType"))
                this.HandlerType = (HandlerType)content.GetPropertyAsEnum("HandlerType", typeof(HandlerType));

            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", this.Properties);
            if (content.HasProperty("DesignProperties"))
                content.GetListProperty("DesignProperties", this.DesignProperties);
            if (content.HasProperty("Conditions"))
                content.GetListProperty("Conditions", this.Conditions);
            if (content.HasProperty("Actions"))
                content.GetListProperty("Actions", this.Actions);
            // The function is loaded into the existing instance, which is created first when
            // Function is still null.
            if (content.HasProperty("Function"))
            {
                if (this.Function == null)
                    this.Function = new HandlerFunction();
                content.GetPropertyAsPersistableObject("Function", this.Function);
            }
        }

        /// <summary>
        /// Saves this object to the specified serialization info block.
        /// </summary>
        /// <param name="content"><see cref="ISerializationInfo"/> destination to save to.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Only values that differ from the defaults OnLoad restores are written: IsEnabled
            // only when false, the other flags only when true.
            if (_definitionGuid != Guid.Empty)
                content.SetProperty("DefinitionID", _definitionGuid);

            if (!this.IsEnabled)
                content.SetProperty("IsEnabled", this.IsEnabled);

            if (this.IsReference)
                content.SetProperty("IsReference", this.IsReference);

            if (this.IsInherited)
                content.SetProperty("IsInherited", this.IsInherited);

            if (this.IsExternal)
                content.SetProperty("IsExternal", this.IsExternal);

            // HandlerType is always written here, while WriteXml leaves it out when it is
            // conditional.
            content.SetProperty("HandlerType", this.HandlerType);
            // The private fields are checked so that saving never creates empty collections
            // through the lazy getters.
            if ((_properties != null) && (_properties.Count > 0))
                content.SetListProperty("Properties", this.Properties);
            if ((_designProperties != null) && (_designProperties.Count > 0))
                content.SetListProperty("DesignProperties", this.DesignProperties);
            if ((_conditions != null) && (_conditions.Count > 0))
                content.SetListProperty("Conditions", this.Conditions);
            if ((_actions != null) && (_actions.Count > 0))
                content.SetListProperty("Actions", this.Actions);
            if (_function != null)
                content.SetProperty("Function", this.Function);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
                    if (_conditions != null)
                        _conditions.Dispose();
                    if (_actions != null)
                        _actions.Dispose();
                }
                // The fields are nulled even when called from a finalizer, so nothing can use
                // collections that may already be finalized.
                _actions = null;
                _conditions = null;
                _designProperties = null;
                _properties = null;
            }
            // The base call runs last because IsDisposed, checked above, is probably set by it.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads this instance from specified Xml stream.
        /// </summary>
        /// <remarks>The method advances the reader to the end of the element. This may consume virtual elements, but XmlReader cannot change states in that case.</remarks>
        /// <param name="reader">An <see cref="XmlReader"/> object that is used as the source for the Xml data.</param>
        /// <exception cref="ArgumentNullException">If the <paramref name="reader"/> parameter is a null reference.</exception>
        internal void ReadXml(XmlReader reader)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Read attribute nodes
            if (reader.HasAttributes)
            {
                // Attributes are handled one by one; known names set fields, and anything else not
                // taken by ReadXmlAttribute becomes a property of that name.
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this.Guid = new Guid(reader.Value);
                            break;
                        case "DefinitionID":
                            this.DefinitionGuid = new Guid(reader.Value);
                            break;
                        case "IsEnabled":
                            // Lower-casing first lets "True" and "False", as written by
                            // bool.ToString in WriteXml, pass XmlConvert.ToBoolean, which only
                            // accepts lower-case literals.
                            this.IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsReference":
                            this.IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsInherited":
                            this.IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "Type":
                            // The type is set on the field directly, so no change notification is
                            // raised while loading.
                            _handlerType = EnumParser<HandlerType>.Parse(reader.Value, true);
                            break;

                        default:
                            if (!this.ReadXmlAttribute(reader))
                                this.Properties[reader.Name] = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                // Moves back from the last attribute to the element so that ReadStartElement below
                // can consume it.
                reader.MoveToElement();
            }

            // Read child nodes
            string parentName = reader.Name;
            // IsEmptyElement must be read before ReadStartElement, which moves past the element;
            // an empty element has no end tag to read.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty) return;

            // The loop ends only at this element's own end tag; each branch must advance the
            // reader, or the loop would never end.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parentName)
            {
                switch (reader.Name)
                {
                    case "Properties":
                        // Each child element replaces any collection already there instead of
                        // adding to it.
                        _properties = new PropertyCollection(this);
                        _properties.ReadXml(reader);
                        break;
                    case "DesignProperties":
                        _designProperties = new PropertyCollection(this);
                        _designProperties.ReadXml(reader);
                        break;
                    case "Conditions":
                        _conditions = new ConditionCollection(this);
                        _conditions.ReadXml(reader);
                        break;
                    case "Actions":
                        _actions = new ActionCollection(this);
                        _actions.ReadXml(reader);
                        break;
                    case "Function":
                        _function = new HandlerFunction();
                        _function.ReadXml(reader);
                        break;

                    default:
                        // Unknown child elements and their content are skipped whole, so newer
                        // formats still load.
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Saves this instance to the specified Xml stream.
        /// </summary>
        /// <param name="writer">An <see cref="XmlWriter"/> object that is used as the destination for the Xml data.</param>
        internal void WriteXml(XmlWriter writer)
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            writer.WriteAttributeString("ID", this.Guid.ToString());
            // Attributes are left out for default values: enabled, not a reference, not inherited
            // and conditional type, and a missing ID-like definition guid.
            if (_definitionGuid != Guid.Empty)
                writer.WriteAttributeString("DefinitionID", _definitionGuid.ToString());
            if (!_isEnabled)
                writer.WriteAttributeString("IsEnabled", _isEnabled.ToString());
            if (_isReference)
                writer.WriteAttributeString("IsReference", _isReference.ToString());
            if (_isInherited)
                writer.WriteAttributeString("IsInherited", _isInherited.ToString());
            // Conditional is the type assumed when the Type attribute is absent, so it is never
            // written.
            if (_handlerType != HandlerType.conditional)
                writer.WriteAttributeString("Type", _handlerType.ToString());

            // Attributes from the base must be written before any child element, since XmlWriter
            // cannot add attributes after content starts.
            this.WriteXmlAttributes(writer);

            if ((_properties != null) && (_properties.Count > 0))
            {
                writer.WriteStartElement("Properties");
                _properties.WriteXml(writer);
                writer.WriteEndElement();
            }
            if ((_designProperties != null) && (_designProperties.Count > 0))
            {
                writer.WriteStartElement("DesignProperties");
                _designProperties.WriteXml(writer);
                writer.WriteEndElement();
            }
            if ((_conditions != null) && (_conditions.Count > 0))
            {
                writer.WriteStartElement("Conditions");
                _conditions.WriteXml(writer);
                writer.WriteEndElement();
            }
            if ((_actions != null) && (_actions.Count > 0))
            {
                writer.WriteStartElement("Actions");
                _actions.WriteXml(writer);
                writer.WriteEndElement();
            }
            if (_function != null)
            {
                writer.WriteStartElement("Function");
                _function.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Validates the object and nested child objects.
        /// </summary>
        /// <returns>The result of child object validation operations.</returns>
        protected override ValidationErrorCollection Validate()
        {
            if (this.IsDisposed)
                throw new ObjectDisposedException(this.GetType().FullName);

            ValidationErrorCollection errors = base.Validate();

            // Errors come on top of the base's; an empty Guid is reported but is not blocking.
            if (this.Guid.Equals(Guid.Empty))
                errors.Add(new ValidationError(Resources.ValidationHandlerGuidNullOrEmpty, false, this, "ValidationHandlerGuidNullOrEmpty"));
            // A conditional handler with no conditions gives an error; any other type gives the
            // same error whatever its conditions are.
            if ((_conditions == null || _conditions.Count == 0) && _handlerType == HandlerType.conditional)
            {
                errors.Add(new ValidationError(Resources.ValidationHandlerTypeWrongForConditionsCollection, true, this, "ValidationHandlerTypeWrongForConditionsCollection"));
            }
            else if (_handlerType != HandlerType.conditional)
            {
                errors.Add(new ValidationError(Resources.ValidationHandlerTypeWrongForConditionsCollection, true, this, "ValidationHandlerTypeWrongForConditionsCollection"));
            }

            return errors;
        }

        /// <summary>
        /// Returns a copy of this object as a reference to the specified view instance.
        /// </summary>
        /// <remarks>If a instance reference is not created, null is returned.</remarks>
        /// <param name="viewInstanceGuid"><see cref="Guid"/> of the view instance this reference is being created for.</param>
        /// <param name="subFormGuid"><see cref="Guid"/> of the subform this reference is being created for.</param>
        /// <returns>A reference to this object.</returns>
        public Handler AsReference(Guid viewInstanceGuid, Guid subFormGuid)
        {
            return Helper.CreateHandlerReference(this.Event, this, viewInstanceGuid, subFormGuid);
        }

        /// <summary>
        /// Merge the specified source onto this instance for the given view.
        /// </summary>
        /// <param name="source">Source <see cref="Handler"/> to merge.</param>
        /// <param name="viewInstanceGuid"><see cref="Guid"/> of the view instance this merge is being done for.</param>
        /// <param name="subFormGuid"><see cref="Guid"/> of the subform this merge is being done for.</param>
        public Handler MergeReference(Handler source, Guid viewInstanceGuid, Guid subFormGuid)
        {
            Helper.MergeHandler(source, this, viewInstanceGuid, subFormGuid);

            return this;
        }

        private void UpdateGuids()
        {
            // After cloning, the definition guid is pointed at the cloned copy of the referenced
            // definition when one exists; otherwise it stays the same.
            if (_definitionGuid != Guid.Empty)
            {
                DefinitionReference definitionReference = this.GetClonedInstance<DefinitionReference>(_definitionGuid);

                if (definitionReference != null)
                {
                    _definitionGuid = definitionReference.Guid;
                }
            }
        }

        internal override void UpdateClonedGuids()
        {
            // Update contained object clone guids
            if (_properties != null)
                foreach (Property property in _properties)
                    property.UpdateClonedGuids();
            // Design properties are reached through the getter here, which is safe only because
            // the field was just checked for null.
            if (_designProperties != null)
                foreach (Property designProperty in this.DesignProperties)
                    designProperty.UpdateClonedGuids();
            if (_conditions != null)
                foreach (Condition condition in _conditions)
                    condition.UpdateClonedGuids();
            if (_actions != null)
                foreach (SourceCode.Forms.Authoring.Eventing.Action action in _actions)
                    action.UpdateClonedGuids();
            if (_function != null)
                _function.UpdateClonedGuids();

            // Child guids are updated before this handler's own definition guid.
            UpdateGuids();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>new object that is a copy of this instance.</returns>
        /// <remarks>Unless the method is overriden, the cloned object will be the base type.</remarks>
        public override T Clone<T>()
        {
            // A plain Clone always gives the copy and its children new guids.
            return this.Clone<T>(true);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="cloneGuids">Wether to clone the Guid's or not.</param>
        /// <returns>new object that is a copy of this instance.</returns>
        /// <remarks>Unless the method is overriden, the cloned object will be the base type.</remarks>
        public T Clone<T>(bool cloneGuids)
            where T : PersistableObject
        {
            // The base clone gives a new Guid; when cloneGuids is false the source's Guid is put
            // back so the copy keeps the same identity.
            Handler clone = base.Clone<Handler>();

            if (!cloneGuids)
                clone.SetGuid(this.Guid);

            clone._isEnabled = _isEnabled;
            clone._isReference = _isReference;
            clone._isInherited = _isInherited;
            clone._isExternal = _isExternal;
            clone._handlerType = _handlerType;
            // Fields are copied directly, so the clone raises no change notifications.
            clone._definitionGuid = _definitionGuid;

            // Only new-guid clones redirect the definition guid to its cloned counterpart.
            if (cloneGuids)
                clone.UpdateGuids();

            if (_properties != null)
            {
                // Cleared first in case the base clone already filled the collection, so items are
                // not doubled.
                clone.Properties.Clear();
                foreach (Property property in _properties)
                    clone.Properties.Add(property.Clone<Property>(cloneGuids));
            }
            if (_designProperties != null)
            {
                clone.DesignProperties.Clear();
                foreach (Property property in this.DesignProperties)
                    clone.DesignProperties.Add(property.Clone<Property>(cloneGuids));
            }
            if (_conditions != null)
            {
                clone.Conditions.Clear();
                foreach (Condition condition in _conditions)
                    clone.Conditions.Add(condition.Clone<Condition>(cloneGuids));
            }
            if (_actions != null)
            {
                clone.Actions.Clear();
                foreach (SourceCode.Forms.Authoring.Eventing.Action action in _actions)
                    clone.Actions.Add(action.Clone<SourceCode.Forms.Authoring.Eventing.Action>(cloneGuids));
            }
            if (_function != null)
            {
                clone.Function = _function.Clone<HandlerFunction>(cloneGuids);
            }

            // Returns null if T is not a type the Handler can be cast to.
            return clone as T;
        }

    }
}
