/*
 * Collects everything a document set operation needs from one SmartObject call into a single
 * object. The constructor turns input properties into runtime query fields, the document ID, file
 * name, folder and checked-in/out flags, and takes paging and sort order from the service package.
 * It also reads list identity and type metadata from the first service object's service
 * properties. Only ListId, OrderBy, RelativeSiteUrl, ListName, BaseTemplate and BaseType can
 * change after construction.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Method = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet
{
    internal class DocumentSetOperationContext : ExecutionOperationContext
    {
        #region Properties

        public IList<RuntimeField> QueryFields { get; private set; }
        public List List { get; private set; }
        public ContentType ContentType { get; private set; }
        public int DocumentId { get; private set; }
        public string FileName { get; private set; }
        public string Folder { get; private set; }
        public uint PageSize { get; private set; }
        public uint PageNumber { get; private set; }
        public bool UseCheckedOutDocument { get; private set; }
        public bool UseCheckedInDocument { get; private set; }
        public Guid ListId { get; set; }
        public string ContentTypeId { get; private set; }
        public string MethodFilter { get; private set; }
        public Dictionary<string, string> OrderBy { get; set; }
        public string RelativeSiteUrl { get; set; }
        public string ListName { get; set; }
        public int BaseTemplate { get; set; }
        public string BaseType { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Passes the base arguments through in order, except the service package, which is read
        /// only here, and a null final base argument.
        /// </summary>
        public DocumentSetOperationContext(IList<Property> inputProperties, IList<Property> returnProperties, IList<MethodParameter> parameters, ServicePackage servicePackage, ILogger logger, Context context, Method method, List list, ContentType contentType, ServiceAssemblyBase serviceAssemblyBase)
            : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
        {
            // Query fields are built from the base class's InputProperties rather than the raw
            // inputProperties argument.
            QueryFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(context, InputProperties);

            // Records on the service assembly whether paging is on for this call; when it is off,
            // PageNumber and PageSize stay 0.
            if (servicePackage.PagingEnabled())
            {
                PageNumber = (uint)servicePackage.PageNumber;
                PageSize = (uint)servicePackage.PageSize;
                serviceAssemblyBase.HandledPaging = true;
            }
            else
            {
                serviceAssemblyBase.HandledPaging = false;
            }

            List = list;
            ContentType = contentType;
            MethodFilter = method.Filter;
            // OrderBy is null, not empty, when ordering is not enabled on the package.
            OrderBy = serviceAssemblyBase.ServicePackage.OrderByEnabled() ? serviceAssemblyBase.ServicePackage.OrderBy : null;

            Property idProperty = ServiceObjectHelper.GetProperty("ID", InputProperties);

            // DocumentId stays 0 when ID is absent or null; otherwise its text is parsed with the
            // invariant culture, so "12" gives 12 and non-integer text throws FormatException.
            if (idProperty != null && idProperty.Value != null)
            {
                DocumentId = int.Parse(idProperty.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }

            // FileName defaults to an empty string and both version flags below default to false
            // when the input is not supplied.
            FileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", InputProperties, string.Empty);

            Folder = ListItemExecutableObjectBase.GetFolderValue(InputProperties);

            UseCheckedOutDocument = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.UseCheckedOutVersion.Name, InputProperties, false);

            UseCheckedInDocument = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.UseCheckedInVersion.Name, InputProperties, false);

            // Site, list and content type metadata come only from the first service object, so the
            // collection must hold at least one object.
            RelativeSiteUrl = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["RelativeSiteUrl"].ToString();

            ListName = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListName"].ToString();

            // BaseTemplate is parsed with the current culture, unlike DocumentId, and throws
            // FormatException if the text is not an integer.
            BaseTemplate = int.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseTemplate"].ToString());

            BaseType = ServiceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseType"].ToString();

            // Guid.Parse throws FormatException when the stored value is not a GUID.
            ListId = Guid.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListId"].ToString());

            ContentTypeId = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ContentTypeId"].ToString();
        }
        #endregion Constructors
    }
}
