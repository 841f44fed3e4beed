using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// A base class for all model references
    /// </summary>
#if (!SILVERLIGHT)
    [Serializable]
#endif
    [DebuggerDisplay("{DebuggerDisplay}")]
    public abstract class RefBase : ModelItemBase, ICloneable
    {
        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _required;

        #endregion

        #region DebuggerDisplay
        internal override string DebuggerDisplay
        {
            get
            {
                if (_required)
                    return String.Format("Required {0}", base.DebuggerDisplay);

                return base.DebuggerDisplay;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance with <see cref="P:RefBase.Required"/> set
        /// </summary>
        public RefBase()
        {
            _required = true;    // Most ref bases are required, make this convention
        }

        #endregion

        /// <summary>
        /// The namespace of the item referred to; a reference to no typed item has none.
        /// </summary>
        public virtual string Namespace
        {
            get { return null; }
            set { }
        }

        #region ISerializable

        /// <summary>
        /// Initializes a new instance of the <see cref="RefBase"/> class.
        /// </summary>
        /// <param name="info">The <see cref="T:SerializationInfo"/></param>
        /// <param name="context">The <see cref="StreamingContext"/></param>
        /// <exception cref="ArgumentNullException">
        ///     The <paramref name="info"/> parameter is null.
        /// </exception>
        /// <exception cref="SerializationException">
        ///     The class name is null or <see cref="P:Exception.HResult"/> is zero (0).
        /// </exception>
#if (!SILVERLIGHT)
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
#endif
        protected RefBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Required = info.GetBoolean("Required");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a boolean indicating if the reference is required
        /// </summary>
        /// <value>a boolean indicating if the reference is required</value>
        public bool Required
        {
            get { return _required; }
            set { 
                    ChangeProperty("Required", ref _required, value, AssociationType.None); 
                }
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
            info.AddValue("Required", _required);
        }

        object ICloneable.Clone()
        {
            return OnClone();
        }

        /// <summary>
        /// Clones this instance and returns a new copy
        /// </summary>
        protected virtual object OnClone()
        {
            var clone = (RefBase)GetInstanceOfType(ItemType);
            clone.Name = Name;
            clone.Required = Required;
            clone.Association = Association;

            return clone;
        }

        /// <summary>
        /// Finds a parent ref reference of the specified type. 
        /// e.g. all property references can be of type <see cref="PropertyRef"/>, method references can be of type <see cref="MethodRef"/> and so on
        /// </summary>
        /// <typeparam name="T">Specifies the generic type <see cref="RefBase"/> that the linkage target should be set to</typeparam>
        /// <returns>Returns a reference to type <typeparamref name="T"/> or null if a parent was not found of the requested type</returns>
        public T FindParentTargetOfType<T>()
            where T : RefBase
        {
            RefBase currentItem = this;

            while (currentItem != null)
            {
                switch (currentItem.ItemType)
                {
                    case ItemTypes.PropertyReference:
                        currentItem = ((PropertyRef)currentItem).Target;
                        break;

                    case ItemTypes.MethodReference:
                        currentItem = ((MethodRef)currentItem).Target;
                        break;

                    case ItemTypes.ParameterReference:
                        currentItem = ((ParameterRef)currentItem).GetParentOfType<MethodRef>();
                        break;

                    default:
                        currentItem = null;
                        break;
                }

                if (currentItem is T)
                    break;
            }

            return currentItem as T;
        }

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
                Required);
        }

        /// <summary>
        /// Checks for equality between this and another object
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as RefBase;

            if (item == null) return false;

            return (base.Equals(item)
                && Required.Equals(item.Required)
                );
        }

        #endregion
    }
}
