namespace SourceCode.SmartObjects.Services.Endpoints.AssemblyService
{
    using System;
    using System.Reflection;
    using System.Linq;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.Endpoints.AssemblyService.Extensions;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
    using static SourceCode.SmartObjects.Services.Endpoints.Common.MethodEnums;
    using SourceCode.SmartObjects.Services.ServiceSDK;

    /// <summary>
    /// Exposes the public static methods of a configured library as service objects, and
    /// serialization helpers alongside them, running each call with the caller's credentials.
    /// </summary>
    public class AssemblyServiceBroker : ServiceAssemblyBase
    {
        const string MaximumDecimalValue = "DecimalMaxValue";
        const string DefaultDecValue = "23,9";
        string maxDecVal = DefaultDecValue;
        const string BrokerName = "AssemblyServiceBroker";
        const string Default = "Default";

        /// <summary>
        /// Nullable so the configured handling is parsed once per broker instance and then reused.
        /// </summary>
        DuplicateNameHandler? duplicateNameHandler;

        /// <summary>
        /// Gets the assembly code as configured in the service instance
        /// </summary>
        /// <value>
        /// The assembly.
        /// </value>
        public Assembly Assembly
        {
            get { return Assemblies.GetAssembly(AssemblyName); }
        }

        /// <summary>
        /// Gets the name of the assembly file.
        /// </summary>
        /// <value>
        /// The name of the assembly file.
        /// </value>
        public string AssemblyName
        {
            get { return Service.ServiceConfiguration[Properties.Resources.AssemblyFullPath] as String; }
        }

        /// <summary>
        /// Gets the endpoint formatter.
        /// </summary>
        /// <returns></returns>
        public JsonSerializerEndpointFormatter EndpointFormatter
        {
            get
            {
                return Service.GetJavaScriptSerializerEndpointFormatter(Assembly, MessagesToLog, BrokerName);
            }
        }

        /// <summary>
        /// Gets the duplicate name handling option.
        /// </summary>
        /// <value>
        /// The duplicate name handling.
        /// </value>
        /// <exception cref="System.ArgumentException">Unsupported value in service instance configuration: {DuplicateNameHandling}</exception>
        public DuplicateNameHandler DuplicateNameHandler
        {
            get
            {
                // The parse happens on first read only; a bad value throws each time, because
                // nothing is cached until a parse succeeds.
                if (duplicateNameHandler == null)
                {
                    // Convert the configured value to a recognized value
                    string configValue = Service.ServiceConfiguration[Properties.Resources.DuplicateMethodNameHandling] as String;
                    // A missing setting falls back to Default rather than failing.
                    if (configValue == null)
                    {
                        duplicateNameHandler = DuplicateNameHandler.Default;
                    }
                    else
                    {
                        try
                        {
                            // Ignore the case so 'use default' will still translate to UseDefault
                            object enumValue = Enum.Parse(typeof(DuplicateNameHandler), configValue, true);
                            duplicateNameHandler = enumValue as DuplicateNameHandler?;
                        }
                        catch (ArgumentException)
                        {
                            // An unrecognized value is rethrown with a message naming the
                            // offending setting, so a typo in configuration is reported instead of
                            // silently mapping to Default.
                            throw new ArgumentException(String.Format(Properties.Resources.DuplicateNameHandlerError, configValue));
                        }
                    }
                }
                return duplicateNameHandler.Value;
            }
        }

