namespace SourceCode.Management.Controls
{
    using System;

    using SourceCode.ComponentModel;

    /// <summary>
    /// Basic SharePoint artifact information object.
    /// </summary>
    public class SharePointInfo:NotifyPropertyChangedBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SharePointInfo class.
        /// </summary>
        /// <param name="underlyingItem">The underlying object reference.</param>
        public SharePointInfo(TypeRef underlyingItem)
        {
            // A reference is required, because Equals and GetHashCode read Reference without
            // checking for null.
            if (underlyingItem == null)
                throw new ArgumentNullException("underlyingItem");

            this.Reference = underlyingItem;
            DisplayName = underlyingItem.DisplayName;
            Name = underlyingItem.Name;
        }
        #endregion

        #region Properties
        public String DisplayName { get; private set; }
        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets or sets the description of the item.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets the corresponding object reference.
        /// </summary>
        public TypeRef Reference { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Determines if two SharePointInfo objects are equal.
        /// </summary>
        /// <param name="obj">Other object being compared.</param>
        /// <returns>True if the objects match; false otherwise.</returns>
        public override bool Equals(object obj)
        {
            var sp = obj as SharePointInfo;
            // Equality ignores case in both the reference name and the namespace. DisplayName and
            // Description play no part.
            return sp != null && (sp.Reference.Name.Equals(this.Reference.Name, StringComparison.OrdinalIgnoreCase) && sp.Reference.Namespace.Equals(this.Reference.Namespace, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Obtains the hash code.
        /// </summary>
        /// <returns>Hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes the same name and namespace that Equals compares. This keeps Distinct and
            // dictionary lookups consistent with Equals.
            return AdvancedMath.CalculateHashCode(new object[] {
                this.Reference.Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Reference.Name),
                this.Reference.Namespace == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.Reference.Namespace) });
        }
        #endregion

    }

    public class SharePointItemMapping : NotifyPropertyChangedBase
    {
        /// <summary>
        /// A new mapping starts as ActionRequired until a comparison changes it.
        /// </summary>
        SharePointItemMappingStatus _status = SharePointItemMappingStatus.ActionRequired;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SharePointItemMapping class.
        /// </summary>
        public SharePointItemMapping()
        {
        }
        #endregion

        #region Methods
        public virtual void Compare()
        {
        }
        #endregion

        public SharePointItemMappingStatus Status
        {
            get { return _status; }
            set
            {
                // Notifies only on a real change, so setting the same status again raises nothing.
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        public virtual void SetTarget(SharePointInfo info)
        {
        }
    }
    public class SharePointItemsBaseTreeItem : TreeItem
    {
        public SharePointItemsBaseTreeItem(SharePointInfo info) : base(info)
        {
        }
        public SharePointItemsBaseTreeItem(SharePointInfo info, MapSharePointItemsControlViewModel model) : base(info, model)
        {
        }
        public MapSharePointItemsControlViewModel Model { get { return (MapSharePointItemsControlViewModel)base.Model; } }
    }
}
