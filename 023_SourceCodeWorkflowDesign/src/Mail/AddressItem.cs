/*
 * Holds one mail recipient entry: an address type plus a K2Field, attached as a persistable child
 * of a container. OnSave and OnLoad use the keys "AddressType" and "K2Field". The K2Field is
 * written only when K2Field.IsNullOrEmpty reports false. On load, a missing key leaves the current
 * value in place. Clone copies both values onto the object returned by the base clone.
 */
using System;
using SourceCode.Framework.Deployment;
using System.ComponentModel;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Mail
{
    /// <summary>
	/// This class holds an Address item for sending mail.
	/// </summary>
    public class AddressItem : PersistableContainerObject
    {

        private MailEventItem.eAddressType _addressType;
        private K2Field _K2Field;
        #region Constructors
        /// <summary>
        /// New items start as User addresses with a K2Field owned by this item, so callers can read
        /// the field without a null check.
        /// </summary>
        public AddressItem()
        {
            this.AddressType = MailEventItem.eAddressType.User;
            this.K2Field = new K2Field(this);
        }

        /// <summary>
        /// The parent is assigned after this() runs, so the defaults already exist when the item
        /// joins its container.
        /// </summary>
        public AddressItem(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the AddressType indicator, i.e., User or Role.
        /// </summary>
        public MailEventItem.eAddressType AddressType
        {
            get { return _addressType; }
            set
            {
                this.OnNotifyPropertyChanged<MailEventItem.eAddressType>(
                    "AddressType",
                    ref _addressType,
                    value
                    );
            }
        }

        /// <summary>
        /// Gets K2Field Object
        /// </summary>
        public K2Field K2Field
        {
            get
            {
                // The field is rebuilt here whenever it is null, including after a caller sets
                // null, so the getter never returns null.
                if (this._K2Field == null)
                {
                    this._K2Field = new K2Field(this);
                }
                return _K2Field;
            }

            set
            {
                this.OnNotifyPropertyChanged<K2Field>("K2Field", ref _K2Field, value, true);
            }
        }

        protected override IEnumerable ContainedList
        {
            // An address item owns no child items, so it exposes no contained list.
            get { return null; }
        }

        #endregion

        #region IEditable Members

        public override T Clone<T>()
        {
            AddressItem clone = base.Clone<AddressItem>();
            // An empty field is not cloned. The clone then keeps whatever K2Field the base clone
            // produced, and its getter still yields a non-null field.
            if (!K2Field.IsNullOrEmpty(this._K2Field))
            {
                clone.K2Field = this._K2Field.Clone<K2Field>();
            }

            clone.AddressType = this.AddressType;

            return clone as T;
        }

        #endregion

        #region Dispose methods
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("AddressType"))
            {
                // This writes the backing field directly, skipping the AddressType setter.
                _addressType = (MailEventItem.eAddressType)content.GetPropertyAsEnum("AddressType", typeof(MailEventItem.eAddressType));
            }
            if (content.HasProperty("K2Field"))
            {
                // The "as" cast gives null if the stored object is not a K2Field. The getter then
                // creates a fresh one on next read.
                this.K2Field = content.GetPropertyAsPersistableObject("K2Field") as K2Field;
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // AddressType is always written. An empty K2Field is left out, so loading it keeps the
            // field the constructor made.
            content.SetProperty("AddressType", _addressType);
            if (!K2Field.IsNullOrEmpty(this._K2Field))
            {
                content.SetProperty("K2Field", this._K2Field);
            }
        }
        #endregion
    }
}