        /// <summary>
        /// Describes the schema.
        /// </summary>
        /// <returns></returns>
        public override string DescribeSchema()
        {
            try
            {
                // Precision is read as text such as "23,9" (the default) and published as a
                // service property, so schema generation can size decimal fields from it.
                maxDecVal = Service.ServiceConfiguration[Properties.Resources.DecimalPrecisionValue] != null ? Service.ServiceConfiguration[Properties.Resources.DecimalPrecisionValue].ToString() : DefaultDecValue;
                Service.MetaData.ServiceProperties.Add(MaximumDecimalValue, maxDecVal);

                // With no service name yet, the code only registers the display name and
                // description and does not load the library; methods are described only for a
                // named instance.
                if (string.IsNullOrEmpty(Service.Name))
                {
                    Service.Name = Properties.Resources.EndPointsAssemblyService_Name;
                    Service.MetaData.DisplayName = Properties.Resources.EndPointsAssemblyService_Name + " - " + this.AssemblyName;
                    Service.MetaData.Description = Properties.Resources.EndPointsAssemblyService_Description;
                }
                else
                {
                    // add the public methods to a service object
                    CreateAssembly();
                    // Methods are ordered by name before being added, so duplicate names are met
                    // in a stable order and the duplicate handling resolves them the same way on
                    // every describe.
                    foreach (var method in
                        (from type in Assembly.GetExportedTypes()
                        from method in type.GetMethods()
                        where method.IsSupportedAssemblyMethod(this.EndpointFormatter)
                        orderby method.Name
                        select method).ToList())
                    {
                        this.Service.AddServiceObject(this.EndpointFormatter, method, isAssemblyMethod: true, duplicateNameHandler: this.DuplicateNameHandler);
                    }

                    // add the supported serialization methods to the service object
                    this.Service.AddSerializationServiceObjects(this.EndpointFormatter);

                    // sort the service objects and their methods in the format service objects
                    this.Service.ServiceFolders.Sort();

                    // describe operation is successful
                    ServicePackage.IsSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                // Failures are routed to the platform's error handling instead of escaping, and
                // IsSuccessful stays unset.
                this.ErrorHandling(ex);
            }

            // Called in both branches so the base class always serializes whatever metadata was
            // built.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Updates the instance for all server operations except the describe schema operation.
        /// </summary>
        public override void Execute()
        {
            try
            {
                // A fresh process may not have the library cached yet, so it is loaded on demand
                // before any type is resolved.
                if (Assembly == null)
                {
                    CreateAssembly();
                }

                // Each execution carries exactly one service object and one method; only the first
                // of each is used.
                ServiceObject serviceObject = Service.ServiceObjects[0];
                Method method = serviceObject.Methods[0];
                EndpointMethodType endpointMethod = method.GetEndpointMethodType();

                switch (endpointMethod)
                {
                    case EndpointMethodType.Method:
                        var type = serviceObject.GetResolvedType(this.EndpointFormatter);
                        var assemblyExecution = Assembly.CreateInstance(type.AssemblyQualifiedName);
                        // Credentials are set on the type, not on the created instance, because
                        // SetCredentials writes a static property.
                        type.SetCredentials(this.Service.GetCredentials());
                        EndpointServiceObject.Execute(this.EndpointFormatter, method, assemblyExecution);
                        break;
                    case EndpointMethodType.Serialization:
                        new SerializationServiceObject(this.EndpointFormatter).Execute(method);
                        break;
                    default:
                        // Anything other than a library call or a serialization call is rejected
                        // rather than ignored.
                        throw new ArgumentOutOfRangeException(nameof(endpointMethod));
                }

                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                this.ErrorHandling(ex);
            }
        }

        /// <summary>
        /// Extends the internal XML recordset structures for certain methods.
        /// </summary>
        public override void Extend()
        {
        }

        /// <summary>
        /// Gets the configuration section.
        /// </summary>
        /// <returns></returns>
        public override string GetConfigSection()
        {
            Service.ServiceConfiguration.Add(Properties.Resources.AssemblyFullPath, true, string.Empty);
            Service.ServiceConfiguration.Add(Properties.Resources.DecimalPrecisionValue, true, DefaultDecValue);
            Service.ServiceConfiguration.Add(Properties.Resources.DuplicateMethodNameHandling, true, Default);
            Service.AddDefaultConfigurationSettings();

            return base.GetConfigSection();
        }

        void CreateAssembly()
        {
            // LoadFile takes the configured full path; the result replaces any cached copy under
            // that same name.
            var assembly = Assembly.LoadFile(AssemblyName);
            Assemblies.Update(AssemblyName, assembly);
        }
    }
}
