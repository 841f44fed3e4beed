using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.Server.Extensibility
{
    /// <summary>
    /// Loads extension containers from the Extensions folder under the server's execution path. It
    /// exports the marshaling interfaces and ports as MEF parts to them.
    /// </summary>
    internal class CompositionServices
    {
        // xml namespace
        public static readonly XNamespace Namespace = "http://schemas.k2.com/server/extensibility";

        // source
        public static readonly string Source = typeof(CompositionServices).FullName;

        // dictionary of containers
        // caches composition containers by name to reduce load on the server
        private static Dictionary<string, CompositionContainer> _containers = new Dictionary<string, CompositionContainer>();

        // root
        private string _root;

        // hosted services
        internal static Logger _logger = null;

        [Export(typeof(IServiceMarshalling))]
        public static IServiceMarshalling ServiceMarshalling { get; private set; }

        [Export(typeof(IServerMarshaling))]
        public static IServerMarshaling ServerMarshaling { get; private set; }

        // exported HostServer Port
        [Export("SourceCode.HostServer.Port", typeof(int))]
        public static int HostServerPort { get; private set; }

        /// <summary>
        /// The export is declared as int while the property is uint.
        /// </summary>
        [Export("SourceCode.K2Server.Port", typeof(int))]
        public static uint K2ServerPort { get; private set; }

        // initialize server extensions
        public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
        {
            // setup the service marshalling/server marshalling
            CompositionServices.ServiceMarshalling = ServiceMarshalling;
            CompositionServices.ServerMarshaling = ServerMarshaling;
            // The cast throws if the hosted logger service is missing or has another type.
            _logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).FullName);

            this.LogMessage("Init", Extensibility.LogMessage.Starting);

            // we need the following information ahead of time to allow discovery of extensions while also allowing exported part information to access the port numbers
            IConfigurationManager server = ServerMarshaling.GetConfigurationManagerContext();

            // Any failure, including a missing or bad setup file, is only logged. Init returns
            // normally, and _root or the port may be left unset.
            try
            {
                if (server == null)
                    throw new InvalidOperationException(SourceCode.Deployment.Runtime.Resources.NoConfigurationManager);

                // set up the host server port (used to build the host client connection)
                HostServerPort = server.Port;
                // extension root folder (all extensions should be located in a child folder named "Extensions"
                _root = server.AssemblyExecutionPath;

                // read in the set up file for the K2Server...

                String setupPath = Path.Combine(server.AssemblyExecutionPath, @"K2Server.setup");
                LoadK2ServerSetup(XDocument.Load(setupPath));

                // log the fact that we had started
                this.LogMessage("Init", Extensibility.LogMessage.Started);

            }
            catch (Exception e)
            {
                // current configuration file does not have the required additions.
                LogError("Init", e, Extensibility.LogMessage.StartFailed);
            }
        }

        /// <summary>
        /// This function will extract the <see cref="K2ServerPort">k2 server port</see> from the setup file of the CALRELIO Server.
        /// </summary>
        /// <param name="doc">The XML document.</param>
        void LoadK2ServerSetup(XDocument doc)
        {
            // Takes the first Port Value attribute. If it is absent, FirstOrDefault yields null
            // and the explicit uint cast throws.
            K2ServerPort =
                (uint)doc.Elements("Setup").Elements("K2Server").Elements("Communications").Elements("Communication").Elements("Port")
                 .Attributes("Value").FirstOrDefault();
        }

        /// <summary>
        /// Creates a composition container given the configuration settings associated with the specified name.
        /// </summary>
        /// <param name="configurationName">The configuration name/section</param>
        /// <param name="additionalCatalog">An optional catalog added to the container.</param>
        /// <returns>A newly created CompositionContainer.</returns>
        public CompositionContainer GetContainerInstance(string configurationName, ComposablePartCatalog additionalCatalog)
        {
            // Requires Init to have set _root first; otherwise Path.Combine throws on null.
            var catalogDirectory = Path.Combine(this._root, "Extensions");

            var section = (Configuration.CatalogsConfigurationSectionBase)ConfigurationManager.GetSection(configurationName);
            if (section == null)
                throw new ConfigurationErrorsException(SourceCode.Deployment.Runtime.Resources.NoConfigurationSection);

            // Create a new aggregate catalog and add it to the container
            AggregateCatalog defaultCatalog = new AggregateCatalog(section.CreateCatalogs(catalogDirectory).ToArray());
            // Adds this type so its static exports, such as the marshaling interfaces and ports,
            // are available in every container.
            defaultCatalog.Catalogs.Add(new TypeCatalog(typeof(CompositionServices)));
            
            if (additionalCatalog != null)
                defaultCatalog.Catalogs.Add(additionalCatalog);

            defaultCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Runtime.Services.Extensibility.ExportedParts).Assembly));

            var container = new CompositionContainer(defaultCatalog);
            // exported parts
            container.ComposeExportedValue(container);

            // return the newly created instance
            return container;
        }

       
        /// <summary>
        /// This method will compose the parts into the container, wrapping the functionality inside a try-catch block to
        /// capture any exceptions that might occur.  If an error does occur it adds the exception to the resource log.
        /// </summary>
        public void ComposeWithLogging(CompositionContainer container, params object[] attributedParts)
        {
            try
            {
                container.ComposeParts(attributedParts);
            }
            catch (Exception e)
            {
                // 63004 is the log message id used for composition failures.
                _logger.LogMessage(typeof(CompositionServices).FullName, (long)63004, new string[] { e.ToString() });
            }
        }

        /// <summary>
        /// This method will take in a method name along with a message constant and optional arguments and will write the 
        /// appropriate message to the log.
        /// </summary>
        private void LogMessage(string method, LogMessage message, params object[] arguments)
        {
            // Logging failures are swallowed, so logging can never break the caller.
            try
            {
                string[] args = LogConvertToStrings(arguments);

                if (_logger != null)
                {
                    _logger.LogMessage(Source + "::" + method, (long)message, args);
                }
            }
            catch (Exception)
            {
                //we failed to log to the log server, at least we don't want our applications to crash as a result
            }
        }

        /// <summary>
        /// This method will take in a method name along with the exception that occurred, a message constant and some more optional arguments and will write an error
        /// message to the log.
        /// </summary>
        private void LogError(string method, Exception exception, LogMessage message, params object[] arguments)
        {

            try
            {
                string[] args = LogConvertToStrings(arguments);

                if (_logger != null)
                {
                    _logger.LogExceptionMsg(Source + "::" + method, (long)message, args, exception);
                }
            }
            catch (Exception)
            {
                //we failed to log to the log server, at least we don't want our applications to crash as a result
            }
        }

        /// <summary>
        /// Converts objects to text, Used when sending information to the log, which accepts string params only.
        /// </summary>
        /// <param name="arguments">Object based parameters</param>
        /// <returns>String version of the object based parameters</returns>
        private static string[] LogConvertToStrings(object[] arguments)
        {
            // A null argument array is passed to the logger as null; null elements become the text
            // "null".
            if (arguments == null)
                return null;

            string[] arg = new string[arguments.Length];

            for (int n = 0; n < arguments.Length; ++n)
            {
                if (arguments[n] == null) arg[n] = "null";
                else if (arguments[n] is string) arg[n] = (string)arguments[n];
                else arg[n] = arguments[n].ToString();
            }

            return arg;
        }
    }
}
