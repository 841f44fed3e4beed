using System;
using System.Linq;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Options;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// A base data adapter.
    /// </summary>
    public abstract class DataAdapter : DesignerNameSetObject, IDataAdapter
    {
        #region Fields (1)

        /// <summary>
        /// The constructor always overwrites this default with the option it is given.
        /// </summary>
        private readonly AdapterOptions _option = AdapterOptions.SubmitData;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapter"/> class.
        /// </summary>
        /// <param name="name">The name of the adapter.</param>
        /// <param name="option">The option of the adapter.</param>
        public DataAdapter(string name, AdapterOptions option)
            : base(name)
        {
            _option = option;
        }

        #endregion Constructors

        #region Properties (3)

        /// <summary>
        /// Gets or sets the name of the adapter.
        /// </summary>
        public new virtual string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // An adapter owned by a data object always takes that object's name, and the given
                // value is ignored. This keeps the pair under one name.
                if (Parent is IDataObject)
                    base.Name = (Parent as IDataObject).Name;
                else
                    base.Name = value;
            }
        }

        /// <summary>
        /// Gets the data adapter type.
        /// </summary>
        public AdapterOptions Option
        {
            get
            {
                return _option;
            }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (1) 

        /// <summary>
        /// Checks the existence of an data adapter's name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True or false</returns>
        public override bool NameExists(string name)
        {
            // Uniqueness is checked against the solution's data connections. For a submit option,
            // that is the solution two parents up. Adapters owned by a data object, or with no
            // parent, never report a clash.
            if (Parent == null)
                return false;
            else if (Parent is IDataObject)
                return false;
            else if (Parent is ISolution)
                return (Parent as ISolution).DataConnections.Contains(name);
            else if (Parent is SubmitOptions)
                return (Parent as SubmitOptions).Parent.Parent.DataConnections.Contains(name);
            else
                return false;
        }
        #endregion Methods

        /// <summary>
        /// Adapters never block removal through dependencies.
        /// </summary>
        public override bool HasDependencies()
        {
            return false;
        }

        #region Methods (1)

        // Internal Methods (1) 
        /// <summary>
        /// Gets a reference to the data connection's solution.
        /// Returns null if there is no parent for the data connection.
        /// </summary>
        internal Solution GetSolution()
        {
            // Walks up to the owning solution through a data object or submit options. Returns
            // null for any other parent, so callers must handle null.
            if (Parent == null)
                return null;
            else if (Parent is DataObject)
                return (Parent as DataObject).Parent;
            else if (Parent is Solution)
                return Parent as Solution;
            else if (Parent is SubmitOptions)
                return (Parent as SubmitOptions).Parent.Parent;
            else
                return null;
        }

        #endregion Methods
    }
}
