using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Builders
{
    /// <summary>
    /// Creates an instance of an TaxonomyFieldExecutableObject
    /// </summary>
    internal class TaxonomyFieldExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        /// <summary>
        /// The result
        /// </summary>
        public IList<IExecutableObject> result { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonomyFieldExecutableObjectBuilder" /> class.
        /// </summary>
        /// <param name="executionInfo">The execution information.</param>
        public TaxonomyFieldExecutableObjectBuilder(IOperationContext executionInfo)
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
            TaxonomyFieldExecutableObject exeObj = new TaxonomyFieldExecutableObject(OperationContext);
            // Each call replaces result with a new one-item list holding only the newest object.
            result = new List<IExecutableObject>() { exeObj };
            // The object returned is the same instance stored in result.
            return exeObj;
        }
    }
}
