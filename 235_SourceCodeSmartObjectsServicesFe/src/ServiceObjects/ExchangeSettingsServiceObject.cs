/*
 * Serves a SmartObject service object that reads and writes Exchange and Microsoft Graph
 * integration settings. Execute lets the base class build the result table, then switches on
 * ExecutingMethod to one private handler. Read handlers take their data from the Exchange broker's
 * service type config JSON, an OpenID configuration lookup, a service instance's metadata, or host
 * server configuration values, and add at most one row. Write handlers update service instance
 * XML, host server configuration and an environment field, and then announce the changed
 * configuration names. DescribeSchema declares the property names and per-method inputs and
 * returns that the handlers read and fill, so the two must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SourceCode.Configuration;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.MessageBus.MsGraph.Connection;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Common.Hosting;
using SourceCode.SmartObjects.Services.FeatureSettings.Resources;
using SourceCode.SmartObjects.Services.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.FeatureSettings.ServiceObjects
{
  #region Internal Class: ExchangeSettingsServiceObject

  /// <summary>
  /// Typing the base class with Method makes ExecutingMethod this enum, so Execute can switch on it
  /// directly.
  /// </summary>
  internal class ExchangeSettingsServiceObject : FeatureSettingsServiceObject<ExchangeSettingsServiceObject.Method>
  {
    #region Enums

    /// <summary>
    /// Each value is passed to SoFactory.CreateMethod in DescribeSchema and handled by a case in
    /// Execute. A new value needs both, because a value with no case returns the table from
    /// base.Execute with nothing added.
    /// </summary>
    internal enum Method
    {
      Load = 0,
      GetTenantIdByDomain = 1,
      GetDomainByServiceInstance = 2,
      SetDomainByServiceInstance = 3,
      GetSmartAction = 4,
      SetSmartAction = 5,
      DeleteSmartAction = 6,
    }
    #endregion

    #region Overridden ServiceObject Methods

    /// <summary>
    /// Implements Execute function for all methods
    /// </summary>
    /// <param name="serviceObject"></param>
    /// <returns></returns>
    public override DataTable Execute(ServiceObject serviceObject)
    {
      // Handlers append rows to this table. SetDomainByServiceInstance and SetSmartAction never
      // receive it, and DeleteSmartAction adds nothing to it, so the three update methods return
      // it as base.Execute built it.
      DataTable resultTable = base.Execute(serviceObject);
      switch (this.ExecutingMethod)
      {
        case Method.Load:
          Load(resultTable);
          break;
        case Method.GetTenantIdByDomain:
          GetTenantIdByDomain(resultTable);
          break;
        case Method.GetDomainByServiceInstance:
          GetDomainByServiceInstance(resultTable);
          break;
        case Method.SetDomainByServiceInstance:
          SetDomainByServiceInstance();
          break;
        case Method.GetSmartAction:
          GetSmartAction(resultTable);
          break;
        case Method.SetSmartAction:
          SetSmartAction();
          break;
        case Method.DeleteSmartAction:
          DeleteSmartAction(resultTable);
          break;
      }

      return resultTable;
    }

    /// <summary>
    /// Adds at most one row. It throws when the Exchange broker's service type is not registered,
    /// and returns no row when the config data is blank or deserializes to null.
    /// </summary>
    private void Load(DataTable resultTable)
    {
      using (PlatformServer<ServiceManagementServer> ps = new PlatformServer<ServiceManagementServer>(ServiceSettings.SessionConnectionString))
      {
        var stid = ps.Connection.GetServiceType(Constants.ExchangeBrokerGuid);
        if (string.IsNullOrWhiteSpace(stid))
        {
          throw new BrokerException(String.Format(ExceptionMessage.ServiceTypeNotFoundException, Constants.ExchangeBrokerGuid.ToString()));
        }
        var serviceType = ServiceTypeInfo.Create(stid);
        if (string.IsNullOrWhiteSpace(serviceType.ConfigInfo.ServiceIntegration.ConfigData))
        {
          return;
        }
        // The camel-case resolver maps JSON names such as appId to the properties copied into the
        // row below.
        var es = JsonConvert.DeserializeObject<ExchangeTypeSettings>(serviceType.ConfigInfo.ServiceIntegration.ConfigData, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
        if (es == null)
        {
          return;
        }
        var row = resultTable.NewRow();
        row.SetValue(Constants.ServiceProps.PropAppId, es.AppId);
        row.SetValue(Constants.ServiceProps.PropMSGraphAppId, es.MSGraphAppId);
        row.SetValue(Constants.ServiceProps.PropTrustUrl, es.TrustUrl);
        row.SetValue(Constants.ServiceProps.PropTenantDomain, es.TenantDomain);
        resultTable.Rows.Add(row);
      }
    }

    /// <summary>
    /// Derives the tenant id from the OpenID authorization endpoint for the given domain. It
    /// returns no row when the endpoint is blank, or when NthIndexOf gives a position below 1.
    /// </summary>
    private void GetTenantIdByDomain(DataTable resultTable)
    {
      string tenantDomain = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTenantDomain, true);
      var oc = FeatureManager.GetOpenIdConfiguration(tenantDomain);
      if (string.IsNullOrWhiteSpace(oc?.authorization_endpoint))
      {
        return;
      }

      int indexOfThird = oc.authorization_endpoint.NthIndexOf('/', 3);
      if (indexOfThird < 1)
      {
        return;
      }

      // Takes the 36 characters after the position NthIndexOf returns, which is the length of a
      // hyphenated GUID (32 hex digits plus 4 hyphens). Substring throws if fewer than 36
      // characters follow that position.
      var tenantId = oc.authorization_endpoint.Substring(indexOfThird + 1, 36);
      var row = resultTable.NewRow();
      row.SetValue(Constants.ServiceProps.PropTenantId, tenantId);
      resultTable.Rows.Add(row);
    }

    /// <summary>
    /// Throws when the instance guid is unknown. Otherwise it always adds one row, with the tenant
    /// domain filled only when the instance metadata holds that key, so callers get an empty row
    /// rather than no row.
    /// </summary>
    private void GetDomainByServiceInstance(DataTable resultTable)
    {
      Guid instanceGuid = ExecutingServiceObject.GetValue<Guid>(Constants.ServiceProps.PropServiceInstanceGuid, true);
      using (PlatformServer<ServiceManagementServer> ps = new PlatformServer<ServiceManagementServer>(ServiceSettings.SessionConnectionString))
      {
        string instanceXml = ps.Connection.GetServiceInstance(instanceGuid);
        if (string.IsNullOrEmpty(instanceXml))
        {
          throw new BrokerException(String.Format(ExceptionMessage.ServiceInstanceNotFoundException, instanceGuid.ToString()));
        }

        var instance = new ServiceInstance();
        using (var xr = System.Xml.XmlReader.Create(new StringReader(instanceXml)))
        {
          // ReadXml fills the instance from the stored XML so that its MetaData can be queried.
          instance.ReadXml(xr);
        }

        var row = resultTable.NewRow();
        if (instance.MetaData.HasValue(Constants.ConfigKeyTenantDomain))
        {
          var tenantDomain = instance.MetaData.GetValue<string>(Constants.ConfigKeyTenantDomain);
          row.SetValue(Constants.ServiceProps.PropTenantDomain, tenantDomain);
        }

        resultTable.Rows.Add(row);
      }
    }

    /// <summary>
    /// Reads the stored instance, sets its tenant-domain metadata key and writes the same instance
    /// back under the same guid. It throws before any write when the guid is unknown.
    /// </summary>
    private void SetDomainByServiceInstance()
    {
      Guid instanceGuid = ExecutingServiceObject.GetValue<Guid>(Constants.ServiceProps.PropServiceInstanceGuid, true);
      string tenantDomain = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTenantDomain, true);

      using (PlatformServer<ServiceManagementServer> ps = new PlatformServer<ServiceManagementServer>(ServiceSettings.SessionConnectionString))
      {
        string instanceXml = ps.Connection.GetServiceInstance(instanceGuid);
        if (string.IsNullOrEmpty(instanceXml))
        {
          throw new BrokerException(string.Format(ExceptionMessage.ServiceInstanceNotFoundException, instanceGuid));
        }

        var instance = new ServiceInstance();
        using (var xr = System.Xml.XmlReader.Create(new StringReader(instanceXml)))
        {
          instance.ReadXml(xr);
        }

        instance.MetaData.SetValue(Constants.ConfigKeyTenantDomain, tenantDomain);
        // The Exchange Broker is used here only to serialize the modified instance through its
        // ToXml.
        var broker = new SourceCode.SmartObjects.Services.Exchange.Broker();
        broker.Service = instance;
        instanceXml = broker.ToXml();
        ps.Connection.UpdateServiceInstance(instanceGuid, instanceXml);
      }
    }

    /// <summary>
    /// Returns no row when the Graph connection string is not configured. Otherwise it adds one row
    /// whose three values are parsed from the stored string, each by a new
    /// MsGraphConnectionStringBuilder. Configuration keys are stored under upper-cased names, here
    /// and in the other handlers.
    /// </summary>
    private void GetSmartAction(DataTable resultTable)
    {
      string oauthConnectionString = FeatureSettingsSettings.SecurityManageer.GetHostServerConfigurationValue(Constants.MsGraphConnectionStringName.ToUpper());

      if (string.IsNullOrEmpty(oauthConnectionString))
      {
        return;
      }

      var oAuthResource = string.IsNullOrEmpty(oauthConnectionString) ? string.Empty : new MsGraphConnectionStringBuilder(oauthConnectionString).Resource;
      var oAuthResourceAud = string.IsNullOrEmpty(oauthConnectionString) ? string.Empty : new MsGraphConnectionStringBuilder(oauthConnectionString).Audience;
      var userIdentifier = string.IsNullOrEmpty(oauthConnectionString) ? string.Empty : new MsGraphConnectionStringBuilder(oauthConnectionString).UserID;

      var row = resultTable.NewRow();
      row.SetValue(Constants.ServiceProps.PropOAuthResource, oAuthResource);
      row.SetValue(Constants.ServiceProps.PropOAuthResourceAudience, oAuthResourceAud);
      row.SetValue(Constants.ServiceProps.PropUserID, userIdentifier);
      resultTable.Rows.Add(row);
    }

    /// <summary>
    /// Completes the user lookup and its checks before any write, so a failed lookup throws and
    /// leaves the configuration unchanged. Execute ignores the return value, which is always true.
    /// </summary>
    private bool SetSmartAction()
    {
      string oAuthResource = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOAuthResource, true);
      string oAuthResourceAud = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropOAuthResourceAudience, true);
      string userIdentifier = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropUserID, true);

      // The connection string is built from the three required inputs and stored only after the
      // user checks below pass.
      var connectionString = new MsGraphConnectionStringBuilder { Resource = oAuthResource, Audience = oAuthResourceAud, UserID = userIdentifier }.ToString();

      var searchOptions = new Dictionary<string, object>
      {
        ["Email"] = userIdentifier,
      };
      // The UserID input doubles as the Email search value. The combined flags are passed as given
      // to FindIdentities.
      var users = FeatureSettingsSettings.IdentityService.FindIdentities(searchOptions, IdentitySearchOptions.FindUsers | IdentitySearchOptions.FilterDisabled);
      if (users == null || !users.Any())
      {
        throw new BrokerException(string.Format(ExceptionMessage.UserLookupFailed, userIdentifier));
      }

      // When several identities match, only the first is used. Its fully qualified name and email
      // are required for the settings written below.
      var user = users.FirstOrDefault();
      if (user?.FullyQualifiedName == null || string.IsNullOrEmpty(user.Email))
      {
        throw new BrokerException(string.Format(ExceptionMessage.UserLookupInvalid, userIdentifier, user.FullyQualifiedName));
      }

      // Update Connection String
      FeatureSettingsSettings.SecurityManageer.SetHostServerConfigurationValue(Constants.MsGraphConnectionStringName.ToUpper(), connectionString, true);

      // Optimistically set these flags as well as there is no chance for us to know otherwise
      FeatureSettingsSettings.SecurityManageer.SetHostServerConfigurationValue(Constants.MsGraphEnableListenerName.ToUpper(), bool.TrueString, false);
      // Stores the user's FQN and email from the identity lookup, not from the raw input.
      FeatureSettingsSettings.SecurityManageer.SetHostServerConfigurationValue(Constants.MsGraphSmartActionFQN.ToUpper(), user.FullyQualifiedName.FQN, false);
      FeatureSettingsSettings.SecurityManageer.SetHostServerConfigurationValue(Constants.MsGraphSendMailFrom.ToUpper(), user.Email, false);

      // Set Environment Settings
      var em = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false, false);
      // Connects with the session connection string and initializes the manager before the using
      // block, which then disposes it once the field is saved.
      em.ConnectToServer(ServiceSettings.SessionConnectionString);
      em.InitializeSettingsManager(true);
      using (em)
      {
        var fromFieldId = Constants.FromFieldIDGuid;
        var env = em.EnvironmentTemplates.DefaultTemplate.DefaultEnvironment;
        // Loads the default environment's fields into env before GetItemById looks up the From
        // field by its guid string.
        em.GetEnvironmentFields(env);
        var field = env.EnvironmentFields.GetItemById(fromFieldId.ToString());
        // The default environment's From field receives the raw UserID input, while the
        // send-mail-from setting above holds the looked-up email.
        field.Value = userIdentifier;
        field.SaveUpdate();
      }

      // Refresh Config
      var changedConfigNames = new List<string>
      {
        Constants.MsGraphConnectionStringName,
        Constants.MsGraphEnableListenerName,
        Constants.MsGraphSmartActionFQN,
        Constants.MsGraphSendMailFrom,
      };

      // Raises the config-changed event for these names and then broadcasts RefreshConfig with the
      // same list to the load-balanced servers. The Type array describes the single List<string>
      // argument. The list uses the constant names, not the upper-cased keys used for storage.
      ConfigEventing.OnConfigChanged(changedConfigNames);
      FeatureSettingsSettings.ServiceMarshalling.GetLoadBalancedServerManagerContext().BroadcastMessage("SourceCode.Hosting.Servers.Management", "RefreshConfig", new object[] { changedConfigNames }, new Type[] { typeof(List<string>) }, DateTime.Now, 0, false);
      return true;
    }

    /// <summary>
    /// Deletes the four configuration keys that SetSmartAction writes and announces them like
    /// SetSmartAction does. It leaves the environment From field as it was and adds no row.
    /// </summary>
    private void DeleteSmartAction(DataTable resultTable)
    {
      FeatureSettingsSettings.SecurityManageer.DeleteHostServerConfigurationValue(Constants.MsGraphConnectionStringName.ToUpper());
      FeatureSettingsSettings.SecurityManageer.DeleteHostServerConfigurationValue(Constants.MsGraphEnableListenerName.ToUpper());
      FeatureSettingsSettings.SecurityManageer.DeleteHostServerConfigurationValue(Constants.MsGraphSmartActionFQN.ToUpper());
      FeatureSettingsSettings.SecurityManageer.DeleteHostServerConfigurationValue(Constants.MsGraphSendMailFrom.ToUpper());

      // Refresh Config
      var changedConfigNames = new List<string>
      {
        Constants.MsGraphConnectionStringName,
        Constants.MsGraphEnableListenerName,
        Constants.MsGraphSmartActionFQN,
        Constants.MsGraphSendMailFrom,
      };

      // Raises the same event and RefreshConfig broadcast as SetSmartAction, using the same four
      // names.
      ConfigEventing.OnConfigChanged(changedConfigNames);
      FeatureSettingsSettings.ServiceMarshalling.GetLoadBalancedServerManagerContext().BroadcastMessage("SourceCode.Hosting.Servers.Management", "RefreshConfig", new object[] { changedConfigNames }, new Type[] { typeof(List<string>) }, DateTime.Now, 0, false);
    }

    /// <summary>
    /// Describes the schema
    /// </summary>
    /// <param name="serviceInstance"></param>
    public override void DescribeSchema(ServiceInstance serviceInstance)
    {
      // Declares every property any method uses. All are declared without a type except the
      // service instance guid, which is SoType.Guid to match the Guid values read in the instance
      // handlers.
      ServiceObject so = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectExchangeSettings, CommonNameOf.ServiceObjectExchangeSettings, true)

        // Properties
        .AddProperty(Constants.ServiceProps.PropAppId, CommonNameOf.PropAppId)
        .AddProperty(Constants.ServiceProps.PropMSGraphAppId, CommonNameOf.PropMSGraphAppId)
        .AddProperty(Constants.ServiceProps.PropTrustUrl, CommonNameOf.PropTrustUrl)
        .AddProperty(Constants.ServiceProps.PropTenantId, CommonNameOf.PropTenantId)
        .AddProperty(Constants.ServiceProps.PropTenantDomain, CommonNameOf.PropTenantDomain)
        .AddProperty(Constants.ServiceProps.PropServiceInstanceGuid, CommonNameOf.PropServiceInstanceGuid, SoType.Guid)

        .AddProperty(Constants.ServiceProps.PropOAuthResource, CommonNameOf.PropOAuthResource)
        .AddProperty(Constants.ServiceProps.PropOAuthResourceAudience, CommonNameOf.PropOAuthResourceAudience)
        .AddProperty(Constants.ServiceProps.PropUserID, CommonNameOf.PropUserID);

      // Methods
      var m = SoFactory.CreateMethod(Method.Load, CommonNameOf.MethodLoad, MethodType.Read);
      // Load returns the four values copied from the config JSON. The tenant id is returned only
      // by GetTenantIdByDomain.
      so.Methods.Create(m)
          .AddReturn(Constants.ServiceProps.PropAppId)
          .AddReturn(Constants.ServiceProps.PropMSGraphAppId)
          .AddReturn(Constants.ServiceProps.PropTrustUrl)
          .AddReturn(Constants.ServiceProps.PropTenantDomain);

      // The tenant domain is a required input that is resolved through the OpenID configuration
      // lookup.
      m = SoFactory.CreateMethod(Method.GetTenantIdByDomain, CommonNameOf.MethodGetTenantIdByDomain, MethodType.Read);
      so.Methods.Create(m)
          .AddInput(Constants.ServiceProps.PropTenantDomain, true)
          .AddReturn(Constants.ServiceProps.PropTenantId);

      // The returned tenant domain is left empty when the instance metadata lacks the key.
      m = SoFactory.CreateMethod(Method.GetDomainByServiceInstance, CommonNameOf.MethodGetDomainByServiceInstance, MethodType.Read);
      so.Methods.Create(m)
          .AddInput(Constants.ServiceProps.PropServiceInstanceGuid, true)
          .AddReturn(Constants.ServiceProps.PropTenantDomain);

      // Declared as an update with two required inputs and no returns, matching a handler that
      // only writes.
      m = SoFactory.CreateMethod(Method.SetDomainByServiceInstance, CommonNameOf.MethodSetDomainByServiceInstance, MethodType.Update);
      so.Methods.Create(m)
          .AddInput(Constants.ServiceProps.PropServiceInstanceGuid, true)
          .AddInput(Constants.ServiceProps.PropTenantDomain, true);

      // No inputs are declared; the values come from the stored connection string.
      m = SoFactory.CreateMethod(Method.GetSmartAction, CommonNameOf.MethodGetSmartAction, MethodType.Read);
      so.Methods.Create(m)
          .AddReturn(Constants.ServiceProps.PropOAuthResource)
          .AddReturn(Constants.ServiceProps.PropOAuthResourceAudience)
          .AddReturn(Constants.ServiceProps.PropUserID);

      // All three inputs are required, because each goes into the connection string, and the
      // UserID is also used for the user lookup.
      m = SoFactory.CreateMethod(Method.SetSmartAction, CommonNameOf.MethodSetSmartAction, MethodType.Update);
      so.Methods.Create(m)
          .AddInput(Constants.ServiceProps.PropOAuthResource, true)
          .AddInput(Constants.ServiceProps.PropOAuthResourceAudience, true)
          .AddInput(Constants.ServiceProps.PropUserID, true);

      // No inputs or returns are declared, matching a handler that only deletes fixed keys.
      m = SoFactory.CreateMethod(Method.DeleteSmartAction, CommonNameOf.MethodDeleteSmartAction, MethodType.Update);
      so.Methods.Create(m);

      // The object is registered on the instance only after all methods are attached.
      serviceInstance.ServiceObjects.Create(so);
    }
    #endregion
  }
  #endregion
}
