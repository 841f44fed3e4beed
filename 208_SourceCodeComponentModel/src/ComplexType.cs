using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;

using SourceCode.ComponentModel.Collections;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Defines a complex type, describing the object with it's members
    /// </summary>
#if (!SILVERLIGHT)
    [Serializable]
#endif
    [XmlRoot("ct", Namespace = "urn:SourceCode/ComponentModel")]
    [DebuggerDisplay("{DebuggerDisplay}")]
    public class ComplexType : MemberItemBase, IReferableItem<TypeRef>, IModelItemContainer
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TypeRef _baseType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ModelItemSet<MemberItemBase> _members;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        FileItem _definition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ModelItemSet<RefBase> _references;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Version _version;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Version _hostVersion;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ComplexTypeFlags _flags;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="ComplexType"/>
        /// </summary>
        public ComplexType()
        {
            Members = new ModelItemSet<MemberItemBase>("Members", AssociationType.Declaration);
            References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
            Association = AssociationType.Declaration;
        }

        /// <summary>
        /// Creates a new instance of <see cref="ComplexType"/> with a specified name and namespace
        /// </summary>
        public ComplexType(string name, string ns)
            : this(name, ns, null)
        { 
        }

        /// <summary>
        /// Creates a new instance of <see cref="ComplexType"/> with a specified name, namespace and parent type
        /// </summary>
        public ComplexType(string name, string ns, TypeRef baseType)
            : base(name, ns)
        {
            BaseType = baseType;
            Members = new ModelItemSet<MemberItemBase>("Members", AssociationType.Declaration);
            References = new ModelItemSet<RefBase>("References", AssociationType.Reference);
            Association = AssociationType.Declaration;
        }

        #endregion

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexType"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="P:Exception.HResult"/> is zero (0).</exception>
#if (!SILVERLIGHT)
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#endif
        protected ComplexType(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry entry = enumerator.Current;

                switch (entry.Name)
                {
                    case "Members":
                        Members = (ModelItemSet<MemberItemBase>)entry.Value;
                        break;

                    case "References":
                        References = (ModelItemSet<RefBase>)entry.Value;
                        break;

                    case "BaseType":
                        BaseType = (TypeRef)entry.Value;
                        break;

                    case "Definition":
                        Definition = (FileItem)entry.Value;
                        break;

                    case "Version":
                        Version = (Version)entry.Value;
                        break;

                    case "HostVersion":
                        HostVersion = (Version)entry.Value;
                        break;

                    case "Flags":
                        Flags = (ComplexTypeFlags)Convert.ToInt64(entry.Value);
                        break;

                    case "IsSystem":
                        Flags |= ComplexTypeFlags.System;
                        break;

                    case "IsDynamic":
                        Flags |= ComplexTypeFlags.Dynamic;
                        break;

                    case "IsDeployableItem":
                        Flags |= ComplexTypeFlags.Deployable;
                        break;
                }
            }
        }

        #endregion

        #region OnClone

        /// <summary>
        /// Clones this instance and returns a new copy
        /// </summary>
        protected override object OnClone()
        {
            ComplexType clone = (ComplexType)base.OnClone();
            foreach (var memberItem in Members)
                clone.Members.Add(memberItem.CreateClone<MemberItemBase>());

            foreach (var refItem in References)
                clone.References.Add(refItem.CreateClone<RefBase>());

            clone.BaseType = BaseType.CreateClone<TypeRef>();
            clone.Definition = Definition.CreateClone<FileItem>();
            clone.HostVersion = HostVersion.CreateClone<Version>();
            clone.Version = Version.CreateClone<Version>();
            clone.Flags = Flags;

            return clone;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Flags that apply to the complex type
        /// </summary>
        public ComplexTypeFlags Flags 
        {
            get { return _flags; }
            set 
            {
                ChangeProperty("Flags", ref _flags, value, AssociationType.None);
            }
        }

        /// <summary>
        /// Associated file definition for this type
        /// </summary>
        public FileItem Definition 
        { 
            get { return _definition; }
            set 
            { 
                ChangeProperty("Definition", ref _definition, value, AssociationType.Declaration); 
            } 
        }

        /// <summary>
        /// Gets a collection of members on this item
        /// </summary>
        public ModelItemSet<MemberItemBase> Members
        {
            get { return _members; }
            private set { ChangeProperty("Members", ref _members, value, AssociationType.None); }
        }

        /// <summary>
        /// Gets a collection of supplier and client references on this item
        /// </summary>
        public ModelItemSet<RefBase> References
        {
            get { return _references; }
            private set { ChangeProperty("References", ref _references, value, AssociationType.None); }
        }

        /// <summary>
        /// Gets and sets the parent type information
        /// </summary>
        public TypeRef BaseType
        {
            get { return _baseType; }
            set { ChangeProperty("BaseType", ref _baseType, value, AssociationType.BaseType); }
        }

        /// <summary>
        /// Gets and sets the version information
        /// </summary>
        public Version Version
        {
            get { return _version; }
            set { ChangeProperty("Version", ref _version, value, AssociationType.None); }
        }

        /// <summary>
        /// Gets and sets the version of the host that generated this item
        /// </summary>
        public Version HostVersion
        {
            get { return _hostVersion; }
            set { ChangeProperty("HostVersion", ref _hostVersion, value, AssociationType.None); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a reference to the current type
        /// </summary>
        /// <returns>A <see cref="TypeRef"/> instance referring to this type item
        /// </returns>
        public TypeRef GetReference()
        {
            return new TypeRef(this);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Performs a cast from <see cref="ComplexType"/> to <see cref="TypeRef"/>
        /// </summary>
        /// <param name="item">A reference to a <see cref="ComplexType"/> object</param>
        /// <returns>Returns a new instance of <see cref="TypeRef"/></returns>
        /// <remarks>This operator calls <see cref="ComplexType.GetReference"/> to create the new instance</remarks>
        public static implicit operator TypeRef(ComplexType item)
        {
            if (item == null)
                return null;
            return item.GetReference();
        }

        #endregion

        #region OnAccept

        /// <summary>
        /// Called when the current object accepts a visitor
        /// </summary>
        /// <param name="visitor">A reference to a <see cref="IVisitor"/> object</param>
        protected override void OnAccept(IVisitor visitor)
        {
            if (BaseType != null)
                visitor.Visit(BaseType);

            visitor.Visit(Members);
            visitor.Visit(References);

            if (Definition != null)
                visitor.Visit(Definition);
        }

        #endregion

        protected override TypedItemRefBase OnGetReference()
        {
            return GetReference();
        }

        #region Properties

        /// <summary>
        /// <value name="ModelItemType"/>
        /// </summary>
        public override ItemTypes ItemType
        {
            get { return ItemTypes.ComplexType; }
        }

        #endregion

        #region GetObjectData
        /// <summary>
        /// Sets the <see cref="T:SerializationInfo"/> with information about the current instance
        /// </summary>
        /// <param name="info">The <see cref="T:SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The <see cref="T:StreamingContext"/> for this serialization.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="SecurityException">The caller does not have the required permission.
        /// </exception>
#if (!SILVERLIGHT)
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#endif
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("References", _references, typeof(ModelItemSet<RefBase>));
            info.AddValue("Members", _members, typeof(ModelItemSet<MemberItemBase>));
            info.AddValue("BaseType", BaseType);
            info.AddValue("Definition", _definition);
            info.AddValue("Version", _version);
            info.AddValue("HostVersion", _hostVersion);
            info.AddValue("Flags", (long)_flags);
        }

        #endregion

        #region HashCode and Equals

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(
                base.GetHashCode(),
                BaseType,
                Members,
                References,
                Version,
                Flags);
        }

        /// <summary>
        /// Checks for equality between this and another object
        /// </summary>
        public override bool Equals(object obj)
        {
            ComplexType item = obj as ComplexType;

            if (item == null) return false;

            return (base.Equals(item)
                && BaseType.IsEqual(item.BaseType)
                && Definition.IsEqual(item.Definition)
                && Members.IsEqual(item.Members)
                && Flags == item.Flags
                && References.IsEqual(item.References)
                && Version.IsEqual(item.Version)
                );
        }

        #endregion

        #region IModelItemContainer Impl.

        IModelItemSet IModelItemContainer.Members
        {
            get { return Members; }
        }

        #endregion
    }
}
