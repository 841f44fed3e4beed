/*
 * Hosts a SmartObject service that exposes four service object types for SharePoint accelerators.
 * It sends both schema description and execution to the static handler class for each type, chosen
 * by its type string. The host calls Init first, which stores the marshalling contexts, the logger
 * and a connection string. GetConfigSection declares the settings that the handlers later read
 * from the service configuration. DescribeSchema and Execute then work on the Service instance
 * held by the base class, and GetManagerInstance opens deployment manager connections with the
 * stored connection string.
 */
using System;
using System.Configuration;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SharePoint.Accelerators
{
  internal static class Extensions
  {
    /// <summary>
    /// Rejects null, empty and whitespace input with ArgumentNullException. A random file name is
    /// built from the extension-free part of Path.GetRandomFileName plus .kspx, and that same name
    /// is passed as both name arguments of a FileProperty that wraps the base64 text. The method
    /// returns the string form of that property's Value.
    /// </summary>
    internal static string ToSmartObjectFileFormat(this string base64)
    {
      if (string.IsNullOrWhiteSpace(base64))
      {
        throw new ArgumentNullException(nameof(base64));
      }
      var fileName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName()) + ".kspx";
      var p = new FileProperty(fileName, null, fileName, base64);
      var final = p.Value;
      return final.ToString();
    }
  }

  public class AcceleratorService : ServiceAssemblyBase, IHostableType
  {
    /// <summary>
    /// Set by Init, either from the current session or from the HostServer configuration entry.
    /// GetManagerInstance opens connections with it, so Init must run before that method is used.
    /// </summary>
    private string _connectionString;
    internal IServiceMarshalling ServiceMarshall { get; set; }
    internal IServerMarshaling ServerMarshall { get; set; }
    internal ILogger Logger;
    private const string ServiceName = "CALRELIO for SharePoint Accelerators";

    public AcceleratorService()
    {
    }

    public override string GetConfigSection()
    {
      // Each setting is added as required with an empty default. Audit.Execute reads Base URI and
      // Thumbprint back by these exact keys, so renaming one here breaks that lookup.
      Service.ServiceConfiguration.Add("Base URI", true, "");
      Service.ServiceConfiguration.Add("CDN Endpoint", true, "");
      Service.ServiceConfiguration.Add("Thumbprint", true, "");
      return base.GetConfigSection();
    }

    public override string DescribeSchema()
    {
      try
      {
        Service.Name = ServiceName;
        Service.MetaData.DisplayName = Resources.ServiceDisplayName;
        Service.MetaData.Description = Resources.ServiceDescription;

        var folders = new ServiceFolders();

        // When service objects already exist, only their types are described again and any unknown
        // type is skipped. When there are none, all four types are described.
        if (Service.ServiceObjects.Count > 0)
        {
          for (int i = 0; i < Service.ServiceObjects.Count; i++)
          {
            switch (Service.ServiceObjects[i].Type)
            {
              case "SharePoint.Accelerators.Application":
                Application.DescribeSchema(Service, folders);
                break;
              case Audit.Name:
                Audit.DescribeSchema(Service, folders);
                break;
              case "SharePoint.Accelerators.ListTypes":
                TemplateTypes.DescribeSchema(Service, folders);
                break;
              case "SharePoint.Accelerators.Deployment":
                Deployment.DescribeSchema(Service, folders);
                break;

              default:
                break;
            }
          }
        }
        else
        {
          Application.DescribeSchema(Service, folders);
          Audit.DescribeSchema(Service, folders);
          TemplateTypes.DescribeSchema(Service, folders);
          Deployment.DescribeSchema(Service, folders);
        }
        ServicePackage.IsSuccessful = true;
      }
      catch (Exception x)
      {
        // A failure is reported through the service package instead of being thrown, and
        // base.DescribeSchema still runs afterwards.
        ServicePackage.ServiceMessages.Add(x.Message, MessageSeverity.Error);
        ServicePackage.IsSuccessful = false;
      }

      return base.DescribeSchema();
    }

    public override void Execute()
    {
      // Each method of each object goes, one at a time, to its type's handler along with the
      // method name. Objects of an unknown type are ignored.
      foreach (var obj in Service.ServiceObjects)
      {
        var objType = obj.Type;
        switch (objType)
        {
          case "SharePoint.Accelerators.Application":
            foreach (var method in obj.Methods)
            {
              Application.Execute(this, method.Name);
            }
            break;
          case Audit.Name:
            foreach (var method in obj.Methods)
            {
              Audit.Execute(this, method.Name);
            }
            break;
          case "SharePoint.Accelerators.ListTypes":
            foreach (var method in obj.Methods)
            {
              TemplateTypes.Execute(this, method.Name);
            }
            break;
          case "SharePoint.Accelerators.Deployment":
            foreach (var method in obj.Methods)
            {
              Deployment.Execute(this, method.Name);
            }
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Returns an open manager that the caller owns. It relies on _connectionString, which Init
    /// sets.
    /// </summary>
    public PackageDeploymentManager GetManagerInstance()
    {
      var packageManager = new PackageDeploymentManager();
      packageManager.CreateConnection();
      packageManager.Connection.Open(_connectionString);

      return packageManager;
    }

    public override void Extend()
    {
    }

    /// <summary>
    /// This gets called when the service instance is being loaded by the loader
    /// </summary>
    /// <remarks>This is helpful for getting connection strings and context information about the service instance</remarks>
    public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
    {
      if (ServiceMarshalling == null)
      {
        throw new ArgumentNullException("ServiceMarshalling");
      }
      if (ServerMarshaling == null)
      {
        throw new ArgumentNullException("ServerMarshaling");
      }

      ServiceMarshall = ServiceMarshalling;
      ServerMarshall = ServerMarshaling;
      // The logger is fetched from the host once, here. Audit.Execute logs through this field when
      // a handler fails.
      Logger = (ILogger)ServiceMarshalling.GetHostedService(typeof(ILogger));

      // A non-blank session cookie means a user session exists, so the connection string is
      // derived from that session. Otherwise the HostServer entry of the application configuration
      // is used.
      _connectionString = ServerMarshall.GetSessionManagerContext().CurrentSessionCookie;

      if (!string.IsNullOrWhiteSpace(_connectionString))
      {
        _connectionString = ServiceMarshall.GetSecurityManagerContext().GetSessionConnectionString(_connectionString);
        return;
      }

      _connectionString = ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString;
    }

    /// <summary>
    /// This gets called when the service instance is being unloaded by the loader
    /// </summary>
    /// <remarks>This is helpful for cleanup and disposing of your service instance</remarks>
    public void Unload()
    {
    }
  }
}
