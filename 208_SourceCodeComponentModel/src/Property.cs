/*
 * Models a property declaration: a required return type, assignability modifiers, a current Value,
 * a snapshot of the first replaced value (OriginalValue), a unique flag and a set of references.
 * The Value setter enforces when a value may be replaced and records the first value it displaces.
 * Other changes go through ChangeProperty. Serialization, cloning, visiting, hashing and equality
 * follow the same pattern as Method and Parameter. OriginalValue is serialized and cloned but is
 * not visited and takes no part in Equals or GetHashCode.
 */
namespace SourceCode.ComponentModel
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;
    using SourceCode.ComponentModel.Collections;
    #endregion

    [Serializable]
    [XmlRoot(ElementName = "prop", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class Property : MemberItemBase, IReferableItem<PropertyRef>, IValueContainer
    {
        /// <summary>
        /// When set, DebuggerDisplay starts with "unique "; the flag is included in equality and
        /// hashing.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _unique;

        /// <summary>
        /// The internal constructor sets ReadOnly directly on this field, bypassing ChangeProperty.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AssignableModifiers _modifierAttributes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeRef _returnType;

        /// <summary>
        /// Current value; replacing a non-null value is restricted by the Value setter.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RefBase _value;

        /// <summary>
        /// Clone of the first non-null value that was replaced. It is written once and kept while
        /// non-null, so later changes do not overwrite it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RefBase _originalValue;

        /// <summary>
        /// References held by this property, created by both constructors or restored by
        /// deserialization.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModelItemSet<RefBase> _references;

        /// <summary>
        /// Builds "[unique ]&lt;modifiers&gt; &lt;base text&gt;[ = &lt;value&gt;]". For example,
        /// Unique true, ReadOnly, base text "Count" and value "5" give "unique ReadOnly Count = 5".
        /// </summary>
        internal override string DebuggerDisplay 
        {
            get
            {
                var txt = new StringBuilder();
                if (this._unique)
                {
                    txt.AppendFormat("unique ");
                }
                txt.AppendFormat("{0} ", this._modifierAttributes);
                txt.Append(base.DebuggerDisplay);
                if (this._value != null)
                {
                    txt.AppendFormat(" = {0}", this._value.DebuggerDisplay);
                }
                return txt.ToString();
            }
        }

        /// <summary>
        /// The doubled braces produce literal braces around the name. For example, scope text
        /// "Public", type name "int", namespace "ns" and name "Count" give "Public int ns {Count}".
        /// Without a return type the type part is dropped.
        /// </summary>
        internal override string DebuggerName
        {
            get
            {
                if (this._returnType != null)
                {
                    return string.Format("{0} {1} {2} {{{3}}}", this.Scope, this._returnType.DebuggerName, this.Namespace, this.Name);
                }
                return string.Format("{0} {1} {{{2}}}", this.Scope, this.Namespace, this.Name);
            }
        }

       /// <summary>
       /// Starts as a ReadOnly declaration with an empty reference set and no return type or value.
       /// </summary>
       internal Property()
        {
            this.References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
            this.Association = AssociationType.Declaration;
            this._modifierAttributes = AssignableModifiers.ReadOnly;
        }

        /// <summary>
        /// A null return type is rejected before any member is set. Value is assigned while _value
        /// is still null, so the setter's replace check and snapshot do not apply here.
        /// </summary>
        public Property(string name, string ns, TypeRef returnType, AssignableModifiers modifierAttributes, RefBase value, bool unique = false)
            : base(name, ns)
        {
            if (returnType == null)
            {
                throw new ArgumentNullException(Resources.ErrorPropertyReturnTypeCannotBeNull);
            }

            this.ReturnType = returnType;
            this.ModifierAttributes = modifierAttributes;
            this.Value = value;
            this.Unique = unique;
            this.Association = AssociationType.Declaration;
            this.References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
        }

        /// <summary>
        /// Value is restored while _value is still null, so its setter neither throws nor takes a
        /// snapshot. The saved OriginalValue is then put back directly through its internal setter.
        /// </summary>
        protected Property(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.Unique = info.GetBoolean("Unique");
            this.ModifierAttributes = (AssignableModifiers)info.GetValue("ModifierAttributes", typeof(AssignableModifiers));
            this.ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
            this.Value = (RefBase)info.GetValue("Value", typeof(RefBase));
            this.OriginalValue = (RefBase)info.GetValue("OriginalValue", typeof(RefBase));
            this.References = (ModelItemSet<RefBase>)info.GetValue("References", typeof(ModelItemSet<RefBase>));
        }

        /// <summary>
        /// OriginalValue is assigned after Value, so the clone ends with this property's snapshot
        /// and not whatever Value's setter may have recorded during the copy.
        /// </summary>
        protected override object OnClone()
        {
            var item = (Property)base.OnClone();
            foreach (RefBase r in this.References)
            {
                item.References.Add(r.CreateClone());
            }
            item.ReturnType = this.ReturnType.CreateClone();
            item.ModifierAttributes = this.ModifierAttributes;
            item.Value = this.Value.CreateClone();
            item.OriginalValue = this.OriginalValue.CreateClone();
            item.Unique = this.Unique;
            return item;
        }

        public AssignableModifiers ModifierAttributes
        {
            get { return this._modifierAttributes; }
            // Goes through ChangeProperty here, although the internal constructor writes the field
            // directly.
            set { this.ChangeProperty("ModifierAttributes", ref this._modifierAttributes, value, AssociationType.None); }
        }

        public ComplexType DeclaringParent
        {
            // Looked up through GetParentOfType; the implicit PropertyRef conversion depends on
            // it.
            get { return this.GetParentOfType<ComplexType>(); }
        }

        public TypeRef ReturnType
        {
            get { return this._returnType; }
            // Tagged with AssociationType.ReturnType in ChangeProperty, like Method and Parameter.
            set { this.ChangeProperty("ReturnType", ref this._returnType, value, AssociationType.ReturnType); }
        }

        public ModelItemSet<RefBase> References
        {
            get { return this._references; }
            // Private setter, so only the constructors replace the set.
            private set { this.ChangeProperty("References", ref this._references, value, AssociationType.None); }
        }

        /// <summary>
        /// Returns a new PropertyRef built from this property on every call.
        /// </summary>
        public PropertyRef GetReference()
        {
            return new PropertyRef(this);
        }

        /// <summary>
        /// A null property converts to null. A property with no ComplexType above it throws instead
        /// of producing a reference.
        /// </summary>
        public static implicit operator PropertyRef(Property item)
        {
            if (item != null)
            {
                if (item.DeclaringParent == null)
                {
                    throw new ArgumentNullException("Property must have a declaring parent");
                }
                return item.GetReference();
            }
            return null;
        }

        public RefBase Value
        {
            get { return this._value; }
            // Once a value is present, it can be replaced only by null or by a RefBase whose Id is
            // 0. For example, with a value already set, assigning a ref with Id 7 throws, while
            // assigning one with Id 0 succeeds.
            set
            {
                if (this._value != null && value != null && value.Id != 0)
                {
                    throw new InvalidOperationException(Resources.InvalidValueSet);
                }

                // Takes a snapshot only when the new value differs under RefBase's default
                // equality, the old value is non-null and no snapshot exists yet. Setting A, then
                // B, then C leaves OriginalValue as a clone of A; setting A and then null also
                // snapshots A.
                if (!EqualityComparer<RefBase>.Default.Equals(this._value, value) && this._value != null && this._originalValue == null)
                {
                    this.OriginalValue = this._value.CreateClone();
                }
                this.ChangeProperty("Value", ref this._value, value, AssociationType.Value);
            }
        }

        public RefBase OriginalValue
        {
            get { return this._originalValue; }
            // Internal setter that bypasses ChangeProperty, so restoring or cloning the snapshot
            // raises no change through it.
            internal set { this._originalValue = value; }
        }

        public bool Unique
        {
            get { return this._unique; }
            set { this.ChangeProperty("Unique", ref this._unique, value, AssociationType.None); }
        }

        /// <summary>
        /// Visits the return type, then the references, then the value; OriginalValue is not
        /// visited.
        /// </summary>
        protected override void OnAccept(IVisitor visitor)
        {
            if (this.ReturnType != null)
            {
                visitor.Visit(this.ReturnType);
            }
            visitor.Visit(this.References);
            if (this.Value != null)
            {
                visitor.Visit(this.Value);
            }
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
            get { return ItemTypes.Property; }
        }

        /// <summary>
        /// Writes all six members, including OriginalValue, under the keys the deserialization
        /// constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Unique", this._unique);
            info.AddValue("ModifierAttributes", this._modifierAttributes);
            info.AddValue("ReturnType", this._returnType);
            info.AddValue("Value", this._value);
            info.AddValue("OriginalValue", this._originalValue);
            info.AddValue("References", this._references, typeof(ModelItemSet<RefBase>));
        }

        /// <summary>
        /// Combines the base hash with the same members Equals compares; OriginalValue is not
        /// included.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(base.GetHashCode(),
						this.ReturnType,
						this.Value,
						(int)this.ModifierAttributes,
						this.Unique,
						this.References);
        }

        /// <summary>
        /// Compares type, value, modifiers, unique flag and references after the base comparison;
        /// two properties that differ only in OriginalValue are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Property item;
            item = obj as Property;
            return item != null
                   && base.Equals(item)
                   && this.ReturnType.IsEqual(item.ReturnType)
                   && this.Value.IsEqual(item.Value)
                   && this.ModifierAttributes == item.ModifierAttributes
                   && this.Unique == item.Unique
                   && this.References.IsEqual(item.References);
        }
    }
}
