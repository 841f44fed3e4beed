namespace SourceCode.Workflow.Design.Shapes.View.DataItems
{
    using SourceCode.Framework.Design;
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;


	/// <summary>
	///		Used to store a reference of Business object's Property details.
	///		The IsSelected property of ShapeItemBase is used to display whether the property is used or not.
	/// </summary>
	public class ShapeItemReferencePropertyReference : ShapeItemBase
	{
		/// <summary>
		///		Constructor
		/// </summary>
		public ShapeItemReferencePropertyReference ()
		{
		}

        #region Public Properties
        /// <summary>
        ///		Used to display the string path of the Business Property in the BOM.
        /// </summary>
        public string PropertyReference 
		{ 
			// This is a plain field with no change notification, unlike the K2Field-based items.
			get
			{
                return _propertyReference;
			}
			set
			{
                _propertyReference = value;
			}
		}

        string _propertyReference;
        string _propertySystemName;

        /// <summary>
        ///		Used to display the string path of the Business Property in the BOM.
        /// </summary>
        public string PropertySystemName
        {
            get
            {
                return _propertySystemName;
            }
            set
            {
                _propertySystemName = value;
            }
        }

		#endregion

        /// <summary>
        /// Both strings are always written, even when null. Load restores only the ones that are
        /// present.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("PropertyReference", PropertyReference);
            content.SetProperty("PropertySystemName", PropertySystemName);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("PropertyReference"))
            {
                PropertyReference = content.GetPropertyAsString("PropertyReference");
            }

            if (content.HasProperty("PropertySystemName"))
            {
                PropertySystemName = content.GetPropertyAsString("PropertySystemName");
            }
        }
    }
}
