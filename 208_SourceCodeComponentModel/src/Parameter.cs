/*
 * Models one method parameter: its data type (kept in ReturnType), an optional value as a RefBase,
 * and assignability modifiers that default to ReadWrite. As in Method, changes go through
 * ChangeProperty, and the same three members drive serialization, cloning, visiting, hashing and
 * equality. The parameter's owning Method is found through its parent chain. Implicit conversion
 * to ParameterRef needs that owner. GetReference builds the reference from the parameter's name,
 * namespace, cloned type and value, and modifiers, not from the parameter object itself.
 */
namespace SourceCode.ComponentModel
{
    #region Using Directives
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;
    #endregion

    [Serializable]
    [XmlRoot(ElementName = "param", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class Parameter : TypedItemBase, IReferableItem<ParameterRef>, IValueContainer
    {
        /// <summary>
        /// The parameter's data type; the public constructors store their dataType argument here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeRef _returnType;

        /// <summary>
        /// Optional value for the parameter; DebuggerDisplay and OnAccept handle null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RefBase _value;
        
        /// <summary>
        /// Every constructor except deserialization starts at ReadWrite; the five-argument overload
        /// then replaces it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AssignableModifiers _modifierAttributes;

        /// <summary>
        /// Builds "&lt;type&gt; &lt;base text&gt; = &lt;value&gt;". For example, type "int", base
        /// text "x" and value "5" give "int x = 5". Without a value the text ends in a trailing
        /// space, and without a type it starts directly with the base text.
        /// </summary>
        internal override string DebuggerDisplay 
        {
            get
            {
                StringBuilder txt;
                txt = new StringBuilder();
                if (this._returnType != null)
                {
                    txt.AppendFormat("{0} ", this._returnType.DebuggerDisplay);
                }
                txt.AppendFormat("{0} ", base.DebuggerDisplay);
                if (this._value != null)
                {
                    txt.AppendFormat("= {0}", this._value.DebuggerDisplay);
                }
                return txt.ToString();
            }
        }

        /// <summary>
        /// Gives the defaults that the public constructors also apply: ReadWrite modifiers and the
        /// Parameter association.
        /// </summary>
        internal Parameter()
        {
            this.ModifierAttributes = AssignableModifiers.ReadWrite;
            this.Association = AssociationType.Parameter;
        }

        public Parameter(string name, string ns, TypeRef dataType, RefBase value)
            : base(name, ns)
        {
            this.ReturnType = dataType;
            this.Value = value;
            this.ModifierAttributes = AssignableModifiers.ReadWrite;
            this.Association = AssociationType.Parameter;
        }

        /// <summary>
        /// The chained constructor has already set ReadWrite; this line overwrites it, so the
        /// argument is the final value.
        /// </summary>
        public Parameter(string name, string ns, TypeRef dataType, RefBase value, AssignableModifiers modifierAttribute)
            : this(name, ns, dataType, value)
        {
            this.ModifierAttributes = modifierAttribute;
        }

        /// <summary>
        /// Restores the three keys written by GetObjectData, casting the modifiers back from the
        /// boxed enum.
        /// </summary>
        protected Parameter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
            this.Value = (RefBase)info.GetValue("Value", typeof(RefBase));
            this.ModifierAttributes = (AssignableModifiers)info.GetValue("ModifierAttributes", typeof(AssignableModifiers));
        }

        /// <summary>
        /// Clones the type and value through CreateClone and copies the modifiers enum by value.
        /// </summary>
        protected override object OnClone()
        {
            Parameter p;

            p = (Parameter) base.OnClone();
            p.ReturnType = this.ReturnType.CreateClone();
            p.Value = this.Value.CreateClone();
            p.ModifierAttributes = this.ModifierAttributes;
            return p;
        }

        public TypeRef ReturnType
        {
            get { return this._returnType; }
            set { this.ChangeProperty("ReturnType", ref this._returnType, value, AssociationType.ReturnType); }
        }

        public RefBase Value
        {
            get { return this._value; }
            set { this.ChangeProperty("Value", ref this._value, value, AssociationType.Value); }
        }

        /// <summary>
        /// Looked up through GetParentOfType on every call; the implicit ParameterRef conversion
        /// relies on it.
        /// </summary>
        public Method DeclaringMethod
        {
            get { return this.GetParentOfType<Method>(); }
        }

        public AssignableModifiers ModifierAttributes
        {
            get { return this._modifierAttributes; }
            set { this.ChangeProperty("ModifierAttributes", ref this._modifierAttributes, value, AssociationType.None); }
        }

        /// <summary>
        /// A null parameter converts to null. A parameter that has no Method above it in its parent
        /// chain throws instead of producing a reference.
        /// </summary>
        public static implicit operator ParameterRef(Parameter item)
        {
            if (item != null)
            {
                if (item.DeclaringMethod == null)
                {
                    throw new ArgumentNullException("Parameter must have a declaring method");
                }
                return item.GetReference();
            }
            return null;
        }

        /// <summary>
        /// Visits only the type and the value, each when non-null; the modifiers are a plain enum
        /// and are not visited.
        /// </summary>
        protected override void OnAccept(IVisitor visitor)
        {
            if (this.ReturnType != null)
            {
                visitor.Visit(this.ReturnType);
            }
            if (this.Value != null)
            {
                visitor.Visit(this.Value);
            }
        }

        /// <summary>
        /// Unlike MethodRef, the reference is built from copied data: name, namespace, CreateClone
        /// results of the type and value, and the current modifiers.
        /// </summary>
        public ParameterRef GetReference()
        {
            return new ParameterRef(this.Name, this.Namespace, this.ReturnType.CreateClone(), this.Value.CreateClone(), this.ModifierAttributes);
        }

        /// <summary>
        /// Connects the base class's untyped reference request to the typed GetReference.
        /// </summary>
        protected override TypedItemRefBase OnGetReference()
        {
            return this.GetReference();
        }

        public override ItemTypes ItemType
        {
            get { return ItemTypes.Parameter; }
        }

        /// <summary>
        /// Key names must match those read by the deserialization constructor.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReturnType", this._returnType);
            info.AddValue("Value", this._value);
            info.AddValue("ModifierAttributes", this._modifierAttributes);
        }

        /// <summary>
        /// Combines the base hash with the type, the value and the modifiers cast to int, which are
        /// the members Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(base.GetHashCode(),
						this.ReturnType,
						this.Value,
						(int)this.ModifierAttributes);
        }

        /// <summary>
        /// Requires the base comparison, a matching type and value through IsEqual, and identical
        /// modifiers.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as Parameter;
            return item != null
                   && base.Equals(item)
                   && this.ReturnType.IsEqual(item.ReturnType)
                   && this.ModifierAttributes == item.ModifierAttributes
                   && this.Value.IsEqual(item.Value);
        }
    }
}
