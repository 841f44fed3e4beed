/*
 * Defines the Audit service object and carries out its two create methods, which send audit
 * records to a remote client built from the Base URI and Thumbprint settings. DescribeSchema
 * registers the properties and the Record and RecordDetails methods with the service instance.
 * Execute reads the two settings, maps each service object's first method name onto AuditMethods
 * and calls the matching handler. Each handler puts a one-row table in the service package as its
 * result. Record stores an audit entry and returns its Id, and RecordDetails gathers per-artifact
 * results from a deployment session and stores them under an existing audit Id.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint.Accelerators;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
  internal static class Audit
  {
    public const string Name = "SharePoint.Accelerators.Audit";
    public const string DisplayName = "Audit";

    #region SmartObject methods

    public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
    {
      // Record takes AppId, Tenant, SiteUrl, ListName and ListType as required inputs and returns
      // Id. RecordDetails takes AuditId and SessionName and returns Success. The property names
      // given here are the keys the handlers read and the column names of their result tables.
      var builder = new ServiceObjectBuilder<AuditMethods>(Name, DisplayName, Resources.SODescription)
          .WithServiceType(Name)
          .WithProperty("Id", SoType.Number, typeof(int))
          .WithProperty("AppId", SoType.Number, typeof(int))
          .WithProperty("AuditId", SoType.Number, typeof(int))
          .WithProperty("Tenant", SoType.Text, typeof(string))
          .WithProperty("SiteUrl", SoType.Text, typeof(string))
          .WithProperty("ListName", SoType.Text, typeof(string))
          .WithProperty("ListType", SoType.Text, typeof(string))
          .WithProperty("Success", SoType.YesNo, typeof(bool))
          .WithProperty("ArtifactId", SoType.Text, typeof(string))
          .WithProperty("SessionName", SoType.Text, typeof(string))
          .WithMethodBuilder(AuditMethods.Record, MethodType.Create)
              .WithInput(true, "AppId")
              .WithInput(true, "Tenant")
              .WithInput(true, "SiteUrl")
              .WithInput(true, "ListName")
              .WithInput(true, "ListType")
              .WithReturn(new[] { "Id" })
          .EndMethod()
          .WithMethodBuilder(AuditMethods.RecordDetails, MethodType.Create)
              .WithInput(true, "AuditId")
              .WithInput(true, "SessionName")
              .WithReturn(new[] { "Success" })
          .EndMethod();

      builder.Service.Version = "";
      serviceInstance.ServiceObjects.Create(builder.Service);
    }

    /// <summary>
    /// Member names must match the method names registered in DescribeSchema, because Execute finds
    /// the member by parsing the name. Get and Revoke have no case in Execute, so a method with
    /// either name does nothing.
    /// </summary>
    private enum AuditMethods
    {
      Record = 1,
      Get,
      Revoke,
      RecordDetails
    }

    public static void Execute(AcceleratorService broker, string method)
    {
      try
      {
        var baseUri = broker.Service.ServiceConfiguration["Base URI"].ToString();
        var thumbPrint = broker.Service.ServiceConfiguration["Thumbprint"].ToString();

        Trace.TraceInformation($"Using thumbprint:{thumbPrint}");

        foreach (var serviceObject in broker.Service.ServiceObjects)
        {
          // Only the first method of each object decides which handler runs. A name with no
          // matching member throws, and the catch below logs and rethrows that exception.
          if (!Enum.TryParse(serviceObject.Methods[0].Name, out AuditMethods enumMethodName))
          {
            throw new NotImplementedException($"Method {serviceObject.Methods[0].Name} not supported");
          }
          switch (enumMethodName)
          {
            case AuditMethods.Record:
              Record(broker, serviceObject, baseUri, thumbPrint);
              break;
            case AuditMethods.RecordDetails:
              RecordDetails(broker, serviceObject, baseUri, thumbPrint);
              break;
          }
        }
      }
      catch (AggregateException ex)
      {
        // Each inner exception is logged on its own under Audit's full type name and the method
        // name. The innermost cause is then thrown in place of the aggregate.
        foreach (Exception exInner in ex.InnerExceptions)
        {
          broker.Logger.LogErrorMessage($"{typeof(Audit).FullName}.{method}", exInner.ToString());
        }
        throw ex.GetBaseException();
      }
      catch (Exception ex)
      {
        broker.Logger.LogErrorMessage($"{typeof(Audit).FullName}.{method}", ex.ToString());
        throw;
      }
    }

    internal static void Record(AcceleratorService broker, ServiceObject serviceObject, string baseUri, string thumbPrint)
    {
      // Impersonating the zero token makes the remote call run under the process identity instead
      // of any impersonated caller.
      using (WindowsImpersonationContext impersonateContext = WindowsIdentity.Impersonate(IntPtr.Zero))
      {
        using (Client client = new Client(new Uri(baseUri), thumbPrint))
        {
          // The database name passed to RecordAudit is the Initial Catalog of the HostserverDB
          // connection string, not an input property. AppId must hold a string of digits, because
          // it is cast to string and then parsed. SiteUrl, ListName and ListType must be non-null.
          var hostserverDB = new System.Data.SqlClient.SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["HostserverDB"].ConnectionString).InitialCatalog;
          int result = client.RecordAudit(int.Parse((string)serviceObject.Properties["AppId"].Value), hostserverDB, serviceObject.Properties["SiteUrl"].Value.ToString(), serviceObject.Properties["ListName"].Value.ToString(), serviceObject.Properties["ListType"].Value.ToString());
          // return the ID that was stored
          using (var dt = new DataTable())
          {
            // The result is a single row whose Id column holds the value returned by RecordAudit.
            dt.Locale = CultureInfo.InvariantCulture;
            dt.Columns.Add("Id");

            var dr = dt.NewRow();
            dr["Id"] = result;
            dt.Rows.Add(dr);

            broker.ServicePackage.ResultTable = dt;
          }
        }
      }
    }

    internal static void RecordDetails(AcceleratorService broker, ServiceObject serviceObject, string baseUri, string thumbPrint)
    {
      // Inputs are read from the first service object of the service, and AuditId must parse as an
      // integer.
      int index = int.Parse(broker.Service.ServiceObjects[0].Properties["AuditId"].Value.ToString());
      string processInstanceName = (string)broker.Service.ServiceObjects[0].Properties["SessionName"].Value;

      List<AuditData> auditData = new List<AuditData>();

      using (PackageDeploymentManager deploymentManager = new PackageDeploymentManager())
      {
        using (BaseAPIConnection connection = deploymentManager.CreateConnection())
        {
          // The connection string is chosen the same way as in AcceleratorService.Init: from the
          // current session when a cookie is present, otherwise from the HostServer configuration
          // entry.
          string connectionString = string.Empty;
          string sessionCookie = broker.ServiceMarshall.GetSessionManagerContext().CurrentSessionCookie;
          if (!string.IsNullOrWhiteSpace(sessionCookie))
          {
            connectionString = broker.ServiceMarshall.GetSecurityManagerContext().GetSessionConnectionString(sessionCookie);
          }
          else
          {
            connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
          }

          connection.Open(connectionString);

          ClientSession session;
          // The options skip dependency properties and sub items, since only each result's model
          // item and its unique property are read. A null session throws before any result is
          // read.
          using (session = deploymentManager.OpenSession(processInstanceName, OpenSessionOptions.DependencyPropertiesNotLoaded
            | OpenSessionOptions.NoDependencyProperties | OpenSessionOptions.NoSubItem))
          {
            if (session == null)
            {
              throw new NullReferenceException(Resources.ErrorSessionNull);
            }
            session.DisconnectOnClose = true;

            // A result adds no entry when its model item is missing or when it has no unique
            // property named Guid, Id or ListSettingId, compared without regard to case. So
            // auditData may hold fewer items than there are results, or none at all.
            foreach (var deploymentResult in session.DeploymentResults)
            {
              // get the model item
              ComplexType modelItem = session.Model.GetModelItem<ComplexType>(deploymentResult.SourceId);
              if (modelItem != null)
              {
                var uniqueProp = modelItem.FindItems<SourceCode.ComponentModel.Property>(x => (x.Name.Equals("Guid", StringComparison.OrdinalIgnoreCase)
                  || x.Name.Equals("Id", StringComparison.OrdinalIgnoreCase) || x.Name.Equals("ListSettingId", StringComparison.OrdinalIgnoreCase)) && x.Unique).FirstOrDefault(); // depending on item this is the one that is unique. Guid or Id

                if (uniqueProp != null)
                {
                  // DeploymentError is set only for a Failed result and is null otherwise.
                  // DeploymentTime is the duration in whole milliseconds, so 2.7506 seconds
                  // becomes 2750.
                  auditData.Add(new AuditData()
                  {
                    AuditId = index,
                    ArtifactId = uniqueProp.GetValue(),
                    ArtifactName = modelItem.Name,
                    DeploymentResult = deploymentResult.Result == DeploymentResultStatus.Success ? true : false,
                    DeploymentError = deploymentResult.Result == DeploymentResultStatus.Failed ? deploymentResult.Exception.Message : null,
                    DeploymentTime = (int)deploymentResult.Duration.TotalMilliseconds
                  });
                }
              }
            }
          }

          // save the audit data
          using (Client client = new Client(new Uri(baseUri), thumbPrint))
          {
            // All gathered entries, even an empty list, are sent in one call under the audit Id.
            // The call's boolean result becomes the single Success value returned.
            bool success = client.RecordAuditData(index, auditData);

            // return the field
            using (var dt = new DataTable())
            {
              dt.Locale = CultureInfo.InvariantCulture;
              dt.Columns.Add("Success");

              var dr = dt.NewRow();
              dr["Success"] = success;
              dt.Rows.Add(dr);

              broker.ServicePackage.ResultTable = dt;
            }
          }
        }
      }
    }


    #endregion


  }
}
