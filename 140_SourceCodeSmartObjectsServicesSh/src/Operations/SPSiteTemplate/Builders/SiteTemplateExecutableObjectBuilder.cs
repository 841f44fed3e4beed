/*
 * Builds the single executable object for a site template operation from the operation context
 * held by the base class, returning it and also recording it as a one-element list in Result.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Builders
{
    internal class SiteTemplateExecutableObjectBuilder :
        ExecutableObjectBuilderBase,
        IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public SiteTemplateExecutableObjectBuilder(
            IOperationContext executionInfo) : base(executionInfo)
        {
        }

        /// <summary>
        /// Used for creating a single executable object
        /// </summary>
        /// <returns></returns>
        public IExecutableObject Create()
        {
            var executableObject = new SiteTemplateExecutableObject(OperationContext);

            // Result is replaced on each call, so it only ever holds the object from the latest
            // Create.
            Result = new List<IExecutableObject>
            {
                executableObject
            };

            return executableObject;
        }
    }
}
