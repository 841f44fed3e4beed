/*
 * Builds the executable object for a list operation: Create wraps the operation context given at
 * construction in one ListExecutableObject, returns it, and also records it as the only entry of
 * Result.
 */
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Builders
{
    using System.Collections.Generic;

    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Linkables;

    internal class ListExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public ListExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {
            //// no base initialization needed
        }

        public IExecutableObject Create()
        {
            var executableObject = new ListExecutableObject(this.OperationContext);

            // Each call replaces Result with a new one-element list, so Result reflects only the
            // latest Create.
            this.Result = new List<IExecutableObject> { executableObject };
            return executableObject;
        }
    }
}
