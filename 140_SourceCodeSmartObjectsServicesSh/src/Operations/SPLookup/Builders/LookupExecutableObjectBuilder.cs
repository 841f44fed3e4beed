/*
 * Builds the executable object for a lookup operation from the operation context and also records
 * it as a one-item Result list.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Builders
{
    internal class LookupExecutableObjectBuilder : ExecutableObjectBuilderBase,
        IExecutableObjectBuilder<IExecutableObject>
    {
        public LookupExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
        }

        public IList<IExecutableObject> Result { get; private set; }

        /// <summary>
        /// Each call replaces Result with a new one-item list, so only the latest object is kept.
        /// </summary>
        public IExecutableObject Create()
        {
            var executableObject = new LookupExecutableObject(OperationContext);
            Result = new List<IExecutableObject> {executableObject};
            return executableObject;
        }
    }
}
