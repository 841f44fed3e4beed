using System.Data;
using System.Globalization;
using System.Security.Principal;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
  /// <summary>
  /// Publishes the SharePoint list templates the catalogue has accelerators for.
  /// </summary>
  internal static class TemplateTypes
  {
    public const string Name = "SharePoint.Accelerators.ListTypes";
    public const string DisplayName = "List Types";

    public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
    {
      var builder = new ServiceObjectBuilder<TemplateTypeMethods>(Name, DisplayName, Resources.SODescription)
        .WithServiceType(Name)
        .WithProperty(PropertyNames.ListTypeId, SoType.Number, typeof(int))
        .WithProperty(PropertyNames.ListType, SoType.Text, typeof(string))
        .WithMethodBuilder(TemplateTypeMethods.Get, MethodType.List)
        .WithReturn(PropertyNames.ListTypeId, PropertyNames.ListType)
        .EndMethod();
      builder.Service.Version = string.Empty;
      serviceInstance.ServiceObjects.Create(builder.Service);
    }

    public static void Execute(AcceleratorService broker, string method)
    {
      try
      {
        var baseUri = new System.Uri(broker.Service.ServiceConfiguration["Base URI"].ToString());
        var thumbPrint = broker.Service.ServiceConfiguration["Thumbprint"].ToString();
        using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
        using (var acceleratorClient = new SourceCode.SharePoint.Accelerators.Client(baseUri, thumbPrint))
        using (var dataTable = new DataTable())
        {
          dataTable.Locale = CultureInfo.InvariantCulture;
          dataTable.Columns.Add(PropertyNames.ListTypeId);
          dataTable.Columns.Add(PropertyNames.ListType);
          foreach (var templateType in acceleratorClient.GetTemplateTypes())
          {
            dataTable.Rows.Add(templateType.Id, templateType.Name);
          }
          broker.ServicePackage.ResultTable = dataTable;
        }
        broker.ServicePackage.IsSuccessful = true;
      }
      catch (System.Exception ex)
      {
        broker.Logger.LogErrorMessage($"{typeof(TemplateTypes).FullName}.{method}", ex.ToString());
        throw;
      }
    }

    private enum TemplateTypeMethods
    {
      Get = 1
    }
  }
}
