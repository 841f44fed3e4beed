/*
 * Abstract base for builders that return a whole set of service objects from one call. It keeps no
 * state, so each subclass holds its own context, settings and logger.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
    internal abstract class ServiceObjectsBuilderBase : IServiceObjectsBuilder
    {
        public abstract IList<ServiceObject> CreateServiceObjects();
    }
}
