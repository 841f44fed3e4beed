using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using Context = SourceCode.SharePoint15.Client.Context;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem
{
    internal class ListItemOperationContext : ExecutionOperationContext
    {
        #region Properties
        /// <summary>
        /// Only populated input properties become query fields, so unset inputs never constrain the
        /// query.
        /// </summary>
        public IList<RuntimeField> QueryFields { get; private set; }

        /// <summary>
        /// Stays 0 when paging is off, which the else branch relies on to mean streaming.
        /// </summary>
        public uint PageSize { get; private set; }

        public uint PageNumber { get; private set; }

        public string MethodFilter { get; set; }

        public Dictionary<string, string> OrderBy { get; set; }

        /// <summary>
        /// The sharepoint list used in this operation context, this will be null until set by the execution plan.
        /// </summary>
        public List List { get; set; }

        /// <summary>
        /// The sharepoint content type used in this operation context, this will be null until set by the execution plan.
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>
        /// Returns the relative site url.
        /// </summary>
        public string RelativeSiteUrl { get; set; }

        /// <summary>
        /// Returns the list name.
        /// </summary>
        public string ListName { get; set; }

        /// <summary>
        /// Returns the base template of the list of interest.
        /// </summary>
        public int BaseTemplate { get; set; }

        /// <summary>
        /// Returns the base type of the list of interest.
        /// </summary>
        public string BaseType { get; set; }

        /// <summary>
        /// Returns the list Guid.
        /// </summary>
        public Guid ListId { get; set; }
        #endregion

        #region Constructors

        public ListItemOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ILogger logger, Context context, Method method, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            QueryFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(context, InputProperties);

            //
            // Only set these values if paging is enabled, otherwise we want to implement streaming behaviour.
            //
            if (serviceAssemblyBase.ServicePackage.PagingEnabled())
            {
                // The casts to uint assume the package never reports negative paging values.
                PageNumber = (uint)serviceAssemblyBase.ServicePackage.PageNumber;
                PageSize = (uint)serviceAssemblyBase.ServicePackage.PageSize;
                // Tells the host this service applies paging itself, so it must not page the
                // results again.
                serviceAssemblyBase.HandledPaging = true;
            }
            else
            {
                // Reset explicitly so the host pages or streams the full result itself.
                serviceAssemblyBase.HandledPaging = false;
            }

            //
            // Based on the ServicePackage, try to get the OrderBy dictionary.
            //
            OrderBy = serviceAssemblyBase.ServicePackage.OrderByEnabled() ? serviceAssemblyBase.ServicePackage.OrderBy : null;

            //
            // Service Instance-specific properties.
            //
            RelativeSiteUrl = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["RelativeSiteUrl"].ToString();
            // All instance settings come from the first service object only; a missing key throws
            // instead of yielding null.
            ListName = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListName"].ToString();
            // Throws FormatException if the stored template is not an integer.
            BaseTemplate = int.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseTemplate"].ToString());
            MethodFilter = method.Filter;
            // Reads through the inherited property rather than the constructor argument; both are
            // expected to be the same instance.
            BaseType = ServiceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseType"].ToString();

            // MethodFilter was already set above, so this assignment changes nothing.
            MethodFilter = method.Filter;
            // Throws FormatException if the stored id is not a valid Guid.
            ListId = Guid.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListId"].ToString());
        }

        #endregion
    }
}
