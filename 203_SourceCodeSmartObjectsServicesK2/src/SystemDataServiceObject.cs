/*
 * Publishes the sites broker's service objects under a System/Data folder of the broker's service,
 * and hands execution calls to that broker. AddServiceObjects may first register one cloned entity
 * object. It then initializes the schema against HostServerDB as the process identity, makes sure
 * both folders exist, and publishes each prefixed object with only its List and Read methods.
 */
namespace SourceCode.SmartObjects.Services.K2Management
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Security.Principal;
  using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
  using SourceCode.SmartObjects.Services.ServiceSDK.Types;
  using SourceCode.SmartObjects.Services.ServiceSDK;
  using SourceCode.SmartObjects.Services.K2Management.Data;
  using SourceCode.SmartObjects.Services.K2Management.Extensions;
  using SourceCode.SmartObjects.Services.K2Management.Properties;
  using System.Security.AccessControl;

  public class SystemDataServiceObject
  {
    internal static void AddServiceObjects(BrokerBase brokerBase, ServiceObject partialDescribeServiceObject)
    {
      SitesDataBroker sitesBroker = new SitesDataBroker(brokerBase.ServiceMarshalling, brokerBase.ServerMarshaling);

      if (!(partialDescribeServiceObject is null))
      {
        // Returns without adding anything unless the object has an Entity service property and a
        // name with exactly one hyphen. For example, "Site-Page" passes, while "SitePage" and
        // "A-B-C" stop here.
        if (!partialDescribeServiceObject.MetaData.ServiceProperties.Contains("Entity") || partialDescribeServiceObject.Name is null || partialDescribeServiceObject.Name.Count(i => i == '-') != 1)
          return;

        var serviceObject = partialDescribeServiceObject.DeepClone();
        sitesBroker.AddServiceObject(serviceObject);
      }

      // Impersonating a zero token reverts to the process identity for the schema call, and
      // disposing the context restores the caller's identity. HostServerDB must already be set.
      using (WindowsIdentity.Impersonate(IntPtr.Zero))
        sitesBroker.InitializeSchema(brokerBase.Service, K2ManagementServerBase.HostServerDB);

      // The System folder is created only when no folder has its resource name, so repeated calls
      // reuse it. The Data subfolder below follows the same rule.
      var serviceFolder = brokerBase.Service.ServiceFolders.FirstOrDefault(i => i.Name == Resources.System_ServiceFolder);
      if (serviceFolder is null)
      {
        serviceFolder = new ServiceFolder(Resources.System_ServiceFolder);
        serviceFolder.MetaData.DisplayName = Resources.System_ServiceFolder;
        brokerBase.Service.ServiceFolders.Create(serviceFolder);
      }

      var dataServiceFolder = serviceFolder.ServiceFolders.FirstOrDefault(i => i.Name == Resources.Data_ServiceFolder);
      if (dataServiceFolder is null)
      {
        dataServiceFolder = new ServiceFolder(Resources.Data_ServiceFolder);
        dataServiceFolder.MetaData.DisplayName = Resources.Data_ServiceFolder;
        serviceFolder.ServiceFolders.Create(dataServiceFolder);
      }

      string prefix = brokerBase.BrokerType.GetDescribePrefix();
      foreach (var serviceObject in sitesBroker.ServiceObjects)
      {
        if (serviceObject.Name.StartsWith(prefix))
        {
          // Iterates a copy so that removals do not change the collection being enumerated. List
          // and Read are kept, and every other method type is removed.
          foreach (var method in serviceObject.Methods.ToArray())
          {
            switch (method.Type)
            {
              case MethodType.List:
              case MethodType.Read:
                {
                  break;
                }
              case MethodType.Create:
              case MethodType.Delete:
              case MethodType.Update:
              case MethodType.Execute:
              default:
                {
                  serviceObject.Methods.Remove(method);
                  break;
                }
            }
          }

          brokerBase.Service.ServiceObjects.Create(serviceObject);
          dataServiceFolder.Add(serviceObject);
        }
      }
    }

    internal static void Execute(BrokerBase brokerBase)
    {
      SitesDataBroker sitesBroker = new SitesDataBroker(brokerBase.ServiceMarshalling, brokerBase.ServerMarshaling);

      using (WindowsIdentity.Impersonate(IntPtr.Zero))
        sitesBroker.Execute(brokerBase.Service, K2ManagementServerBase.HostServerDB);
    }
  }
}
