/*
 * Describes the event service object. The base class is given the event service object definition,
 * and this class supplies its properties and methods. AddProperties registers the shared
 * definitions for site, list, host and receiver data. AddMethods delegates to an
 * EventServiceObjectMethodBuilder created once per builder.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Builders
{
    using Microsoft.SharePoint.Client;
    using SourceCode.Logging;
    using SmartObjects.Services.SharePoint.Operations.Describe.Builders;
    using ServiceSDK.Objects;
    using SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
    using SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;

    internal class EventServiceObjectBuilder : ServiceObjectBuilderBase
    {
        /// <summary>
        /// Created in the constructor and reused by every AddMethods call on this instance.
        /// </summary>
        private EventServiceObjectMethodBuilder _eventServiceObjectMethodBuilder;

        internal EventServiceObjectBuilder(IOperationContext executionContext, Configuration serviceSettings,
            ILogger logger)
            : base(executionContext, serviceSettings, logger, ManagementServiceObjectDefinitions.EventServiceObject)
        {
            _eventServiceObjectMethodBuilder = new EventServiceObjectMethodBuilder();
        }

        public override void AddProperties(ServiceObject serviceObject)
        {
            serviceObject.AddProperty(PropertyDefinitions.SubSiteRelativeUrl);
            serviceObject.AddProperty(PropertyDefinitions.ListId);
            serviceObject.AddProperty(PropertyDefinitions.SiteId);
            serviceObject.AddProperty(PropertyDefinitions.HostId);
            serviceObject.AddProperty(PropertyDefinitions.EventReceiverId);
            serviceObject.AddProperty(PropertyDefinitions.EventReceiverName);
            // EventReceiverType is rebuilt here as a Number property with the System.Int32 type.
            // Only the name and display name come from the shared definition, and the description
            // is left empty.
            serviceObject.AddProperty(new Property(PropertyDefinitions.EventReceiverType.Name,
                "System.Int32",
                ServiceSDK.Types.SoType.Number,
                new MetaData(PropertyDefinitions.EventReceiverType.DisplayName,
                    string.Empty)));
            serviceObject.AddProperty(PropertyDefinitions.RemoteReceiverTypes);
            serviceObject.AddProperty(PropertyDefinitions.RemoteEventReceiverUrl);
            serviceObject.AddProperty(PropertyDefinitions.ExtraData);
            serviceObject.AddProperty(PropertyDefinitions.Synchronization);
            // SequenceNumber is rebuilt the same way as a Number property with the System.Int32
            // type. Any type on its shared definition is not used for this object.
            serviceObject.AddProperty(new Property(PropertyDefinitions.SequenceNumber.Name,
                "System.Int32",
                ServiceSDK.Types.SoType.Number,
                new MetaData(PropertyDefinitions.SequenceNumber.DisplayName,
                    string.Empty)));
            // The singular RemoteReceiverType is added alongside the plural RemoteReceiverTypes.
            // RegisterEventExecutionPlan reads the plural one as a semicolon-separated list.
            serviceObject.AddProperty((PropertyDefinitions.RemoteReceiverType));
        }

        public override void AddMethods(ServiceObject serviceObject)
        {
            var methods = _eventServiceObjectMethodBuilder.Create();
            serviceObject.AddMethods(methods);
        }
    }
}
