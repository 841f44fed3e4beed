/*
 * Builds the executable object for a library operation from the operation context held by the base
 * builder. It then records that object as the only entry of Result.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders
{
    internal class LibraryExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>, IFactory<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public LibraryExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {

        }

        public IExecutableObject Create()
        {
            var executableObject = new LibraryExecutableObject(OperationContext);
            // Each call to Create replaces Result with a new one-item list, so objects from
            // earlier calls are not kept.
            Result = new List<IExecutableObject>
            {
                executableObject
            };

            return executableObject;
        }
    }
}
