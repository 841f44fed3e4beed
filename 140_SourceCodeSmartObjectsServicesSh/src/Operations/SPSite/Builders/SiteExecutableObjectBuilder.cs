using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders
{
    /// <summary>
    /// Site ExecutableObjectBuilder.
    /// </summary>
    internal class SiteExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        /// <summary>
        /// Initializes a new instance of the SiteExecutableObjectBuilder class.
        /// </summary>
        /// <param name="executionInfo">The executionInfo object.</param>
        public SiteExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public IList<IExecutableObject> Result { get; private set; }

        /// <summary>
        /// Creates IExecutableObject.
        /// </summary>
        /// <returns>IExecutableObject.</returns>
        public IExecutableObject Create()
        {
            // Each call builds a fresh executable object bound to the operation context given at
            // construction, so several calls share that one context.
            var executableObject = new SiteExecutableObject(this.OperationContext);

            // Result is replaced rather than appended, so after several calls it holds only the
            // object from the most recent Create.
            this.Result = new List<IExecutableObject>() { executableObject };

            return executableObject;
        }
    }
}
