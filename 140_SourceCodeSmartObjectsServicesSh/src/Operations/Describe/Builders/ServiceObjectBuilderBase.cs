/*
 * Base for builders that turn one service object definition into a single active SmartObject
 * service object. CreateServiceObjects copies the definition's name, display name and type and
 * adds its service properties. It then calls the subclass's AddProperties and AddMethods, in that
 * order, and returns a one-item list. Subclasses may override CreateServiceObjects, and they reach
 * the shared context, settings, logger and definition through the privately set properties.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
    internal abstract class ServiceObjectBuilderBase : IServiceObjectBuilder
    {
        internal DescribeOperationContext DescribeOperationContext { get; private set; }
        internal Configuration ServiceSettings { get; private set; }
        internal ILogger Logger { get; private set; }
        public IServiceObjectDefinition ServiceObjectDefinition { get; private set; }

        internal ServiceObjectBuilderBase(IOperationContext operationContext,
            Configuration serviceSettings,
            ILogger logger,
            IServiceObjectDefinition serviceObjectDefinition)
        {
            // The cast throws InvalidCastException if any other kind of IOperationContext is
            // passed.
            this.DescribeOperationContext = (DescribeOperationContext)operationContext;
            this.ServiceSettings = serviceSettings;
            this.Logger = logger;
            this.ServiceObjectDefinition = serviceObjectDefinition;
        }

        public virtual IList<ServiceObject> CreateServiceObjects()
        {
            var serviceObject = new ServiceObject()
            {
                Name = ServiceObjectDefinition.Name,
                MetaData =
                {
                    DisplayName = ServiceObjectDefinition.DisplayName
                },
                Type = ServiceObjectDefinition.Type,
                Active = true
            };
            serviceObject.AddServiceObjectProperties(ServiceObjectDefinition.ServiceProperties);
            // AddProperties runs before AddMethods, so methods can refer to properties that are
            // already on the object.
            AddProperties(serviceObject);
            AddMethods(serviceObject);
            return new List<ServiceObject>() { serviceObject };
        }

        public abstract void AddProperties(ServiceObject serviceObject);
        public abstract void AddMethods(ServiceObject serviceObject);

    }
}
