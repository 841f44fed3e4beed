/*
 * Wraps the builder's operation context in a single K2App executable object, returns it and also
 * keeps it as the only item in Result.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

#pragma warning disable 618

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Builders
{
    internal class K2AppExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public K2AppExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {
        }

        /// <summary>
        /// Each call creates a new object and replaces Result with a one-item list, so Result
        /// reflects only the latest call.
        /// </summary>
        public IExecutableObject Create()
        {
            var executableObject = new K2AppExecutableObject(OperationContext);
            Result = new List<IExecutableObject> { executableObject };
            return executableObject;
        }
    }
}
