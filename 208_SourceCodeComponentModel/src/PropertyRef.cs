using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Resources;
using System.Diagnostics;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Reference to a property of a type, carrying its return type, an optional value and
    /// assignable modifiers; it takes part in binary and XML serialization, cloning and value
    /// equality.
    /// </summary>
    [Serializable()]
    [XmlRoot(ElementName = "propref", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class PropertyRef : MemberRefBase, IValueContainer
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeRef _returnType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RefBase _value;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AssignableModifiers _modifierAttributes;

        #endregion // Fields

        #region Private Methods

        internal override string DebuggerName
        {
            get
            {
                if (_returnType == null)
                    return string.Format("{0} (void) {1} ", Scope, base.DebuggerName);
                else
                    return string.Format("{0} {1} ({2}) ", Scope, _returnType.DebuggerName, base.DebuggerName);
            }
        }

        #endregion // Private Methods

        /// <summary>
        /// The description of the property this reference was made from; the deployment service
        /// (part 174) finds the SharePoint list field references by it.
        /// </summary>
        [XmlIgnore]
        public string Description { get; set; }

        #region Construction / Copy

        internal PropertyRef() { }

        /// <summary>
        /// Copies the declaring parent, name, namespace and return type from the property, then its
        /// scope, modifiers and value; the declaring parent must be a TypeRef or the cast throws.
        /// </summary>
        public PropertyRef(Property property) : this((TypeRef)property.DeclaringParent, property.Name, property.Namespace, property.ReturnType)
        {
            Scope = property.Scope;
            ModifierAttributes = property.ModifierAttributes;
            Value = property.Value;
            Description = property.Description;
            // The display name is set only when it differs from the name, so a matching one is
            // left to the base default.
            if (!property.Name.Equals(property.DisplayName))
                DisplayName = property.DisplayName;
        }

        /// <summary>
        /// Initializes a new instance of the ProperyRef class.
        /// </summary>
        /// <param name="target">Reference to a Type that is thought to contain an implementation that supports the method defined in <paramref name="propertyName"/></param>
        /// <param name="propertyName">Name of property being referenced.</param>
        /// <param name="returnType">Return type of this property reference.</param>
        public PropertyRef(RefBase target, string propertyName, string ns, TypeRef returnType)
            : base(propertyName, InferNamespace(target, ns))
        {
            ReturnType = returnType;
            Target = target;
            // Every reference starts read-only; callers that need other modifiers set them after
            // construction.
            ModifierAttributes = AssignableModifiers.ReadOnly;
        }

        /// <summary>
        /// Initializes a new instance of the ProperyRef class.
        /// </summary>
        /// <param name="target">Reference to a Type that is thought to contain an implementation that supports the method defined in <paramref name="propertyName"/></param>
        /// <param name="propertyName">Name of property being referenced.</param>
        /// <param name="returnType">Return type of this property reference.</param>
        /// <param name="value">Value to be assigned to the <paramref name="propertyName"/> property of the <paramref name="target"/>.</param>
        public PropertyRef(RefBase target, string propertyName, string ns, TypeRef returnType, RefBase value)
            : this(target, propertyName, ns, returnType)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the ProperyRef class.
        /// </summary>
        /// <param name="target">Reference to a Type that is thought to contain an implementation that supports the method defined in <paramref name="propertyName"/></param>
        /// <param name="propertyName">Name of property being referenced.</param>
        /// <param name="returnType">Return type of this property reference.</param>
        /// <param name="value">Value to be assigned to the <paramref name="propertyName"/> property of the <paramref name="target"/>.</param>
        public PropertyRef(RefBase target, string propertyName, TypeRef returnType, RefBase value)
            : this(target, propertyName, null, returnType)
        {
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the ProperyRef class.
        /// </summary>
        /// <param name="target">Reference to a Type that is thought to contain an implementation that supports the method defined in <paramref name="propertyName"/></param>
        /// <param name="propertyName">Name of property being referenced.</param>
        /// <param name="returnType">Return type of this property reference.</param>
        public PropertyRef(RefBase target, string propertyName, TypeRef returnType) : this(target, propertyName, null, returnType) {  }

        /// <summary>
        /// Initializes a new instance of the ProperyRef class.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="context"><see cref="StreamingContext"/></param>
        protected PropertyRef(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads back the same keys that GetObjectData writes; renaming a key on one side
            // breaks deserialization of saved data.
            ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
            ModifierAttributes = (AssignableModifiers)info.GetValue("ModifierAttributes", typeof(AssignableModifiers));
            Value = (RefBase)info.GetValue("Value", typeof(RefBase));
        }

        #endregion // Construction / Copy

        #region Public Properties

        /// <summary>
        /// Returns or sets a bitwise combination of one or more <see cref="AssignableModifiers"/> constants. 
        /// </summary>
        public AssignableModifiers ModifierAttributes
        {
            get { return _modifierAttributes; }
            set { this.ChangeProperty("ModifierAttributes", ref _modifierAttributes, value, AssociationType.None); }
        }

        public TypeRef ReturnType
        {
            get { return _returnType; }
            set { this.ChangeProperty("ReturnType", ref _returnType, value, AssociationType.ReturnType); }
        }
        /// <summary>
        /// The Value of the class member variable. 
        /// </summary>
        public RefBase Value
        {
            get { return _value; }
            set
            {
                // A value may be set while none is held; once one is held, only a value whose Id
                // is zero is accepted, otherwise the set throws. With a value already held, a null
                // argument throws when its Id is read.
                if (_value != null && value.Id != 0)
                    throw new InvalidOperationException(Resources.InvalidValueSet);
                // Changes go through ChangeProperty with the Value association so the change is
                // tracked like the other members.
                this.ChangeProperty("Value", ref _value, value, AssociationType.Value);
            }
        }

        #endregion // Public Properties

        #region Protected Methods

        /// <summary>
        /// The base members are visited first, then the return type and value, each only when
        /// present.
        /// </summary>
        protected override void OnAccept(IVisitor visitor)
        {
            base.OnAccept(visitor);
            if (ReturnType != null)
                visitor.Visit(ReturnType);
            if (Value != null)
                visitor.Visit(Value);
        }

        #endregion // Protected Methods

        #region Public Methods

        public override ItemTypes ItemType
        {
            get { return ItemTypes.PropertyReference; }
        }

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> with information about the  
        /// contents of the class.
        /// </summary>
        /// <param name="info">Serialization info, see <see cref="SerializationInfo"/></param>
        /// <param name="context">Serialization context, see <see cref="StreamingContext"/></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReturnType", _returnType);
            info.AddValue("ModifierAttributes", _modifierAttributes);
            info.AddValue("Value", _value);
        }

        /// <summary>
        /// Return type and value are cloned rather than shared, so editing the clone leaves the
        /// original untouched. CreateClone returns null for a missing one.
        /// </summary>
        protected override object OnClone()
        {
            PropertyRef pops = (PropertyRef)base.OnClone();
            pops.ReturnType = this.ReturnType.CreateClone<TypeRef>();
            pops.Value = this.Value.CreateClone<RefBase>();
            // Modifiers are copied last so they are not left as set by any earlier step of the
            // clone.
            pops.ModifierAttributes = this._modifierAttributes;
            return pops;
        }

        public override int GetHashCode()
        {
            // The hash combines the same members that Equals compares, so equal references hash
            // alike.
            return AdvancedMath.CalculateHashCode(base.GetHashCode(), _returnType, (int)_modifierAttributes, _value);
        }

        public override bool Equals(object obj)
        {
            PropertyRef pr = obj as PropertyRef;
            // IsEqual counts two nulls as equal and a null beside a value as unequal.
            return pr != null && base.Equals(pr) && pr._returnType.IsEqual(_returnType) && pr._value.IsEqual(_value) && pr._modifierAttributes == _modifierAttributes;
        }

        #endregion // Public Methods
    }
}
