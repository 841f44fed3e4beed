/*
 * Sets up and runs an OData service broker on top of ServiceAssemblyBase. GetConfigSection
 * registers the settings. DescribeSchema runs in two modes: with no service name it only derives a
 * name and description from the service URL; with a name it compiles the proxy assembly and adds
 * service objects. Execute makes sure a compiled proxy exists, runs the first method of the first
 * service object, and then discards the connector. The settings, proxy assembly and connector are
 * built lazily in that dependency order and cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Data.OData;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.OData
{
  public class Broker : ServiceAssemblyBase
  {
    #region Private Members

    private const string BrokerName = "ODataBroker";
    private ODataConnector _odataConnector;
    private ODataProxyAssembly _odataProxyAssembly;
    private ODataServiceObjectResolver _odataResolver;
    private ODataServiceSettings _odataServiceSettings;
    private string _excludedParametersList;

    #endregion Private Members
    #region Internal Properties

    /// <summary>
    /// Only the exact, case-sensitive values "POST" and "GET" are kept; anything else, such as null
    /// or "get", becomes "POST".
    /// </summary>
    internal string DefaultHttpMethodForOperations
    {
      get
      {
        string value = Service.ServiceConfiguration[Resources.Default_HttpMethod_For_Service_Operations] as string;
        if ((value != "POST" && value != "GET"))
        {
          value = "POST";
        }

        return value;
      }
    }

    /// <summary>
    /// Not cached: every read asks Service for a formatter built from the current proxy assembly
    /// and connector.
    /// </summary>
    internal ODataJsonSerializerEndpointFormatter EndpointFormatter
    {
      get
      {
        return Service.GetOdataJsonSerializerEndpointFormatter(ODataProxyAssembly.Assembly, ODataConnector, MessagesToLog, BrokerName);
      }
    }

    internal IEnumerable<HttpHeader> HttpRequestHeaders
    {
      get
      {
        // Null assembly and connector are passed because ODataServiceSettings reads these headers
        // while it is being built; touching ODataProxyAssembly here would call back into
        // ODataServiceSettings before it is set and recurse.
        return Service.GetHttpRequestHeaders(Service.GetOdataJsonSerializerEndpointFormatter(null, null, MessagesToLog, BrokerName));
      }
    }

    internal ODataConnector ODataConnector
    {
      get
      {
        // Execute sets this field back to null in its finally block, so each execution builds a
        // fresh connector.
        return _odataConnector ?? (_odataConnector = new ODataConnector(ODataProxyAssembly.Assembly, ODataServiceSettings));
      }
    }

    internal ODataProxyAssembly ODataProxyAssembly
    {
      get
      {
        return _odataProxyAssembly ?? (_odataProxyAssembly = new ODataProxyAssembly(ODataServiceSettings));
      }
    }

    internal ODataServiceSettings ODataServiceSettings
    {
      get
      {
        return _odataServiceSettings ?? (_odataServiceSettings = new ODataServiceSettings(Service.ServiceConfiguration, HttpRequestHeaders));
      }
    }

    internal string ExcludeParameters
    {
      get
      {
        // Cached after the first read, e.g. "Id, Name" becomes "id,name"; a missing setting caches
        // an empty string, so the configuration is not read again.
        if (_excludedParametersList == null)
        {
          string excludeParams = Service.ServiceConfiguration[Resources.ExcludeParameters] as string;
          if (excludeParams != null)
          {
            _excludedParametersList = excludeParams.Replace(" ", string.Empty).ToLower();
          }
          else
          {
            _excludedParametersList = string.Empty;
          }
        }

        return _excludedParametersList;
      }
    }
    #endregion Internal Properties

    #region Public Methods

    public override string DescribeSchema()
    {
      try
      {
        // First describe pass: the name comes from the last URL segment, e.g. "Northwind.svc"
        // becomes "Northwind"; runs of non-word characters become "_" and outer underscores are
        // trimmed before title-casing.
        if (string.IsNullOrEmpty(Service.Name))
        {
          var fileName = this.ODataServiceSettings.ODataServiceUrl.Segments.LastOrDefault();
          if (!string.IsNullOrEmpty(fileName))
          {
            fileName = fileName.Replace(".svc", "");
          }

          fileName = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Regex.Replace(fileName, @"\W+", "_").Trim('_'));
          Service.Name = fileName.SystemName();
          Service.MetaData.DisplayName = fileName;
          Service.MetaData.Description = $"{Resources.ServiceDescription}{Environment.NewLine}{this.ODataServiceSettings.ODataServiceUrl.ToString()}";
        }
        else
        {
          // Passing true makes the proxy also parse the EDM model, which the resolver needs to
          // build the service objects; system objects and folder sorting follow that step.
          ODataProxyAssembly.UpdateAssembly(true, Service.Name);
          _odataResolver = new ODataServiceObjectResolver(this);
          _odataResolver.AddServiceObjects();
          Service.AddSystemServiceObjects(EndpointFormatter);
          Service.ServiceFolders.Sort();
          ServicePackage.IsSuccessful = true;
        }

        // Runs in both branches, after either one succeeds.
        Service.AddDecimalMaxValue(28, 9);
      }
      catch (Exception ex)
      {
        // Errors are handed to ErrorHandling and base.DescribeSchema is still returned.
        this.ErrorHandling(ex);
      }

      return base.DescribeSchema();
    }

    public override void Execute()
    {
      try
      {
        // The compiled proxy is looked up by service URL, so compilation happens only when nothing
        // is stored yet; false skips EDM parsing.
        if (ODataProxyAssembly.Assembly == null)
        {
          ODataProxyAssembly.UpdateAssembly(false, Service.Name);
        }

        // Only the first method of the first service object is executed; an empty collection
        // throws here and lands in the catch.
        Method method = Service.ServiceObjects[0].Methods[0];

        _odataResolver = new ODataServiceObjectResolver(this);
        _odataResolver.ExecuteMethod(method);
        ServicePackage.IsSuccessful = true;
      }
      catch (Exception ex)
      {
        // Unlike DescribeSchema, the exception goes through GenerateException before it is
        // handled.
        this.ErrorHandling(ex.GenerateException());
      }
      finally
      {
        // Runs on success and on failure, so the connector never outlives one Execute call.
        if (_odataConnector != null)
        {
          _odataConnector.CleanUp();
          _odataConnector = null;
        }
      }
    }

    public override void Extend()
    {
    }

    public override string GetConfigSection()
    {
      // The service URL is the only entry added with true as the second argument; the others get
      // defaults such as "POST" or the "Bearer {0}" format string.
      Service.ServiceConfiguration.Add(Resources.ODataServiceUrl, true, string.Empty);
      Service.ServiceConfiguration.Add(Resources.Metadata_Url_Or_File_Path, false, string.Empty);
      Service.ServiceConfiguration.Add(Resources.Default_HttpMethod_For_Service_Operations, false, "POST");
      Service.ServiceConfiguration.Add(Resources.IgnoreResourceNotFoundException, false, true.ToString());
      Service.ServiceConfiguration.Add(Resources.IgnoreMissingProperties, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.Use_POST_Tunneling, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.HandleServiceOperationFilters, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.AddQueryOptionsToMethods, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.AddNavigationPropertiesToListMethods, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.ExcludeParameters, false, string.Empty);
      Service.ServiceConfiguration.Add(Resources.AuthorizationHeaderFormat, false, "Bearer {0}");

      Service.AddDefaultConfigurationSettings();
      Service.AddHttpHeadersConfigurationSettings();
      Service.AddDefaultHttpHeadersConfigurationSetting();
      Service.AddX509CertificateConfigurationSettings();

      Service.ServiceConfiguration.Add(Resources.AddInputPropsFromReturn, false, false.ToString());
      Service.ServiceConfiguration.Add(Resources.OData_Timeout, false, string.Empty);
      return base.GetConfigSection();
    }
    #endregion Public Methods
  }
}
