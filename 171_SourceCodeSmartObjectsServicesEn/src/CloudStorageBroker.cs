/*
 * Bridges the SmartObject host and the service object classes by reflection, through three calls
 * that the host makes separately. GetConfigSection registers the configuration keys.
 * DescribeSchema asks the container for each describable service object type and adds the schema
 * each one returns. Execute maps the first method of the first service object onto a .NET
 * instance, sets its properties, invokes the method and copies the returned package into the
 * host's package. The eight injected dependencies are shared across these calls, and each method
 * checks the ones it uses, throwing InvalidOperationException when one is missing.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Common.Extensions;
    using Constants;
    using Extensions;
    using Logging;
    using Properties;
    using ServiceObjects;
    using Utilities;
    using Wrappers.Interfaces;

    internal class CloudStorageBroker : ICloudStorageBroker
    {
        /// <summary>
        /// The service instance.
        /// </summary>
        private readonly IServiceInstance _serviceInstance;

        /// <summary>
        /// The service package.
        /// </summary>
        private readonly IServicePackage _servicePackage;

        /// <summary>
        /// The endpoint formatter.
        /// </summary>
        private readonly SourceCode.SmartObjects.Services.Endpoints.Common.IEndpointFormatter _endpointFormatter;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// The container helpers.
        /// </summary>
        private readonly IContainerHelper _containerHelpers;

        /// <summary>
        /// The assembly helper.
        /// </summary>
        private readonly IAssemblyHelper _assemblyHelper;

        /// <summary>
        /// The broker configuration.
        /// </summary>
        private readonly IBrokerConfiguration _brokerConfiguration;

        /// <summary>
        /// The service assembly base.
        /// </summary>
        private readonly IServiceAssemblyBase _serviceAssemblyBase;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudStorageBroker" /> class.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="servicePackage">The service package.</param>
        /// <param name="endpointFormatter">The endpoint formatter.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="container">The container.</param>
        /// <param name="assemblyHelper">The assembly helper.</param>
        /// <param name="brokerConfiguration">The broker configuration.</param>
        /// <param name="serviceAssemblyBase">The service assembly base.</param>
        public CloudStorageBroker(
            IServiceInstance serviceInstance,
            IServicePackage servicePackage,
            SourceCode.SmartObjects.Services.Endpoints.Common.IEndpointFormatter endpointFormatter,
            ILogger logger,
            IContainerHelper container,
            IAssemblyHelper assemblyHelper,
            IBrokerConfiguration brokerConfiguration,
            IServiceAssemblyBase serviceAssemblyBase)
        {
            // Dependencies are stored as given, with no null checks here; GetConfigSection,
            // DescribeSchema and Execute each test the ones they read and raise the
            // misconfiguration error instead.
            _serviceInstance = serviceInstance;
            _servicePackage = servicePackage;
            _endpointFormatter = endpointFormatter;
            _logger = logger;
            _containerHelpers = container;
            _assemblyHelper = assemblyHelper;
            _brokerConfiguration = brokerConfiguration;
            _serviceAssemblyBase = serviceAssemblyBase;
        }

        /// <summary>
        /// Gets the get configuration section.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public void GetConfigSection()
        {
            // Only ServiceConfiguration is needed here; a null instance or configuration
            // collection means the broker was built wrongly.
            if (_serviceInstance?.ServiceConfiguration == null)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            // Element type is optional with no default, while the duration threshold is required
            // and defaults to -1, which Execute treats as logging switched off.
            _serviceInstance.ServiceConfiguration.Add(Resources.ServiceConfigurationKeyElementType, false, null);
            _serviceInstance.ServiceConfiguration.Add(Resources.ServiceConfigurationKeyLogMethodAfterDuration, true, Defaults.LogMethodAfterDuration);
        }

        /// <summary>
        /// Gets the describe schema.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void DescribeSchema()
        {
            // Describing needs the metadata, the object collection, the container, the assembly
            // helper and the configuration; the package, formatter and logger are not checked
            // here.
            if (_serviceInstance?.MetaData == null ||
                _serviceInstance.ServiceObjects == null ||
                _containerHelpers == null ||
                _assemblyHelper == null ||
                _brokerConfiguration == null)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            // Structural checks above report a broken broker, while this one reports a broker that
            // lacks setup, and it throws a plain Exception rather than InvalidOperationException.
            if (!_brokerConfiguration.IsConfigured)
            {
                throw new Exception(Resources.ErrorYouAreNotConfigured);
            }

            string originalUrl; // Save and reset cached base URL in case the authentication/configuration has changed since the last execution time.
            _brokerConfiguration.ClearCeElementsBaseUrl(out originalUrl);

            // Name and metadata are rewritten on every describe call, so any values already
            // present are replaced by the resource strings.
            _serviceInstance.Name = Resources.ServiceInstanceName;
            _serviceInstance.MetaData.DisplayName = Resources.ServiceInstanceDisplayName;
            _serviceInstance.MetaData.Description = Resources.ServiceInstanceDescription;

            // A null or empty type list is not an error; no service objects are added by this call
            // in that case.
            var assemblyTypes = _assemblyHelper.GetDescribableServiceObjectTypes();
            if (assemblyTypes != null &&
                assemblyTypes.Length > 0)
            {
                foreach (var assemblyType in assemblyTypes)
                {
                    // Types the container cannot resolve, or whose DescribeSchema returns null,
                    // are skipped silently rather than failing the whole describe.
                    var serviceObject = _containerHelpers
                        .GetDescribableServiceObject(assemblyType)
                        ?.DescribeSchema();

                    if (serviceObject != null)
                    {
                        // The described object is passed to Create as a template, adding one entry
                        // per type that produced a schema.
                        _serviceInstance.ServiceObjects.Create(serviceObject);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the execute.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public void Execute()
        {
            // Timing starts before the checks, but only failures inside the try reach the finally
            // block, so misconfiguration errors are never timed or logged.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Prepare
            if (_serviceInstance?.ServiceObjects == null ||
                _serviceInstance.ServiceObjects.Count < 1 ||
                _serviceInstance.ServiceObjects[0]?.Methods == null ||
                _serviceInstance.ServiceObjects[0].Methods.Count < 1 ||
                _servicePackage == null ||
                _endpointFormatter == null ||
                _containerHelpers == null ||
                _logger == null ||
                _brokerConfiguration == null ||
                _serviceAssemblyBase == null)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            // Only the first service object and its first method are executed; the checks above
            // guarantee both exist, and any further entries are ignored.
            var serviceObject = _serviceInstance.ServiceObjects[0];
            var serviceMethod = serviceObject.Methods[0];

            try
            {

                // Resolve .NET type.
                var serviceObjectType = serviceObject.GetResolvedType(_endpointFormatter);

                // Type validation.
                if (serviceObjectType == null)
                {
                    throw new Exception(Resources.ErrorCouldNotResolveDotNetTypeForServiceObject);
                }

                // Get ServiceObject instance to execute methods from. This instance will need to have any configuration/business logic set ready for execution.
                var serviceObjectInstance = _containerHelpers
                    .GetDescribableServiceObject(serviceObjectType);

                // ServiceObject instance validation.
                if (serviceObjectInstance == null)
                {
                    // The type resolved but the container returned no instance for it, so there is
                    // nothing to set properties on or invoke.
                    throw new Exception(string.Format(
                        CultureInfo.InvariantCulture,
                        Resources.ErrorCouldNotCreateServiceObjectOfType,
                        serviceObjectType.ToString()));
                }

                // Validate and set serviceObjectInstance Properties using serviceObject properties.
                if (serviceMethod.InputProperties != null)
                {
                    // Each input property named by the method must exist on the service object; a
                    // missing name aborts execution before the method is invoked.
                    foreach (string inputProperty in serviceMethod.InputProperties)
                    {
                        // Validate serviceObject properties.
                        if (serviceObject.Properties?.Contains(inputProperty) != true)
                        {
                            throw new Exception(string.Format(
                                CultureInfo.InvariantCulture,
                                Resources.ErrorMethodInputPropertyDoesNotExistOnServiceObject,
                                inputProperty,
                                serviceObject.Name,
                                serviceMethod.Name));
                        }

                        // Get CALRELIO Property.
                        var property = serviceObject.Properties[inputProperty];

                        // Get serviceObjectInstance PropertyInfo.
                        PropertyInfo propertyInfo = serviceObjectType.GetProperty(inputProperty.WithoutK2SystemName(), BindingFlags.Instance | BindingFlags.Public);

                        // A value is copied only when the matching .NET property is public and
                        // writable, the value is non-null and a type name is present; otherwise it
                        // is skipped and the instance keeps its own value. The property is looked
                        // up by the name after WithoutK2SystemName is applied.
                        if (propertyInfo?.CanWrite == true &&
                            property != null &&
                            property.Value != null &&
                            !string.IsNullOrWhiteSpace(property.Type))
                        {
                            // Type.GetType finds a bare type name only in the calling assembly or
                            // the core library unless the name is assembly-qualified; a name it
                            // cannot find yields null, which throws below.
                            Type dotNetType = Type.GetType(property.Type);

                            // Validate associated .NET type that exists with the serviceObjectInstance Property.
                            if (dotNetType == null)
                            {
                                throw new Exception(
                                    string.Format(
                                        CultureInfo.InvariantCulture,
                                        Resources.ErrorCouldNotConvertK2TypeToDotNetType,
                                        serviceObject.Name,
                                        serviceMethod.Name,
                                        inputProperty,
                                        property.Type));
                            }

                            // Convert ServiceObject Property.Value type to the PropertyInfo.PropertyType.
                            var propertyValue = Convert.ChangeType(property.Value, dotNetType);

                            // Set the given serviceObjectInstance property value.
                            ExceptionHandler.DispatchInnerExceptionFor<TargetInvocationException>(
                                () => propertyInfo.SetValue(serviceObjectInstance, propertyValue));
                        }
                    }
                }

                // Get .NET method to execute and dynamically create .NET method parameters.
                var dotNetMethod = serviceMethod.GetResolvedMethod(_endpointFormatter, serviceObjectType);

                // Type validation.
                if (dotNetMethod == null)
                {
                    throw new Exception(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Resources.ErrorCouldNotResolveDotNetMethodForExecute,
                            serviceObject.Name,
                            serviceMethod.Name));
                }

                var dotNetMethodParameters = dotNetMethod.CreateInputParameters(
                    _endpointFormatter, serviceObject, false);

                // .NET Method invoke.
                IServicePackage newServicePackage = null;
                // DispatchInnerExceptionFor makes an exception thrown inside the method surface as
                // itself, not wrapped in TargetInvocationException. A return value that is not an
                // IServicePackage becomes null.
                ExceptionHandler.DispatchInnerExceptionFor<TargetInvocationException>(
                    () => newServicePackage = dotNetMethod.Invoke(serviceObjectInstance, dotNetMethodParameters) as IServicePackage);

                // Sort when not OOTB k2
                if (_serviceAssemblyBase.HandledPaging)
                {
                    // Sorting happens only when the assembly reports that it handles paging and
                    // both a result table and an OrderBy map exist; the sorted table replaces the
                    // returned one before it is copied into the host package.
                    if (newServicePackage?.ResultTable != null && _servicePackage.OrderBy != null)
                    {
                        newServicePackage.ResultTable =
                            newServicePackage.ResultTable.OrderBy(_servicePackage.OrderBy);
                    }
                }

                // Update .NET results to smartobject results.
                _servicePackage.Update(newServicePackage);
            }

            // Log the execution duration when it exceeds the configured threshold.
            finally
            {
                // This runs whether the call succeeded or threw, so slow failures are logged as
                // well as slow successes.
                stopwatch.Stop();
                // A negative threshold, such as the default -1, disables logging, and 0 logs every
                // call. With a threshold of 500, a run of 730 ms is logged and a run of 420 ms is
                // not.
                if (_brokerConfiguration.LogMethodAfterDuration >= 0)
                {
                    if (stopwatch.ElapsedMilliseconds >= _brokerConfiguration.LogMethodAfterDuration)
                    {
                        _logger.LogDebugMessage(
                            Resources.LoggingMessageSource,
                            string.Format(
                                CultureInfo.InvariantCulture,
                                Resources.DebugLoggingMethodExecuteMessage,
                                Resources.LoggingMessageSource,
                                stopwatch.ElapsedMilliseconds,
                                serviceObject.Name,
                                serviceMethod.Name));
                    }
                }
            }
        }
    }
}
