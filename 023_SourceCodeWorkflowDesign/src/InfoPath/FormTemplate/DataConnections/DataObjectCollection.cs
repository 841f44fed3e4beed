using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents data object collection.
    /// </summary>
    public class DataObjectCollection : DesignerNameCollection
    {
        #region Constructors (1)

        /// <summary>
        /// Holds data objects only. Adding them performs no adapter check, since each data object
        /// checks its own adapter.
        /// </summary>
        internal DataObjectCollection(Solution parent)
            : base(parent) { }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Gets/Sets a data object by using the index.
        /// </summary>
        internal DataObject this[int index]
        {
            get
            {
                return base[index] as DataObject;
            }
            set
            {
                base[index] = value as IDesignerNameObject;
            }
        }
        /// <summary>
        /// Gets/Sets a data object by using the index.
        /// </summary>
        public DataObject this[string name]
        {
            get
            {
                return base[name] as DataObject;
            }
            set
            {
                base[name] = value as IDesignerNameObject;
            }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (1) 

        /// <summary>
        /// Checks whether the collection contains a data object.
        /// </summary>
        /// <param name="name">The name of the data object.</param>
        /// <returns>True or false.</returns>
        public bool Contains(string name)
        {
            return base.Contains(name);
        }

        // Internal Methods (3) 

        /// <summary>
        /// Adds a data object.
        /// </summary>
        /// <param name="item">The data object.</param>
        /// <returns>The position of the new item in the collection.</returns>
        internal int Add(DataObject item)
        {
            return base.Add(item);
        }
        internal int IndexOf(string name)
        {
            return base.IndexOf(name);
        }
        /// <summary>
        /// Removes a data object from the collection.
        /// </summary>
        /// <param name="name">The name of the data object.</param>
        internal void Remove(string name)
        {
            DataObject dataObject = this[name];

            FileCollection packageFiles = null;
            // The package files are taken from the parent solution before removal, while the
            // parent is still set.
            if (dataObject != null)
                packageFiles = dataObject.Parent.PackageFiles;

            base.Remove(name);

            // An unknown name is a no-op once the base removal has run.
            if (dataObject == null)
                return;

            // Each schema file that exists is removed from the package together with the object,
            // so the package stays in step.
            if (dataObject.SchemaFiles.MainSchema != null)
                packageFiles.Remove(dataObject.SchemaFiles.MainSchema.Name);

            if (dataObject.SchemaFiles.ImportSchema != null)
                packageFiles.Remove(dataObject.SchemaFiles.ImportSchema.Name);

            if (dataObject.SchemaFiles.InputOutputParamsSchema != null)
                packageFiles.Remove(dataObject.SchemaFiles.InputOutputParamsSchema.Name);

            // A web service adapter's input source is also removed. It was added through this data
            // object's solution.
            if (dataObject.Adapter is WebServiceAdapter)
                packageFiles.Remove((dataObject.Adapter as WebServiceAdapter).Operation.InputSource.Name);
        }

        #endregion Methods
    }
}
