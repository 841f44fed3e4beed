using SourceCode.Configuration;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Associations
{
    /// <summary>
    /// <see cref="Association"/> definition.
    /// </summary>
    /// <seealso cref="SourceCode.Workflow.Design.Associations.AssociationsPropertyDefinition"/>
	public class AssociationsWizardDefinition : WizardDefinition
	{
        #region Fields
        
        /// <summary>
        /// Null or empty means no specific association is opened for modification, and nothing is
        /// saved for it.
        /// </summary>
        private string _modifyAssociationName;
		#endregion

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AssociationsWizardDefinition"/> class.
		/// </summary>
		public AssociationsWizardDefinition()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssociationsWizardDefinition"/> class.
		/// </summary>
		public AssociationsWizardDefinition(WizardElement registeredWizard) : base(registeredWizard)
		{
		}
		#endregion

		#region Public Properties
			
        /// <summary>
        /// Determine if the modification dialog should be opened to manage a specific association.
        /// </summary>
        public string ModifyAssociationName
        {
            get { return _modifyAssociationName; }
            set { OnNotifyPropertyChanged("ModifyAssociationName", ref _modifyAssociationName, value); }
        }
		#endregion

		#region IPersistable Members

		/// <summary>
		/// Called by Save() to allow the object to add any required information to the serialization chain.
		/// </summary>
		/// <param name="content">The interface used when setting properties onto the object.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);

            // An empty name is not saved, so it loads back as null.
            if (!string.IsNullOrEmpty(_modifyAssociationName))
            {
                content.SetProperty("ModifyAssociationName", _modifyAssociationName);
            }
		}

		/// <summary>
		/// Called by Load() to allow the object to retrieve any required information from the serialization chain.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

            if (content.HasProperty("ModifyAssociationName"))
            {
                _modifyAssociationName = content.GetPropertyAsString("ModifyAssociationName");
            }
		}
		#endregion
		#region Overrides

		/// <summary>
		/// Returns a copy of the object.
		/// </summary>
		public override T Clone<T>()
		{
			AssociationsWizardDefinition newObject = base.Clone<AssociationsWizardDefinition>();

            // Strings are immutable, so sharing the reference is enough for the copy.
            newObject._modifyAssociationName = _modifyAssociationName;

			return newObject as T;
		}



		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
            _modifyAssociationName = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
