/*
 * Acts as the SmartObject service broker for an OData V4 endpoint. GetConfigSection registers the
 * settings, and DescribeSchema either derives a service name from the service URL or, when a name
 * is already set, builds the proxy assembly and service objects. Execute runs one requested
 * method. Settings, proxy assembly and connector are created lazily, each needing the one before,
 * and all read Service.ServiceConfiguration. The connector is dropped after each Execute, while
 * the proxy assembly and settings stay in their fields.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.General;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ODataConstants = SourceCode.SmartObjects.Services.Endpoints.ODataV4.ODataConstants;

namespace SourceCode.SmartObjects.Services.EndpointsV4.OData
{

    public class Broker : ServiceAssemblyBase
    {
        private const string BrokerName = "ODataBroker";
        private ODataConnector _odataConnector;
        private ODataProxyAssembly _odataProxyAssembly;
        private ODataServiceObjectResolver _odataResolver;
        private ODataServiceSettings _odataServiceSettings;
        private string _excludedParametersList;
        public Broker()
        {
        }

        internal string DefaultHttpMethodForOperations
        {
            get
            {
                // Only the exact strings "POST" and "GET" are accepted. An unset, lowercase or
                // other value, such as "get" or "PUT", falls back to POST.
                var method = Service.ServiceConfiguration[Resources.Default_HttpMethod_For_Service_Operations] as string;
                if ((method != ODataConstants.HttpPOST) && (method != ODataConstants.HttpGET))
                {
                    method = ODataConstants.HttpPOST;
                }
                return method;
            }
        }

        internal ODataJsonSerializerEndpointFormatter EndpointFormatter
        {
            get
            {
                // A formatter is requested from Service on every read and is bound to the proxy
                // assembly and connector, so reading it may build both.
                return Service.GetOdataJsonSerializerEndpointFormatter(ODataProxyAssembly.Assembly, ODataConnector, MessagesToLog, BrokerName);
            }
        }

        internal IEnumerable<HttpHeader> HttpRequestHeaders
        {
            get
            {
                // Null assembly and connector are passed, so this never touches
                // ODataProxyAssembly. ODataServiceSettings reads this property while its own field
                // is still null, so going through EndpointFormatter would re-enter
                // ODataServiceSettings without end.
                return Service.GetHttpRequestHeaders(Service.GetOdataJsonSerializerEndpointFormatter(null, null, MessagesToLog, BrokerName));
            }
        }

        internal ODataConnector ODataConnector
        {
            get
            {
                // Built on first use from the proxy assembly, which itself needs the settings.
                // Execute sets the field back to null, so each execution gets a fresh connector.
                if (_odataConnector == null)
                    _odataConnector = new ODataConnector(ODataProxyAssembly.Assembly, ODataServiceSettings);
                return _odataConnector;
            }
        }

        internal ODataProxyAssembly ODataProxyAssembly
        {
            get
            {
                if (_odataProxyAssembly == null)
                    _odataProxyAssembly = new ODataProxyAssembly(ODataServiceSettings);
                return _odataProxyAssembly;
            }
        }

        internal ODataServiceSettings ODataServiceSettings
        {
            get
            {
                if (_odataServiceSettings == null)
                    _odataServiceSettings = new ODataServiceSettings(Service.ServiceConfiguration, HttpRequestHeaders);
                return _odataServiceSettings;
            }
        }

        internal string ExcludeParameters
        {
            get
            {
                // Computed once and cached, with spaces removed and the text lowercased, so "
                // $Top, $skip " becomes "$top,$skip". An unset value gives an empty string, which
                // matches no option in GetPagingQueryOptions.
                if (_excludedParametersList == null)
                {
                    var excludedParams = Service.ServiceConfiguration[Resources.ExcludeParameters] as string;
                    if (excludedParams != null)
                        _excludedParametersList = excludedParams.Replace(" ", string.Empty).ToLower();
                    else
                        _excludedParametersList = string.Empty;
                }
                return _excludedParametersList;
            }
        }

        #region ServiceAssemblyBase Overrides

        public override string DescribeSchema()
        {
            try
            {
                // With no name yet, only the name, display name and description are filled in from
                // the URL. The assembly and service objects are built only on a call where the
                // name is already set.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    var serviceName = ODataServiceSettings.ODataServiceUrl.Segments.LastOrDefault();
                    if (!string.IsNullOrEmpty(serviceName))
                    {
                        serviceName = serviceName.Replace(".svc", "");
                    }
                    // For a last segment of "my-data.svc/", removing .svc gives "my-data/".
                    // Non-word runs then become underscores ("my_data_"), trimming gives
                    // "my_data", and title casing gives "My_Data" before FormatText.SystemName is
                    // applied.
                    serviceName = System.Text.RegularExpressions.Regex.Replace(serviceName, @"\W+", "_").Trim('_');
                    serviceName = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(serviceName);
                    Service.Name = FormatText.SystemName(serviceName);
                    Service.MetaData.DisplayName = serviceName;
                    Service.MetaData.Description =
                        Resources.ServiceDescription + Environment.NewLine + ODataServiceSettings.ODataServiceUrl;
                }
                else
                {
                    // The assembly is updated for this service name before the resolver is
                    // created, so the resolver adds service objects from it. System objects come
                    // after, through EndpointFormatter, and then the folders are sorted.
                    ODataProxyAssembly.UpdateAssembly(true, Service.Name);
                    _odataResolver = new ODataServiceObjectResolver(this);
                    _odataResolver.AddServiceObjects();
                    Service.AddSystemServiceObjects(EndpointFormatter);
                    Service.ServiceFolders.Sort();
                    ServicePackage.IsSuccessful = true;
                }
                // Runs in both branches, with precision 28 and scale 9.
                Service.AddDecimalMaxValue(ODataConstants.DecimalPrecision, ODataConstants.DecimalScale);
            }
            catch (Exception ex)
            {
                // The exception goes to ErrorHandling as it is, and base.DescribeSchema is still
                // returned afterwards.
                this.ErrorHandling(ex);
            }
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            try
            {
                // The assembly is updated only when none is loaded, so repeated executions on one
                // broker reuse it.
                if (ODataProxyAssembly.Assembly == null)
                    ODataProxyAssembly.UpdateAssembly(false, Service.Name);
                // Only the first method of the first service object is run, through a resolver
                // created for this call.
                var method = Service.ServiceObjects[0].Methods[0];
                _odataResolver = new ODataServiceObjectResolver(this);
                _odataResolver.ExecuteMethod(method);
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                // Unlike DescribeSchema, the exception passes through GenerateException before
                // ErrorHandling.
                this.ErrorHandling(ex.GenerateException());
            }
            finally
            {
                // Runs after both success and failure. Only a connector that was actually created
                // is cleaned up, and the field is reset so the next access builds a new one.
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
            // ExcludeParameters defaults to empty, so nothing is excluded until it is set. The
            // authorization format default equals ODataConstants.DefaultAuthorizationHeaderFormat.
            Service.ServiceConfiguration.Add(Resources.ODataServiceUrl, true, string.Empty);
            Service.ServiceConfiguration.Add(Resources.Metadata_Url_Or_File_Path, false, string.Empty);
            Service.ServiceConfiguration.Add(Resources.Default_HttpMethod_For_Service_Operations, false, ODataConstants.HttpPOST);
            Service.ServiceConfiguration.Add(Resources.IgnoreResourceNotFoundException, false, true.ToString());
            Service.ServiceConfiguration.Add(Resources.IgnoreMissingProperties, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.Use_POST_Tunneling, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.HandleServiceOperationFilters, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.AddQueryOptionsToMethods, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.AddNavigationPropertiesToListMethods, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.ExcludeParameters, false, "");
            Service.ServiceConfiguration.Add(Resources.AuthorizationHeaderFormat, false, "Bearer {0}");
            Service.AddDefaultConfigurationSettings();
            Service.AddHttpHeadersConfigurationSettings();
            Service.AddDefaultHttpHeadersConfigurationSetting();
            Service.AddX509CertificateConfigurationSettings();
            Service.AddAuthForDescribeConfigurationSettings();
            Service.ServiceConfiguration.Add(Resources.AddInputPropsFromReturn, false, false.ToString());
            Service.ServiceConfiguration.Add(Resources.OData_Timeout, false, String.Empty);
            return base.GetConfigSection();
        }
        #endregion
    }
}
