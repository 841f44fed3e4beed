/*
 * Wraps the operation context held by ExecutableObjectBuilderBase in a single
 * RoleExecutableObject. Create both returns that object and records it as the only entry of
 * Result.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRole.Builders
{
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Factories;

    using SourceCode.SmartObjects.Services.ServiceSDK;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    using Properties = SourceCode.SmartObjects.Services.SharePoint.Properties;

    internal class RoleExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public RoleExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
            // Nothing to do here.
        }

        public IExecutableObject Create()
        {
            var recycleBinExecutableObject = new RoleExecutableObject(OperationContext);
            // Result stays null until Create runs, and each call replaces it with a new one-item
            // list instead of appending to the previous one.
            Result = new List<IExecutableObject> {recycleBinExecutableObject};
            return recycleBinExecutableObject;
        }
    }
}
