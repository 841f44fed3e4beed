/*
 * Creates the single executable object for a recycle bin operation from the context given at
 * construction, and records it as the only entry in Result.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Builders
{
    internal class RecycleBinExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public RecycleBinExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        { }

        public IList<IExecutableObject> Result { get; private set; }

        public IExecutableObject Create()
        {
            var executable = new RecycleBinExecutableObject(OperationContext);

            // Each Create call replaces Result with a new one-item list, so Result stays null
            // until Create has run.
            Result = new List<IExecutableObject> { executable };

            return executable;
        }
    }
}
