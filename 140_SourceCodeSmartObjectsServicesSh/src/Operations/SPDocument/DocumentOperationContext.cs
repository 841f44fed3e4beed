/*
 * Collects everything a SharePoint document operation needs from the incoming call, once, in the
 * constructor. This covers the populated input properties as runtime query fields, paging values,
 * the method filter, the item ID, file name and folder, the checked-in and checked-out switches,
 * ordering, and list metadata. The list metadata is read from the service properties of the first
 * service object of the service. List and ContentType are not assigned here; only ordering and the
 * list metadata properties stay settable after construction.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument
{
  internal class DocumentOperationContext : ExecutionOperationContext
  {
    public IList<RuntimeField> QueryFields { get; private set; }

    public int DocumentId { get; private set; }

    public string FileName { get; private set; }

    public string Folder { get; private set; }

    public string MethodFilter { get; private set; }

    public uint PageSize { get; private set; }

    public uint PageNumber { get; private set; }

    public bool UseCheckedOutDocument { get; private set; }

    public bool UseCheckedInDocument { get; private set; }

    public List List { get; private set; }

    public Dictionary<string, string> OrderBy { get; set; }

    public string RelativeSiteUrl { get; set; }

    public string ListName { get; set; }

    public int BaseTemplate { get; set; }

    public string BaseType { get; set; }

    public ContentType ContentType { get; private set; }

    public Guid ListId { get; set; }

    public DocumentOperationContext(IList<Property> inputProperties, IList<Property> returnProperties,
      IList<MethodParameter> parameters, ServicePackage servicePackage, ILogger logger, Context context,
      Method method,
      ServiceAssemblyBase serviceAssemblyBase)
      : base(inputProperties, returnProperties, parameters, logger, context, method, serviceAssemblyBase, null)
    {
      QueryFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(context, InputProperties);

      // When the package reports paging, the page number and size are copied and HandledPaging is
      // set true on the service assembly. Otherwise HandledPaging is set false, and PageNumber and
      // PageSize stay 0.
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
      
      MethodFilter = method.Filter;

      Property idProperty = ServiceObjectHelper.GetProperty("ID", InputProperties);
      // DocumentId stays 0 when no ID property or no value is supplied. A value that is not an
      // integer in invariant culture, such as "12a", makes int.Parse throw a FormatException.
      if (idProperty != null && idProperty.Value != null)
      {
        DocumentId = int.Parse(idProperty.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
      }

      FileName = InputProperties.GetPropertyStringValue("LinkFilename");
      Folder = ListItemExecutableObjectBase.GetFolderValue(InputProperties);

      // Both version switches default to false when their property is absent.
      UseCheckedOutDocument = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.UseCheckedOutVersion.Name, InputProperties, false);
      UseCheckedInDocument = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.UseCheckedInVersion.Name, InputProperties, false);

      // OrderBy is null unless ordering is enabled on the package.
      OrderBy = serviceAssemblyBase.ServicePackage.OrderByEnabled() ? serviceAssemblyBase.ServicePackage.OrderBy : null;

      // These lookups read only ServiceObjects[0]. BaseTemplate must be an integer string and
      // ListId a GUID string, or the parse calls throw.
      RelativeSiteUrl = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["RelativeSiteUrl"].ToString();
      ListName = serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListName"].ToString();
      BaseTemplate = int.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseTemplate"].ToString());
      BaseType = ServiceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["BaseType"].ToString();
      ListId = Guid.Parse(serviceAssemblyBase.Service.ServiceObjects[0].MetaData.ServiceProperties["ListId"].ToString());
    }
  }
}
