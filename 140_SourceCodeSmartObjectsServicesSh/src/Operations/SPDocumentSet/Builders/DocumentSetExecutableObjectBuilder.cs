/*
 * Wraps the operation context held by the base class in a DocumentSetExecutableObject.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Builders
{
    /// <summary>
    /// Class for building a document set executable object
    /// </summary>
    internal class DocumentSetExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public DocumentSetExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo) { }

        /// <summary>
        /// Each call builds a new object and replaces Result with a one-item list holding it, so
        /// Result stays null until the first call.
        /// </summary>
        public IExecutableObject Create()
        {
            var context = new DocumentSetExecutableObject(OperationContext);
            Result = new List<IExecutableObject> { context };
            return context;
        }
    }
}
