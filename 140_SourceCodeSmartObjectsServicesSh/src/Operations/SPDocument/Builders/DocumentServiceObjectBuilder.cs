/*
 * Adds the document methods to a service object. A method builder is made from the field service
 * properties and the list, its methods are added first, and then the inherited content builder
 * adds its own methods to the same object.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders
{
    /// <summary>
    /// The DocumentServiceObjectBuilder is used to add document service objects
    /// </summary>
    internal class DocumentServiceObjectBuilder : ContentServiceObjectBuilder
    {
        /// <summary>
        /// The constructor holds no state of its own. Every argument goes to
        /// ContentServiceObjectBuilder, which exposes the FieldServiceProperties and K2List members
        /// used below.
        /// </summary>
        internal DocumentServiceObjectBuilder(IOperationContext operationContext, Configuration serviceSettings, ILogger logger, IServiceObjectDefinition serviceObjectDefinition, IK2List k2List, IList<IK2Field> k2Fields) : base(operationContext, serviceSettings, logger, serviceObjectDefinition, k2List, k2Fields)
        {
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            DocumentServiceObjectMethodBuilder documentServiceObjectMethodBuilder = new DocumentServiceObjectMethodBuilder(FieldServiceProperties.ToList(), K2List);
            IList<Method> genericMethods = documentServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(genericMethods);
            // Calling the base last puts the document methods on the service object before the
            // inherited ones.
            base.AddMethods(serviceObject);
        }


    }
}
