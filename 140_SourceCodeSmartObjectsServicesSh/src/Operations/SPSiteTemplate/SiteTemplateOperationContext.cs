/*
 * Carries the operation context for a site template method, adding the Title input value to what
 * the base context holds.
 */
using System.Collections.Generic;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate
{
    internal class SiteTemplateOperationContext : ExecutionOperationContext
    {
        /// <summary>
        /// Gets the Title property value.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The base constructor gets null as its final argument. Title is then copied once from the
        /// Title input property, so later changes to the inputs do not change it.
        /// </summary>
        public SiteTemplateOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase) : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            this.Title = ServiceObjectHelper.GetPropertyValue("Title", this.InputProperties);
        }
    }
}
