/*
 * Models a method declaration: an optional return type reference, a set of parameters and a set of
 * references. Every property change goes through ChangeProperty with an association type, and the
 * two sets can only be assigned by the constructors. The same three members are handled by binary
 * serialization (GetObjectData and the protected constructor), deep cloning, visitor traversal
 * (OnAccept) and equality and hashing. A Method converts implicitly to a MethodRef, and a null
 * Method converts to null.
 */
namespace SourceCode.ComponentModel
{
    #region Using Directives
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml.Serialization;
    using SourceCode.ComponentModel.Collections;
    #endregion

    [Serializable]
    [XmlRoot(ElementName = "m", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class Method : MemberItemBase, IReferableItem<MethodRef>
    {
        /// <summary>
        /// Created by each constructor or restored by deserialization; DebuggerName reads its Count
        /// with no null check, so it has to exist.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModelItemSet<Parameter> _parameters;

        /// <summary>
        /// References held by this method, created alongside the parameter set in the constructors.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModelItemSet<RefBase> _references;

        /// <summary>
        /// May be null: the public constructor accepts any returnType, and DebuggerName and
        /// OnAccept both check for null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TypeRef _returnType;

        internal override string DebuggerName 
        {
            get
            {
                var txt = new StringBuilder();
                if (this._returnType != null)
                {
                    txt.AppendFormat("{0} ", this._returnType.DebuggerDisplay);
                }
                txt.AppendFormat("{0}", base.DebuggerName);
                txt.AppendFormat("({0})", this._parameters.Count);
                return txt.ToString();
            }
        }

        /// <summary>
        /// Creates empty parameter and reference sets and marks the item as a declaration, without
        /// setting a return type.
        /// </summary>
        internal Method()
        {
            this.References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
            this.Parameters = new ModelItemSet<Parameter>("Parameters", AssociationType.Parameter);
            this.Association = AssociationType.Declaration;
        }

        /// <summary>
        /// Sets the return type and creates both sets before adding the parameters, because
        /// _parameters must exist before Add is called. Null entries are skipped, so Method("Add",
        /// ns, t, p1, null, p2) ends with two parameters.
        /// </summary>
        public Method(string name, string ns, TypeRef returnType, params Parameter[] parameters)
            : base(name, ns)
        {
            this.ReturnType = returnType;
            this.References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
            this.Parameters = new ModelItemSet<Parameter>("Parameters", AssociationType.Parameter);
            this.Association = AssociationType.Declaration;
            // The params array itself is null when a caller passes null explicitly.
            if (parameters != null)
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i] != null)
                    {
                        this._parameters.Add(parameters[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the same keys GetObjectData writes; renaming a key on one side breaks
        /// round-tripping.
        /// </summary>
        protected Method(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.ReturnType = (TypeRef)info.GetValue("ReturnType", typeof(TypeRef));
            this.Parameters = (ModelItemSet<Parameter>)info.GetValue("Parameters", typeof(ModelItemSet<Parameter>));
            this.References = (ModelItemSet<RefBase>)info.GetValue("References", typeof(ModelItemSet<RefBase>));
        }

        /// <summary>
        /// Each parameter and reference is cloned one by one and added to the clone's own sets, so
        /// the copy holds its own child items. The return type is cloned as well.
        /// </summary>
        protected override object OnClone()
        {
            var item = (Method)base.OnClone();
            foreach (Parameter p in this.Parameters)
            {
                item.Parameters.Add(p.CreateClone());
            }
            foreach (RefBase r in this.References)
            {
                item.References.Add(r.CreateClone());
            }
            item.ReturnType = this.ReturnType.CreateClone();

            return item;
        }

        public ComplexType DeclaringParent
        {
            // Resolved through GetParentOfType on every call rather than stored in a field.
            get { return this.GetParentOfType<ComplexType>(); }
        }

        public TypeRef ReturnType
        {
            get { return this._returnType; }
            // Tagged with AssociationType.ReturnType so that ChangeProperty can tell it apart from
            // parameters and references.
            set { this.ChangeProperty("ReturnType", ref this._returnType, value, AssociationType.ReturnType); }
        }

        public ModelItemSet<RefBase> References
        {
            get { return this._references; }
            // Private setter, so only the constructors can replace the set; callers change its
            // contents instead.
            private set { this.ChangeProperty("References", ref this._references, value, AssociationType.None); }
        }

        /// <summary>
        /// Returns a new MethodRef built from this method on every call.
        /// </summary>
        public MethodRef GetReference()
        {
            return new MethodRef(this);
        }

        public static implicit operator MethodRef(Method item)
        {
            if (item != null)
            {
                return item.GetReference();
            }
            return null;
        }

        public ModelItemSet<Parameter> Parameters
        {
            get { return this._parameters; }
            private set { this.ChangeProperty("Parameters", ref this._parameters, value, AssociationType.None); }
        }

        /// <summary>
        /// Visits the return type only when present, then hands the whole parameter and reference
        /// sets to the visitor as items in their own right.
        /// </summary>
        protected override void OnAccept(IVisitor visitor)
        {
            if (this._returnType != null)
            {
                visitor.Visit(this.ReturnType);
            }
            visitor.Visit(this.Parameters);
            visitor.Visit(this.References);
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
            get { return ItemTypes.Method; }
        }

        /// <summary>
        /// References is written with its declared generic type so that the deserialization
        /// constructor can cast it back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Parameters", this._parameters);
            info.AddValue("ReturnType", this.ReturnType);
            info.AddValue("References", this._references, typeof(ModelItemSet<RefBase>));
        }

        /// <summary>
        /// Combines the base hash with the same three members that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(base.GetHashCode(),
						this.ReturnType,
						this.Parameters,
						this.References);
        }

        /// <summary>
        /// Equal only to another Method that passes the base comparison and whose return type,
        /// parameters and references all match through IsEqual.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as Method;
            return item != null
                   && base.Equals(item)
                   && this.ReturnType.IsEqual(item.ReturnType)
                   && this.Parameters.IsEqual(item.Parameters)
                   && this.References.IsEqual(item.References);
        }
    }
}
