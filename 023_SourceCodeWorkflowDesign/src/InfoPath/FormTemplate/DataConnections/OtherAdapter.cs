namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents another type of adapter used to read queries.
    /// This adapter can only be used in the .xsn file and canno
    /// be viewed or edited.
    /// </summary>
    public class OtherAdapter : DataAdapter
    {
        #region Constructors (1)

        /// <summary>
        /// Read-only. The name has no setter here and editing is refused.
        /// </summary>
        internal OtherAdapter(string name, AdapterOptions option)
            : base(name, option) { }

        #endregion Constructors

        #region Properties (1)

        /// <summary>
        /// Gets the name of the other adapter.
        /// </summary>
        public new string Name
        {
            get
            {
                return base.Name;
            }
        }

        #endregion Properties

        #region Methods (1)

        // Public Methods (1) 

        public override bool SupportEditing()
        {
            // Designers must treat this adapter as fixed.
            return false;
        }

        #endregion Methods
    }
}
