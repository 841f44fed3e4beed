using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomy.Builders
{
    /// <summary>
    /// Creates an instance of an TaxonomyExecutableObject
    /// </summary>
    internal class TaxonomyExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        /// <summary>
        /// The result
        /// </summary>
        public IList<IExecutableObject> Result { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyExecutableObjectBuilder" /> class.
        /// </summary>
        /// <param name="executionInfo">The execution information.</param>
        public TaxonomyExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {
        }

        /// <summary>
        /// Creates an instance of the a IExecutableObject type.
        /// </summary>
        /// <returns>
        /// An instance of an IExecutableObject.
        /// </returns>
        public IExecutableObject Create()
        {
            // The object is built from the context given to the base class, so it sees the same
            // context this builder was given.
            TaxonomyExecutableObject exeObj = new TaxonomyExecutableObject(OperationContext);
            // Each call replaces Result with a new one-item list, so it always holds only the
            // object from the most recent call.
            Result = new List<IExecutableObject>() { exeObj };
            return exeObj;
        }
    }
}
