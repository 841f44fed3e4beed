/*
 * Wraps a loaded assembly and the AppDomain it belongs to, and runs code from it by name: each
 * call creates a fresh instance of the named class and invokes a named public method on it. Before
 * invoking, constructor arguments are built from the services listed by a RequireServices
 * attribute. A configuration manager and a load-balanced server manager are injected through the
 * properties Configuration and LoadBalancedManager when the class carries the matching attribute.
 * Every call refreshes a tick stamp exposed by PreviousStamp, and Unload drops the whole domain.
 */
namespace SourceCode.Designer.Runtime
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.WebDesigner.ServerProvider;

    internal class FrameworkAssembly
    {
        private Assembly _assembly;
        /// <summary>
        /// Local-time ticks of construction or of the latest InvokeMethod call, read through
        /// PreviousStamp.
        /// </summary>
        private long _prevTimeStamp;

        public AppDomain Domain { get; }

        /// <summary>
        ///     Handles the specific assembly.
        /// </summary>
        /// <param name="domain">
        /// </param>
        /// <param name="assembly">
        /// </param>
        public FrameworkAssembly(AppDomain domain, Assembly assembly)
        {
            Domain = domain;
            _assembly = assembly;
            _prevTimeStamp = DateTime.Now.Ticks;
        }

        /// <summary>
        ///     Invokes the specified method.
        /// </summary>
        /// <param name="className">
        ///     Name of the class.
        /// </param>
        /// <param name="methodName">
        ///     Name of the method.
        /// </param>
        /// <param name="parameters">
        ///     The parameters.
        /// </param>
        /// <returns>
        /// </returns>
        internal object InvokeMethod(IServiceMarshalling serviceMarshalling, string className, string methodName, object[] parameters)
        {
            // Stamped before any lookup, so a call that later throws still counts as use.
            _prevTimeStamp = DateTime.Now.Ticks;
            object workerInstance = null;
            // Assembly.GetType returns null for an unknown name instead of throwing, hence the
            // explicit check.
            Type type = _assembly.GetType(className);
            if (type == null)
            {
                throw new TypeLoadException(string.Format(CultureInfo.InvariantCulture, "Class '{0}' not found in assembly '{1}' ", className, _assembly.FullName));
            }

            RequireServicesAttribute requireServices = type.GetCustomAttribute<RequireServicesAttribute>();
            if (requireServices != null)
            {
                // One argument per listed service type, in the attribute's order, so that order
                // must match a public constructor of the class.
                object[] args = new object[requireServices.ServiceTypes.Length];
                int i = 0;
                foreach (Type item in requireServices.ServiceTypes)
                {
                    args[i] = serviceMarshalling.GetHostedService(item);
                    i++;
                }

                // Case-sensitive lookup; the constructor is chosen by matching the supplied
                // arguments.
                workerInstance = _assembly.CreateInstance(className, false, BindingFlags.CreateInstance, null, args, null, null);
            }
            else
                workerInstance = _assembly.CreateInstance(className);

            // CreateInstance returns null when no type of that name exists.
            if (workerInstance == null)
            {
                throw new TypeLoadException(string.Format(CultureInfo.InvariantCulture, "Class '{0}' not found in assembly '{1}' ", className, _assembly.FullName));
            }

            if (type.GetCustomAttribute<RequireConfigurationManagerAttribute>() != null)
            {
                IConfigurationManager2 configurationManager = serviceMarshalling.GetConfigurationManager2Context();
                // A null manager from the host skips injection silently and leaves the property at
                // its default.
                if (configurationManager != null)
                {
                    // Looked up on the runtime type; GetProperty with only a name finds public
                    // properties only.
                    var configurationPropertyInfo = workerInstance.GetType().GetProperty("Configuration");
                    if (configurationPropertyInfo == null)
                        throw new Exception(string.Format(Resources.ErrorPropertyNotFound, "Configuration", "RequireConfigurationManager"));

                    configurationPropertyInfo.SetValue(workerInstance, configurationManager);
                }
            }

            if (type.GetCustomAttribute<RequireLoadBalancedServerManagerAttribute>() != null)
            {
                ILoadBalancedServerManager loadBalancedManager = serviceMarshalling.GetLoadBalancedServerManagerContext();
                if (loadBalancedManager != null)
                {
                    // Same rule as Configuration: a public property on the runtime type, required
                    // only when the host supplies a manager.
                    var loadBalancedManagerPropertyInfo = workerInstance.GetType().GetProperty("LoadBalancedManager");
                    if (loadBalancedManagerPropertyInfo == null)
                        throw new Exception(string.Format(Resources.ErrorPropertyNotFound, "LoadBalancedManager", "RequireLoadBalancedServerManager"));

                    loadBalancedManagerPropertyInfo.SetValue(workerInstance, loadBalancedManager);
                }
            }

            // GetMethod with only a name finds public methods only and throws
            // AmbiguousMatchException when overloads share the name.
            MethodInfo mi = workerInstance.GetType().GetMethod(methodName);
            if (mi == null)
            {
                throw new MissingMethodException(string.Format(CultureInfo.InvariantCulture, "Method '{0}' not found in class '{1}' and assembly '{2}' ", methodName, className, _assembly.FullName));
            }

            // Exceptions thrown inside the target method surface wrapped in
            // TargetInvocationException.
            return mi.Invoke(workerInstance, parameters);
        }

        /// <summary>
        ///     Gets the time stamp.
        /// </summary>
        internal long PreviousStamp { get { return _prevTimeStamp; } }

        /// <summary>
        ///     The unload.
        /// </summary>
        internal void Unload()
        {
            // Unloading the domain affects every assembly loaded into it, not only this one.
            AppDomain.Unload(Domain);
        }
    }
}
