/*
 * Builds one ListTemplateExecutableObject from the operation context and exposes it both as the
 * return value of Create and as a one-item Result list.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Builders
{
    internal class ListTemplateExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public ListTemplateExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        { }

        public IExecutableObject Create()
        {
            var executableObject = new ListTemplateExecutableObject(OperationContext);
            // Each call replaces Result instead of appending to it, so Result holds only the
            // latest object, and it is null until Create is first called.
            Result = new List<IExecutableObject>() { executableObject };

            return executableObject;
        }
    }
}
