using System;
using System.Data;
using System.Globalization;
using System.IO;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
  /// <summary>
  /// Deploys a downloaded accelerator package (.kspx) to this server in a new deployment session,
  /// whose name Application.GetEndpointUri and Audit.RecordDetails then take.
  /// </summary>
  internal static class Deployment
  {
    public const string Name = "SharePoint.Accelerators.Deployment";
    public const string DisplayName = "Deployment";

    public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
    {
      var builder = new ServiceObjectBuilder<DeploymentMethods>(Name, DisplayName, Resources.SODeploymentDescription)
        .WithServiceType(Name)
        .WithProperty(PropertyNames.AppData, SoType.File, typeof(string))
        .WithProperty(PropertyNames.SessionName, SoType.Text, typeof(string))
        .WithProperty(PropertyNames.Success, SoType.YesNo, typeof(bool))
        .WithMethodBuilder(DeploymentMethods.Deploy, MethodType.Create)
        .WithInput(true, PropertyNames.AppData)
        .WithReturn(PropertyNames.SessionName, PropertyNames.Success)
        .EndMethod();
      builder.Service.Version = string.Empty;
      serviceInstance.ServiceObjects.Create(builder.Service);
    }

    public static void Execute(AcceleratorService broker, string method)
    {
      try
      {
        foreach (var serviceObject in broker.Service.ServiceObjects)
        {
          if (!Enum.TryParse(serviceObject.Methods[0].Name, out DeploymentMethods deploymentMethod))
          {
            throw new NotImplementedException(string.Format(Resources.MethodNotSupportedError, serviceObject.Methods[0].Name));
          }
          Deploy(broker, serviceObject);
        }
        broker.ServicePackage.IsSuccessful = true;
      }
      catch (Exception ex)
      {
        broker.Logger.LogErrorMessage($"{typeof(Deployment).FullName}.{method}", ex.ToString());
        throw;
      }
    }

    private static void Deploy(AcceleratorService broker, ServiceObject serviceObject)
    {
      var file = new FileProperty { Value = serviceObject.Properties[PropertyNames.AppData].Value };
      if (string.IsNullOrWhiteSpace(file.Content))
      {
        throw new ArgumentException(Resources.ErrorEmptyFile);
      }
      if (!".kspx".Equals(Path.GetExtension(file.FileName), StringComparison.OrdinalIgnoreCase))
      {
        throw new ArgumentException(Resources.ErrorInvalidFileExtension);
      }

      var sessionName = Guid.NewGuid().ToString();
      bool success;
      using (var manager = broker.GetManagerInstance())
      using (var package = new MemoryStream(Convert.FromBase64String(file.Content)))
      using (var session = manager.CreateSession(sessionName, package))
      {
        session.Deploy();
        success = session.DeploymentResults == null || !System.Linq.Enumerable.Any(session.DeploymentResults, r => r.Result == SourceCode.ComponentModel.DeploymentResultStatus.Failed);
      }

      using (var dataTable = new DataTable())
      {
        dataTable.Locale = CultureInfo.InvariantCulture;
        dataTable.Columns.Add(PropertyNames.SessionName);
        dataTable.Columns.Add(PropertyNames.Success);
        dataTable.Rows.Add(sessionName, success);
        broker.ServicePackage.ResultTable = dataTable;
      }
    }

    private enum DeploymentMethods
    {
      Deploy = 1
    }
  }
}
