/*
 * Connects a REST service described by a Swagger descriptor to the SmartObject broker framework.
 * GetConfigSection registers the settings. Each describe downloads the descriptor, obtains a
 * generated proxy assembly (cached per descriptor location) and registers service objects from the
 * proxy's RestMethod-marked methods. Execute makes sure that assembly is loaded, then takes the
 * first service object and its first method. It either invokes the proxy with timeout, SSL,
 * credential, certificate and header setup, copying return values and HTTP response data into the
 * result table, or runs a serialization method. Failures go through ErrorHandling, which puts the
 * error first among the service messages and marks the package unsuccessful. Two static locks are
 * shared by all instances, and CreateAssembly fills a thread-static flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    /// <summary>
    /// Main Service Class that extends the abstract class ServiceAssemblyBase,
    /// providing the basics of Describing the Service Object and executing on it.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "This the central entry and exit point for communication to/from the broker.")]
    public class Broker : ServiceAssemblyBase
    {
        /// <summary>
        /// Created on first read of EndpointFormatter and then kept, so it holds the compression
        /// setting and Assembly that were current when it was first built.
        /// </summary>
        private JsonSerializerEndpointFormatter _jsonSerializerEndpointFormatter;
        /// <summary>
        /// Filled only by TryParseDescriptorLocation and read back through DescriptorName.
        /// </summary>
        private string _descriptorName;
        /// <summary>
        /// Null until the Assembly getter finds a cached assembly for DescriptorLocation or
        /// BuildAssemblyCheck assigns one.
        /// </summary>
        private Assembly _assembly;
        /// <summary>
        /// Static, so it is shared by every Broker; CreateAssembly holds it around the
        /// check-then-build on Assemblies so that one descriptor location is generated only once.
        /// </summary>
        private static readonly object _assemblyGenerationLock = new object();
        /// <summary>
        /// Static lock taken by BuildAssemblyCheck; CreateAssembly takes _assemblyGenerationLock
        /// while this one is held, so the two are always acquired in this order.
        /// </summary>
        private static readonly object _createAssemblyLock = new object();
        /// <summary>
        /// Caches only a successfully parsed setting; a missing or unparsable value returns false
        /// without caching, so the configuration is read again next time.
        /// </summary>
        private bool? _breakOnErrorEnabled;
        /// <summary>
        /// Assigned only on the OAuth path of IsConfigured.
        /// </summary>
        private ISecurityManager _securityManager;

        /// <summary>
        /// Each thread has its own copy, defaulting to false; CreateAssembly sets it, so the value
        /// is only seen on the thread that ran the describe or execute.
        /// </summary>
        [ThreadStatic]
        public static bool threadKeyForceEquals;

        /// <summary>
        /// Gets the assembly for the web service object.
        /// </summary>
        private Assembly Assembly
        {
            get
            {
                // When Assemblies has nothing for the location, _assembly stays null and the
                // lookup is repeated on the next read.
                return _assembly ?? (_assembly = Assemblies.GetAssembly(DescriptorLocation));
            }
            set
            {
                _assembly = value;
            }
        }

        /// <summary>
        /// Gets if the Feature should raise exceptions when errors are encountered.
        /// </summary>
        /// <value>True if exceptions should be raised in errors, false otherwise (defaults to false).</value>
        public bool BreakOnErrorEnabled
        {
            get
            {
                if (_breakOnErrorEnabled.HasValue)
                {
                    return _breakOnErrorEnabled.Value;
                }

                bool enabled;
                object configValue = Service.ServiceConfiguration[Resources.Config_BreakOnError];
                // bool.TryParse accepts "True"/"False" in any case; a value such as "yes" falls
                // back to false.
                if (configValue == null || !bool.TryParse(configValue.ToString(), out enabled))
                {
                    return false;
                }

                _breakOnErrorEnabled = enabled;
                return _breakOnErrorEnabled.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debugging is enabled.
        /// </summary>
        public bool DebuggingEnabled
        {
            get { return Service.GetDebuggingEnabledSettingValue(); }
        }

        /// <summary>
        /// Gets or sets the service url.
        /// </summary>
        public string ServiceURL
        {
            get
            {
                // Surrounding double quotes are removed, so a stored value of "abc" in quotes is
                // returned as abc.
                string url = Service.ServiceConfiguration[Resources.Config_ServiceUrl].ToString();
                return url.Trim('"');
            }

            private set { Service.ServiceConfiguration[Resources.Config_ServiceUrl] = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this is a re-deployment of a previously configured instance that has returned
        /// to this development environment.  This value is used to indicate whether such an instance should be given
        /// the opportunity to refresh key underlying data sources.  Once true, it should never be false again after it is
        /// set initially.
        /// </summary>
        public bool IsNewInstance
        {
            get
            {
                bool result;
                // A missing key gives TryParse a null string, which fails and yields false; only a
                // stored "True" in any case yields true.
                return bool.TryParse(Service.ServiceConfiguration[Resources.Config_IsNewInstance]?.ToString(), out result) && result;
            }

            private set { Service.ServiceConfiguration[Resources.Config_IsNewInstance] = value; }
        }

        /// <summary>
        /// Gets or sets the descriptor url.
        /// </summary>
        public string DescriptorLocation
        {
            get
            {
                string url = Service.ServiceConfiguration[Resources.Config_DescriptorUrl].ToString();
                return url.Trim('"');
            }

            private set { Service.ServiceConfiguration[Resources.Config_DescriptorUrl] = value; }
        }

        /// <summary>
        /// Gets or sets the connection timeout in seconds.
        /// </summary>
        public int Timeout
        {
            get
            {
                int timeout;
                object configValue = Service.ServiceConfiguration[Resources.Config_Timeout];
                // Any missing or non-integer value gives 100 seconds, the same default
                // GetConfigSection registers; Execute converts this to milliseconds.
                if (configValue == null || !int.TryParse(configValue.ToString(), out timeout))
                {
                    return 100;
                }

                return timeout;
            }

            private set
            {
                Service.ServiceConfiguration[Resources.Config_Timeout] = value;
            }
        }

        /// <summary>
        /// Gets the formatter which we use to serialize/deserialize.
        /// </summary>
        /// <returns>The formatter we use to serialize/deserialize.</returns>
        public JsonSerializerEndpointFormatter EndpointFormatter
        {
            get
            {
                if (_jsonSerializerEndpointFormatter == null)
                {
                    // Reading Assembly here may trigger its lazy lookup; a null assembly at this
                    // moment stays in the formatter.
                    _jsonSerializerEndpointFormatter = new RestBrokerJsonSerializerEndpointFormatter(Service.GetCompressSettingValue(), Assembly, base.MessagesToLog, "RestBroker");
                }

                return _jsonSerializerEndpointFormatter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the enhanced .NET serialization uses compression.
        /// </summary>
        public bool SerializationCompressionEnabled
        {
            get { return this.Service.GetCompressSettingValue(); }
        }

        private string DescriptorName
        {
            get
            {
                Exception exception;
                // The descriptor location is parsed again on every read, and for a file URI the
                // parse also rewrites DescriptorLocation to the local path.
                if (TryParseDescriptorLocation(out exception))
                {
                    return _descriptorName;
                }

                // The message names the location; the inner exception is attached only when the
                // parse itself threw.
                string message = Resources.Error_InvalidServiceDescriptor + Environment.NewLine +
                                 DescriptorLocation;
                if (exception != null)
                {
                    throw new ServiceDescriptorException(message, exception);
                }

                throw new ServiceDescriptorException(message, null);
            }
        }

        public bool AuthForDescribe
        {
            get
            {
                // The `as string` cast means a non-string value is ignored and the default of true
                // is kept.
                var authForDescribeString = Service.ServiceConfiguration[Common.Properties.Resources.AddAuthForDescribe] as string;
                bool result = true;
                if (authForDescribeString != null)
                {
                    // bool.TryParse sets result to false when it fails, so an unparsable string
                    // such as "yes" turns authentication for describe off, while a missing value
                    // leaves it on.
                    bool.TryParse(authForDescribeString.ToString(), out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Returns if the Rest Broker has been configured.
        /// </summary>
        /// <returns>Returns true if the Rest Broker has been configured, otherwise false.</returns>
        private bool IsConfigured()
        {
            // Only OAuth services need the extra check; every other authentication mode counts as
            // configured.
            if (Service.ServiceConfiguration.ServiceAuthentication.AuthenticationMode != AuthenticationMode.OAuth)
            {
                return true;
            }

            // An OAuth resource with no matching element id is treated as configured.
            var resourceElementId = new K2Data("HostServerDB").GetElementIdFromOAuthResource(Service.ServiceConfiguration.ServiceAuthentication.OAuthResourceId);
            if (string.IsNullOrWhiteSpace(resourceElementId))
            {
                return true;
            }

            // The security manager is taken from the hosting service provider and kept in the
            // field.
            _securityManager = (ISecurityManager)HostingAppDomainManager.PrimaryServiceProvider.GetService(typeof(ISecurityManager));
            new LicenseFactory();

            var configurationServiceMappings = ConfigurationRepositoryFactory.Create(_securityManager);
            // Resources without a service type mapping, or mapped to an empty Guid, need no extra
            // settings.
            if (!configurationServiceMappings.ServiceTypeMappings.TryGetValue(resourceElementId, out Guid serviceTypeGuid) || serviceTypeGuid == Guid.Empty)
            {
                return true;
            }

            // For a mapped resource both host-server values must be non-blank; if either is blank
            // DescribeSchema throws.
            var integratorKey = _securityManager.GetHostServerConfigurationValue("[INTEGRATOR_KEY]");
            var accountId = _securityManager.GetHostServerConfigurationValue("[ACCOUNT_ID]");
            if (string.IsNullOrWhiteSpace(integratorKey) || string.IsNullOrWhiteSpace(accountId))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Federated describe Schema of broker service type.
        /// </summary>
        /// <returns>
        /// The Describe Schema with all its objects and methods.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Calls from external sources should not allow an unhandled Exception")]
        public override string DescribeSchema()
        {
            // This check runs outside the try block, so its exception reaches the caller directly
            // instead of going through ErrorHandling.
            if (!IsConfigured())
            {
                throw new Exception(Resources.Error_YouAreNotConfiguredForFeature);
            }

            try
            {
                // A header format that fails the Constants pattern records an error message, but
                // the describe keeps going.
                if (!Constants.AuthorizationHeaderFormat.IsMatch(GetAuthorizationHeaderPrefix(Service.ServiceConfiguration)))
                {
                    ErrorHandling(new RestBrokerException(Resources.Error_AuthorizationHeaderFormat, null));
                }

                // On the first describe (no service name yet) the service is only named and marked
                // as new; no proxy assembly is built in this call.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    Service.ServiceConfiguration[Resources.Config_IsNewInstance] = true.ToString();

                    //Initialize
                    Service.Name = Constants.InternalIllegalCharacters.Replace(DescriptorName, "_");
                    Service.MetaData.DisplayName = DescriptorName;
                    Service.MetaData.Description = Resources.Service_Description + DescriptorLocation;
                }
                else
                {
                    // Later describes always go through CreateAssembly, which downloads the
                    // descriptor again but returns the cached assembly for this location when one
                    // exists, and then registers the service objects.
                    BuildAssemblyCheck(true);
                }
            }
            catch (RestBrokerException exception)
            {
                ErrorHandling(exception);
            }
            catch (Exception exception)
            {
                ErrorHandling(new RestBrokerException(Resources.Exception_GenericDescribeSchemaError, exception));
            }

            // The base schema is returned even after an error; failure is reported through
            // ServicePackage messages and IsSuccessful.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Executes a Request for a Service Object's Method.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Calls from external sources should not allow an unhandled Exception")]
        public override void Execute()
        {
            // Declared outside the try so the general catch can pass them to
            // MethodExecutionException; they are still null if the failure comes before
            // assignment.
            ServiceObject serviceObject = null;
            Method method = null;

            try
            {
                // Builds the proxy assembly only when none is cached; without one nothing else can
                // run.
                if (!EnsureProxyAssemblyIsLoaded())
                {
                    ErrorHandling(new RestBrokerException(Resources.Error_CreatingProxyAssembly, null));
                    return;
                }

                // Only the first service object and its first method are executed.
                serviceObject = Service.ServiceObjects[0];
                method = serviceObject.Methods[0];
                switch (method.GetEndpointMethodType())
                {
                    case EndpointMethodType.Method:
                        // A new proxy instance is created for every execution.
                        IRequestMethods instance = CreateServiceInstance();
                        if (instance == null)
                        {
                            string serviceObjectMethod = serviceObject.Name + "_" + method.Name;
                            ErrorHandling(new RestBrokerException(Resources.Error_MissingProxyClass, serviceObjectMethod, null));
                            return;
                        }
                        ((RestSharp.RestClient)instance).Timeout = Timeout * 1000;
                        instance.SetupServerCertificateValidation(RequestMethodBase.ReadBypassSslSetting(Service.ServiceConfiguration[Resources.Config_BypassSslValidation]));
                        InjectCredentialsIntoAuthenticator(instance);
                        // A client certificate is attached only when a find value is configured.
                        if (!string.IsNullOrWhiteSpace(Service.GetX509CertificateFindValue()))
                        {
                            X509Certificate2 cert = null;
                            try
                            {
                                cert = this.Service.GetX509Certificate();
                            }
                            catch (ArgumentException argEx) // thrown if the certificate is not found
                            {
                                // certStore.Thumbprint was not found
                                // issue is configuration so we need a configuration exception
                                throw new ServiceConfigurationException(argEx.Message, null);
                            }
                            instance.SetupCertificateForRequest(cert);
                        }

                        // Headers must be set before the call. GetHttpResponse has to run after
                        // ExecuteEndpointServiceObject because it writes into row 0 of the result
                        // table that the call fills.
                        InjectHttpRequestHeaders(instance, method);
                        ExecuteEndpointServiceObject(EndpointFormatter, method, instance);
                        GetHttpResponse(instance);
                        break;

                    case EndpointMethodType.Serialization:
                        // Serialization methods use no proxy instance, although the proxy assembly
                        // was still ensured above.
                        var serializationServiceObject = new SerializationServiceObject(EndpointFormatter);
                        serializationServiceObject.Execute(method);
                        break;

                    default:
                        throw new InvalidEndpointMethodTypeException(Resources.Error_UnknownEndpointMethodType);
                }

                // Reached only when no exception escaped; exceptions swallowed inside
                // ExecuteEndpointServiceObject still end here as success.
                ServicePackage.IsSuccessful = true;
            }
            catch (RestBrokerException restBrokerException)
            {
                ErrorHandling(restBrokerException);
            }
            catch (Exception exception)
            {
                ErrorHandling(new MethodExecutionException(serviceObject, method, Resources.Error_BrokerExecutionFailed, exception));
            }
        }

        /// <summary>
        /// Configures the Rest Broker.
        /// </summary>
        /// <returns>The Config Url</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Calls from external sources should not allow an unhandled Exception")]
        public override string GetConfigSection()
        {
            try
            {
                // The flag is true when a descriptor or service URL is already stored, and its
                // negation is saved. Existing settings therefore give IsNewInstance "False", and a
                // blank configuration gives "True".
                bool isNewInstance = !string.IsNullOrWhiteSpace(Convert.ToString(Service.ServiceConfiguration[Resources.Config_DescriptorUrl])) || !string.IsNullOrWhiteSpace(Convert.ToString(Service.ServiceConfiguration[Resources.Config_ServiceUrl]));
                Service.ServiceConfiguration.Add(Resources.Config_IsNewInstance, false, (!isNewInstance).ToString());
                Service.ServiceConfiguration.Add(Resources.Config_DescriptorUrl, true, string.Empty);
                Service.ServiceConfiguration.Add(Resources.Config_ServiceUrl, false, string.Empty);
                Service.ServiceConfiguration.Add(Resources.Config_BreakOnError, false, false.ToString());
                // The default format matches the fallback in GetAuthorizationHeaderPrefix; {0} is
                // replaced by the OAuth token.
                Service.ServiceConfiguration.Add(Resources.Config_AuthorizationHeaderFormat, false, "Bearer {0}");
                // Stored as an int rather than a string; the Timeout getter parses ToString, so
                // both forms are read the same way.
                Service.ServiceConfiguration.Add(Resources.Config_Timeout, true, 100);
                Service.ServiceConfiguration.Add(Resources.Config_JObject, false, false.ToString());
                Service.ServiceConfiguration.Add(Resources.Config_TreatBinaryAsFile, false, false.ToString());
                Service.ServiceConfiguration.Add(Resources.Config_BypassSslValidation, false, false.ToString());
                Service.AddHttpHeadersConfigurationSettings();
                Service.AddDefaultHttpHeadersConfigurationSetting();
                Service.AddX509CertificateConfigurationSettings();
                Service.AddDefaultConfigurationSettings();
                Service.ServiceConfiguration.Add(Resources.Config_EqualsComparison, false, false.ToString());
                Service.ServiceConfiguration.Add(Resources.QueryStringParameterWithoutEncode, false, false.ToString());
                Service.AddAuthForDescribeConfigurationSettings();
            }
            catch (Exception exception)
            {
                ErrorHandling(new RestBrokerException(Resources.Error_UnableToGetConfigSetting, exception));
            }

            // The base config section is returned even when adding settings failed; the failure is
            // only visible in ServicePackage.
            return base.GetConfigSection();
        }

        public override void Extend()
        {
        }

        /// <summary>
        /// Handles the errors that the broker produces appending the service results with a fail status and a appropriate message.
        /// </summary>
        /// <param name="exception">The exception in need of decoding.</param>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters",
                        MessageId = "SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions.LoggerExtensions.WriteError(SourceCode.Logging.Logger,System.String)",
                        Justification = "Space providing separation does not need to be localized.")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Calls from external sources should not allow an unhandled Exception")]
        private void ErrorHandling(Exception exception)
        {
            try
            {
                // Existing messages are copied out and cleared so the new error can be added
                // first, then the originals are appended after it.
                List<ServiceMessage> messages = new List<ServiceMessage>(ServicePackage.ServiceMessages);
                ServicePackage.ServiceMessages.Clear();

                // Set some standard messaging but in English in case anything beyond this fails.
                string genericErrorMessage = GenerateExceptionMessage(exception);
                ServicePackage.ServiceMessages.Add(genericErrorMessage, MessageSeverity.Error);

                foreach (ServiceMessage message in messages)
                {
                    ServicePackage.ServiceMessages.Add(message);
                }

                // Only MethodExecutionException gets a detailed log entry (id 10710); other
                // exceptions reach the caller only through the service message.
                MethodExecutionException methodException = exception as MethodExecutionException;
                if (methodException != null)
                {
                    base.MessagesToLog.Add(
                        new LogMessage($"[RestBroker] - {nameof(ErrorHandling)}", 10710L, methodException.GetDetails()));
                }
            }
            catch (Exception ex)
            {
                // If building the message failed, a labelled fallback message is added and both
                // exceptions are logged under id 10711.
                ServicePackage.ServiceMessages.Add(Resources.Error_InternalErrorMessageLabel + ex.Message);
                base.MessagesToLog.Add(
                        new LogMessage($"[RestBroker] - {nameof(ErrorHandling)}", 10711L, ex + Environment.NewLine + Environment.NewLine, exception.ToString()));
            }

            // Set on every path, including when the handler itself failed.
            ServicePackage.IsSuccessful = false;
        }

        private string GenerateExceptionMessage(Exception errorException)
        {
            // A null exception gives a null message.
            if (errorException == null)
            {
                return null;
            }

            // Only one level of TargetInvocationException is unwrapped, which removes the
            // reflection wrapper from Invoke.
            if (errorException is TargetInvocationException)
            {
                errorException = errorException.InnerException;
            }

            StringBuilder exceptionDetails = new StringBuilder();
            // With debugging off only the message of the exception chosen by GetBaseException is
            // shown. With debugging on, the full exception text is followed by each inner
            // exception numbered from 0.
            if (!this.Service.GetDebuggingEnabledSettingValue())
            {
                Exception baseException = GetBaseException(errorException);
                exceptionDetails.Append(baseException.Message);
            }
            else
            {
                exceptionDetails.Append(errorException);
                Exception currentException = errorException.InnerException;
                int i = 0;
                while (currentException != null)
                {
                    // The first numbered line is appended straight after the outer exception text
                    // with no newline before it; later lines are separated by AppendLine.
                    exceptionDetails.AppendLine(i.ToString(CultureInfo.CurrentCulture) + " InnerException: " + currentException);
                    currentException = currentException.InnerException;
                    i++;
                }
            }

            return exceptionDetails.ToString();
        }

        private static Exception GetBaseException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            // Walks the whole InnerException chain and pushes every RestBrokerException found, so
            // Pop returns the innermost one.
            Stack<RestBrokerException> brokerExceptions = new Stack<RestBrokerException>();

            Exception lastException = null;
            while (exception != null)
            {
                RestBrokerException brokerException = exception as RestBrokerException;
                if (brokerException != null)
                {
                    brokerExceptions.Push(brokerException);
                }

                lastException = exception;
                exception = exception.InnerException;
            }

            // For the chain Exception → RestBrokerException A → RestBrokerException B →
            // IOException, this returns B. A chain with no RestBrokerException returns the
            // innermost exception (the IOException).
            if (brokerExceptions.Count > 0)
            {
                return brokerExceptions.Pop();
            }

            return lastException;
        }

        /// <summary>
        /// Ensures the proxy assembly is loaded.
        /// </summary>
        /// <returns>True if Proxy Assembly is in memory.</returns>
        private bool EnsureProxyAssemblyIsLoaded()
        {
            // Passing false builds only when no assembly is cached; the result is read back
            // through the lazy Assembly getter.
            BuildAssemblyCheck(false);

            return Assembly != null;
        }

        private void ExecuteEndpointServiceObject(IEndpointFormatter endpointFormatter, Method method, object instance)
        {
            ServiceObject serviceObject = method.GetServiceObject();
            // The type is taken from the live instance when there is one, otherwise it is resolved
            // from the service object through the formatter.
            var type = instance != null ? instance.GetType() : serviceObject.GetResolvedType(endpointFormatter);
            MethodInfo dotNetMethod = method.GetResolvedMethod(endpointFormatter, type);

            // The same parameter array is later passed to PopulateReturnProperties, so values the
            // call writes into it can be returned as well.
            object[] dotNetMethodParameters = dotNetMethod.CreateInputParameters(endpointFormatter, serviceObject, false);
            object dotNetReturnValue = null;

            try
            {
                dotNetReturnValue = dotNetMethod.Invoke(instance, dotNetMethodParameters);
            }
            catch (TargetInvocationException exception)
            {
                // Without an inner exception there is nothing to unwrap, so the original
                // reflection exception is rethrown.
                if (exception.InnerException == null)
                {
                    throw;
                }

                // The AlternateResponseException should be thrown to the plugin level so we can respond to fault/declined and retry etc.
                if (BreakOnErrorEnabled || ((!(exception.InnerException is AlternateResponseException) && !(exception.InnerException is System.Web.HttpException))))
                {
                    throw new MethodExecutionException(serviceObject, method, Resources.Error_MethodExecutionFailure, exception.InnerException);
                }
            }

            PopulateReturnProperties(endpointFormatter, method, serviceObject, dotNetMethod, dotNetMethodParameters, dotNetReturnValue);
        }

        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily",
                    Justification = "dotNetReturnValue is only enumerable under specific circumstances, so we can't cast just once.")]
        private static void PopulateReturnProperties(IEndpointFormatter endpointFormatter, Method method, ServiceObject serviceObject, MethodInfo dotNetMethod, object[] dotNetMethodParameters, object dotNetReturnValue)
        {
            // Always initialize
            serviceObject.Properties.InitResultTable();

            // May be null when the method has no return properties or none outside the excluded
            // names; the branches below use it as returned.
            Property property = GetMethodReturnProperty(dotNetMethod, method);

            if (method.Type == MethodType.List)
            {
                // When the call returned null, the first return value taken from the parameter
                // array is used instead; anything that is not enumerable leaves the table empty.
                var enumerable = dotNetReturnValue == null ? dotNetMethod.GetFirstReturnValue(dotNetMethodParameters) as IEnumerable : dotNetReturnValue as IEnumerable;
                if (enumerable == null)
                {
                    return;
                }

                var enumerableElementType = enumerable.GetType().GetArrayOrEnumerableElementType();

                // Elements that are not valid complex types are written in one PopulateList call;
                // complex elements are handled one by one below.
                if (!enumerableElementType.IsValidComplexType(endpointFormatter))
                {
                    property.PopulateList(endpointFormatter, enumerable);
                    return;
                }

                foreach (object value in enumerable)
                {
                    if (method.IsToSerializedItem())
                    {
                        property.Value = enumerableElementType.GetSerializedItem(endpointFormatter, value);
                    }
                    else
                    {
                        method.PopulatePropertyValues(endpointFormatter, property, value);
                    }

                    // Binding inside the loop adds one result row per element.
                    method.GetServiceObject().Properties.BindPropertiesToResultTable();
                }
            }
            else
            {
                if (method.IsToSerializedItem()) // toSerializedItem
                {
                    if (dotNetReturnValue != null)
                    {
                        var type = property.GetResolvedType(endpointFormatter);
                        var value = dotNetReturnValue;

                        //handle Array
                        if (type.IsArray)
                        {
                            var items = dotNetReturnValue as IEnumerable;
                            if (items != null)
                            {
                                value = items.ConvertEnumerableToArray();
                            }
                        }

                        var valueObj = dotNetMethod.ReturnType.GetSerializedItem(endpointFormatter, value);

                        property.Value = valueObj;
                    }

                    // Return parameters are filled here with true and in the plain branch with
                    // false, so the two paths differ in that flag.
                    serviceObject.PopulateReturnParameters(endpointFormatter, dotNetMethod, dotNetMethodParameters, true);
                }
                else if (method.IsReadItem())
                {
                    var propertyBuilder = new ReadItemPropertyBuilder(serviceObject, endpointFormatter, dotNetMethod);
                    propertyBuilder.PopulateReturns(dotNetReturnValue, property, dotNetMethodParameters);
                }
                else
                {
                    // A file-typed return needs a FileProperty on the service object; its data is
                    // stored as Base64 with its file name.
                    if (dotNetReturnValue != null && Extensions.TypeExtensions.IsFileType(dotNetReturnValue.GetType()))
                    {
                        var file = (RequestFile)dotNetReturnValue;
                        if (!(method.GetServiceObject().Properties.FirstOrDefault(i => i.SoType == SoType.File) is FileProperty dePropFile))
                        {
                            throw new RestBrokerException($"{Resources.Error_ReturnFilePropertyNotFound} '{method.Name}'", null);
                        }
                        dePropFile.FileName = file.FileName;
                        dePropFile.Content = Convert.ToBase64String((file).GetData());
                    }
                    else
                    {
                        method.PopulatePropertyValues(endpointFormatter, property, dotNetReturnValue);
                    }
                    serviceObject.PopulateReturnParameters(endpointFormatter, dotNetMethod, dotNetMethodParameters, false);
                }

                // Non-list methods bind one row after all properties are set.
                serviceObject.Properties.BindPropertiesToResultTable();
            }
        }

        /// <summary>
        /// Gets the last return property that is not a special cased property, e.g. HttpResponseCode.
        /// </summary>
        /// <param name="methodInfo">The dotnet instance.</param>
        /// <param name="method">The Method reference we will get the return type for.</param>
        /// <returns>
        /// Method return property
        /// </returns>
        private static Property GetMethodReturnProperty(MethodInfo methodInfo, Method method)
        {
            if (methodInfo == null || !methodInfo.GetReturnTypes().Any() || method == null || method.ReturnProperties.Count == 0)
            {
                return null;
            }

            // Takes the last matching property in the service object's property order, skipping
            // header properties and the HttpResponseCode and HttpResponseContent properties that
            // GetHttpResponse fills.
            var ret = method.GetServiceObject().Properties.LastOrDefault(p => method.ReturnProperties.Contains(p.Name)
                                                && p.GetEndpointPropertyType() != EndpointPropertyType.HttpHeaders
                                                && p.Name != "HttpResponseCode"
                                                && p.Name != "HttpResponseContent");
            return ret;
        }

        private void AppendAuthenticationHeader(Dictionary<string, string> httpHeaders)
        {
            // No header is added when the service has no OAuth token.
            var oauthToken = Service.ServiceConfiguration.ServiceAuthentication.OAuthToken;
            if (!string.IsNullOrWhiteSpace(oauthToken))
            {
                // With the default format "Bearer {0}" and token abc the value is "Bearer abc".
                // Dictionary.Add throws if an Authorization header was already supplied among the
                // request headers.
                httpHeaders.Add("Authorization", string.Format(CultureInfo.InvariantCulture, GetAuthorizationHeaderPrefix(Service.ServiceConfiguration), oauthToken));
            }
        }

        internal static string GetAuthorizationHeaderPrefix(ServiceConfiguration serviceConfig)
        {
            // A missing key or an empty configured value both fall back to the default format.
            if (serviceConfig.Contains(Resources.Config_AuthorizationHeaderFormat))
            {
                string configuredValue = serviceConfig[Resources.Config_AuthorizationHeaderFormat]?.ToString();
                if (!string.IsNullOrEmpty(configuredValue))
                {
                    return configuredValue;
                }
            }

            return "Bearer {0}";
        }

        private void BuildAssemblyCheck(bool isDescribe)
        {
            lock (_createAssemblyLock)
            {
                // Describe always calls CreateAssembly, while execute calls it only when no
                // assembly is known; ContinueDescribe also runs while the lock is held.
                if (isDescribe || Assembly == null)
                {
                    Assembly = CreateAssembly();
                }

                if (isDescribe)
                {
                    ContinueDescribe();
                }
            }
        }

        private void ContinueDescribe()
        {
            // A null assembly records an error, but registration continues below.
            if (Assembly == null)
            {
                ErrorHandling(new RestBrokerException(Resources.Error_FailedToCreateProxyAssembly, null));
            }

            // Adds core Serialization / Deserialization extension methods.
            Service.AddSerializationServiceObjects(EndpointFormatter);

            // Generate all service objects from the types in the proxy assembly.
            var t = Assembly.GetProxyType();
            if (t != null)
            {
                // Only public, non-constructor methods of the proxy type are considered, then
                // narrowed to those carrying RestMethodAttribute.
                var serviceMethods = t.GetMethods().Where(m => m.IsPublic && !m.IsConstructor).ToList();
                if (serviceMethods.Any())
                {
                    //Filter to only those that are marked with RestMethodAttributes
                    MethodInfo[] methodsToDescribe = serviceMethods.Where(m => m.GetCustomAttributes<RestMethodAttribute>(false).Any()).ToArray();
                    DescribeAsObjects describeFactory = new DescribeAsObjects(this);
                    describeFactory.RegisterMethods(methodsToDescribe);
                }
            }

            // Adds the http header extension methods
            Service.AddHttpHeaderPropertyToMethods(EndpointFormatter);

            // Add the http header service object
            new SerializationServiceObject(EndpointFormatter).AddHttpHeaderServiceObjects(Service, Service.GetSystemTypesFolder());

            // Sort the Service Object Folders alphabetically.
            Service.ServiceFolders.Sort();

            ServicePackage.IsSuccessful = true;
        }

        private Assembly CreateAssembly()
        {
            string descriptorLocation = DescriptorLocation;
            // TryParse writes straight into the thread-static field, so a missing or invalid
            // setting resets it to false on this thread.
            bool.TryParse(Service.ServiceConfiguration[Resources.Config_EqualsComparison]?.ToString(), out threadKeyForceEquals);

            try
            {
                HttpClient httpClient = new HttpClient(descriptorLocation);
                string descriptor;
                // AuthForDescribe decides whether the service's authentication is used to fetch
                // the descriptor.
                using (Stream response = httpClient.GetResponseStream(Service.ServiceConfiguration.ServiceAuthentication,AuthForDescribe))
                {
                    if (response == null || !response.CanRead)
                    {
                        throw new RestBrokerException(Resources.Error_UnableToReadServiceDescriptor + Environment.NewLine + descriptorLocation, null);
                    }

                    descriptor = new StreamReader(response).ReadToEnd();
                }

                // Only Swagger descriptors are accepted; anything else fails before code
                // generation.
                if (!SwaggerAssemblyBuilder.IsSwaggerDescriptor(descriptor))
                {
                    throw new RestBrokerException(Resources.Error_Swagger2DescriptorRequired, descriptorLocation, null);
                }

                // Generate proxy from the Swagger descriptor.
                string assemblyName = GetAssemblyName(Service.Name);

                // A second lookup inside the lock means that when two threads race, only the first
                // generates; the other returns the cached assembly. Brokers with the same
                // descriptor location share one assembly.
                lock (_assemblyGenerationLock)
                {
                    // Make sure another thread has not already generated the assembly and put it behind the [dictionary] lock.
                    Assembly assembly = Assemblies.GetAssembly(descriptorLocation);
                    if (assembly != null)
                    {
                        return assembly;
                    }

                    // Defaults IsNewInstance to false when the setting was never added, before the
                    // builder reads the configuration.
                    if (!Service.ServiceConfiguration.Contains(Resources.Config_IsNewInstance))
                    {
                        Service.ServiceConfiguration[Resources.Config_IsNewInstance] = false.ToString();
                    }

                    SwaggerAssemblyBuilder assemblyBuilder = new SwaggerAssemblyBuilder(descriptor, assemblyName, Service.ServiceConfiguration);
                    assembly = assemblyBuilder.BuildAssembly();
                    if (assembly == null)
                    {
                        throw new RestBrokerException(Resources.Error_FailedToCreateProxyAssembly, null);
                    }

                    // Cached under the descriptor location, which is the key the Assembly getter
                    // and later lookups use.
                    Assemblies.Update(descriptorLocation, assembly);

                    return assembly;
                }
            }
            catch (UriFormatException exception)
            {
                throw new RestBrokerException(Resources.Error_UnableToReadServiceDescriptor, exception);
            }
        }

        private IRequestMethods CreateServiceInstance()
        {
            // Needs a public parameterless constructor on the proxy type, and the cast requires it
            // to implement IRequestMethods.
            return (IRequestMethods)Activator.CreateInstance(Assembly.GetProxyType());
        }

        private static string GetAssemblyName(string serviceName)
        {
            // Characters other than letters, digits and dots become underscores, so "My Service-1"
            // becomes "My_Service_1".
            string assemblyName = Regex.Replace(serviceName, "[^A-Za-z\\.0-9]", "_");
            // Names that do not start with a letter get a T prefix, for example "1abc" becomes
            // "T1abc" and "_x" becomes "T_x".
            if (!Regex.IsMatch(assemblyName, "^[A-Za-z]+"))
            {
                assemblyName = string.Format(CultureInfo.CurrentCulture, "T{0}", assemblyName);
            }

            return assemblyName;
        }

        private void GetHttpResponse(IRequestMethods instance)
        {
            // Without a response, no header, status or content values are written.
            if (instance.HttpResponse == null)
            {
                return;
            }

            ServiceObject soInfo = Service.ServiceObjects[0];
            Method method = soInfo.Methods[0];
            Property property = soInfo.GetProperty(EndpointPropertyType.HttpHeaders);

            // Response headers are copied only when the header property is one of the method's
            // return properties.
            if (property != null && method.ReturnProperties.Contains(property.Name))
            {
                // The `as string` cast turns non-string header values into null.
                List<HttpHeader> headers = instance.HttpResponse.Headers.Select(p => new HttpHeader
                {
                    Name = p.Name,
                    Value = p.Value as string,
                }).ToList();

                this.SetHttpHeaderResponsePropertyValue(EndpointFormatter, headers);
            }

            property = soInfo.Properties.FirstOrDefault(p => p.Name == "HttpResponseCode");
            // Returning here also skips HttpResponseContent, so content is written only when the
            // status code property is a return property too.
            if (property == null || !method.ReturnProperties.Contains(property.Name))
            {
                return;
            }

            // Status and content go into the first row only, and only when the table has that
            // column.
            if (ServicePackage.ResultTable != null && ServicePackage.ResultTable.Rows.Count > 0)
            {
                if (ServicePackage.ResultTable.Columns.Contains(property.Name))
                {
                    ServicePackage.ResultTable.Rows[0][property.Name] = instance.HttpResponse.StatusCode;
                }
            }

            property = soInfo.Properties.FirstOrDefault(p => p.Name == "HttpResponseContent");
            if (property == null || !method.ReturnProperties.Contains(property.Name))
            {
                return;
            }

            if (ServicePackage.ResultTable != null && ServicePackage.ResultTable.Rows.Count > 0)
            {
                if (ServicePackage.ResultTable.Columns.Contains(property.Name))
                {
                    ServicePackage.ResultTable.Rows[0][property.Name] = instance.HttpResponse.Content;
                }
            }
        }

        private void InjectCredentialsIntoAuthenticator(IRequestMethods instance)
        {
            ICredentials credentials = Service.GetCredentials();
            // GetBasicAuthenticator is passed as a callback instead of being called here.
            instance.SetupAuthenticator(credentials, GetBasicAuthenticator);
        }

        /// <summary>
        /// Gets a basic authenticator based on the user name and password from the service mappings
        /// <br />
        /// This assumes that the service is set to multiple credentials.
        /// </summary>
        /// <returns>A basic authenticator based on the user name and password.</returns>
        private RestSharp.Authenticators.HttpBasicAuthenticator GetBasicAuthenticator()
        {
            ServiceAuthentication serviceAuthentication = Service.ServiceConfiguration.ServiceAuthentication;
            // Basic authentication works only with static credentials; any other mode throws
            // AuthenticationException.
            if (serviceAuthentication.AuthenticationMode != AuthenticationMode.Static)
            {
                throw new AuthenticationException(Resources.Exception_BasicAuthenticationRequiresStaticCredentials);
            }

            return new RestSharp.Authenticators.HttpBasicAuthenticator(serviceAuthentication.UserName, serviceAuthentication.Password);
        }

        private void InjectHttpRequestHeaders(IRequestMethods instance, Method method)
        {
            // Found by name through reflection; a proxy without this method gets no request
            // headers, including no Authorization header.
            MethodInfo setRequestHeaderMethodInfo = instance.GetType().GetMethod("SetHttpRequestHeaders");
            if (setRequestHeaderMethodInfo == null)
            {
                return;
            }

            Dictionary<string, string> httpHeaders = new Dictionary<string, string>();
            HttpHeader[] headers = method.GetServiceInstance().GetHttpRequestHeaders(EndpointFormatter);
            if (headers != null && headers.Any())
            {
                // Duplicate header names make ToDictionary throw ArgumentException.
                httpHeaders = headers.ToDictionary(i => i.Name, i => i.Value);
            }

            this.AppendAuthenticationHeader(httpHeaders);

            setRequestHeaderMethodInfo.Invoke(instance, new object[] { httpHeaders });
        }

        /// <summary>
        /// Attempts to resolve the Service Name and descriptor location from the Descriptor Location string.
        /// </summary>
        /// <param name="exception">The exception encountered when trying to parse (required witht this was that the method returns the result of this
        /// and the exception needs to be thrown down stream).</param>
        /// <returns>True and sets _descriptorName if the name could be resolved, otherwise false.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "This exception is sent back to the caller, which rethrows it")]
        private bool TryParseDescriptorLocation(out Exception exception)
        {
            exception = null;
            try
            {
                Uri url;
                // Relative or malformed locations return false without an exception, and
                // DescriptorName then throws without an inner exception.
                if (!Uri.TryCreate(DescriptorLocation, UriKind.Absolute, out url))
                {
                    return false;
                }

                // For non-file URIs the name comes from the last path segment, and
                // DescriptorLocation is left unchanged.
                if (!url.IsFile)
                {
                    _descriptorName = url.Segments.LastOrDefault().LeftOf(".");
                    return true;
                }

                // A file URI whose file does not exist is treated as an invalid location.
                if (!File.Exists(url.LocalPath))
                {
                    return false;
                }

                _descriptorName = Path.GetFileName(url.LocalPath).LeftOf(".");
                // Rewrites the stored setting to the plain local path, so later reads of
                // DescriptorLocation return that path.
                DescriptorLocation = url.LocalPath;
                return true;
            }
            catch (Exception exc)
            {
                // The exception is returned instead of thrown so that DescriptorName can attach it
                // to a ServiceDescriptorException.
                exception = exc;
                return false;
            }
        }
    }
}
