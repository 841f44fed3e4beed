using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents data adapter collection.
    /// </summary>
    public class DataAdapterCollection : DesignerNameCollection
    {
        #region Constructors (1)

        /// <summary>
        /// Holds only submit adapters. Add rejects receive adapters.
        /// </summary>
        internal DataAdapterCollection(Solution parent)
            : base(parent) { }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Gets/Sets an adapter by using the index.
        /// </summary>
        internal DataAdapter this[int index]
        {
            get
            {
                return base[index] as DataAdapter;
            }
            set
            {
                base[index] = value as IDesignerNameObject;
            }
        }
        /// <summary>
        /// Gets/Sets an adapter by using the index.
        /// </summary>
        public DataAdapter this[string name]
        {
            get
            {
                return base[name] as DataAdapter;
            }
            set
            {
                base[name] = value as IDesignerNameObject;
            }
        }

        #endregion Properties

        #region Methods (4)

        // Internal Methods (3) 

        /// <summary>
        /// Adds a data connection.
        /// </summary>
        /// <param name="item">The data connection.</param>
        /// <returns>The position of the new item in the collection.</returns>
        internal int Add(DataAdapter item)
        {
            // Throws ArgumentException unless the adapter's option is SubmitData. A null item is
            // passed on to the base validation.
            ValidateArgument("IsCorrectAdapter", "item", item);
            return base.Add(item);
        }
        internal int IndexOf(string name)
        {
            return base.IndexOf(name);
        }
        /// <summary>
        /// Removes a data adapter from the collection.
        /// </summary>
        /// <param name="name">The name of the adapter.</param>
        internal void Remove(string name)
        {
            DataAdapter adapter = this[name];

            // The package files are captured before removal, because the adapter's parent link may
            // no longer lead to the solution after it leaves the collection.
            FileCollection packageFiles = null;
            if (adapter != null)
                packageFiles = adapter.GetSolution().PackageFiles;

            base.Remove(name);

            // A web service adapter also owns an input source file in the package. It is removed
            // here so no orphan file is left. This relies on the adapter having had a solution, or
            // packageFiles stays null.
            if (adapter is WebServiceAdapter)
                packageFiles.Remove((adapter as WebServiceAdapter).Operation.InputSource.Name);
        }

        // Public Methods (1) 
        /// <summary>
        /// Checks whether the collection contains a data adapter.
        /// </summary>
        /// <param name="name">The name of the data adapter.</param>
        /// <returns>True or false.</returns>
        public bool Contains(string name)
        {
            return base.Contains(name);
        }

        // Protected Methods (1) 

        /// <summary>
        /// Validates an argument.
        /// </summary>
        /// <param name="key">The key identifier of the method to invoke to validate the argument.</param>
        /// <param name="name">The name of the argument.</param>
        /// <param name="value">The value of the argument.</param>
        protected override void ValidateArgument(string key, string name, object value)
        {
            // This check only applies under the "IsCorrectAdapter" key. Every key still goes on to
            // the base validation.
            if (key.CompareTo("IsCorrectAdapter") == 0)
                if (value != null)
                    if (((DataAdapter)value).Option != AdapterOptions.SubmitData)
                        throw new ArgumentException("Only a submit adapter is allowed.", name);
            base.ValidateArgument(key, name, value);
        }

        #endregion Methods
    }
}
