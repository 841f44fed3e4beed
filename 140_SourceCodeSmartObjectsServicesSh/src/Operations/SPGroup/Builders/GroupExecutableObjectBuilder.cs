/*
 * Creates the group executable object from the shared operation context and returns it, while also
 * recording it as the only entry of Result.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders
{
    internal class GroupExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public GroupExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
        }

        public IExecutableObject Create()
        {
            var siteExecutableObject = new GroupExecutableObject(OperationContext);

            // Result stays null until Create runs, and each call replaces it with a fresh one-item
            // list.
            Result = new List<IExecutableObject> { siteExecutableObject };

            return siteExecutableObject;
        }
    }
}
