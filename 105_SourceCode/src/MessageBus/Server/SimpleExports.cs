/*
 * Gives MEF two lazily computed values. The first is the host server's Configuration, opened from
 * the config file name that the service marshalling context reports. The second is the server root
 * directory, taken from that context's assembly execution path. Both getters read the
 * ServiceMarshalling import, so they need composition to have set it.
 */
using System.ComponentModel.Composition;
using System.Configuration;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.MessageBus.Server
{
    /// <summary>
    /// Shared creation means one instance per container, so each cached value is normally computed
    /// once.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SimpleExports
    {
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling ServiceMarshalling
        {
            get;
            set;
        }

        [Import(typeof(IServerMarshaling))]
        private IServerMarshaling ServerMarshaling
        {
            get;
            set;
        }

        private Configuration _configuration = null;
        [Export(typeof(Configuration))]
        public Configuration Configuration
        {
            get 
            {
                if (_configuration == null)
                {
                    IConfigurationManager configuationManager = ServiceMarshalling.GetConfigurationManagerContext();
                    ExeConfigurationFileMap configurationFile = new ExeConfigurationFileMap();
                    configurationFile.ExeConfigFilename = configuationManager.HostServerConfigFileName;
                    return _configuration = ConfigurationManager.OpenMappedExeConfiguration(configurationFile, ConfigurationUserLevel.None); 
                }
                return _configuration;
            }
        }

        private string _rootDirectory = null;
        [Export("SourceCode.Server.Directory", typeof(string))]
        public string RootDirectory
        {
            get 
            {
                if (_rootDirectory == null)
                {
                    IConfigurationManager configuationManager = ServiceMarshalling.GetConfigurationManagerContext();
                    // If the context returns a null path, the cache stays empty and the next get
                    // asks the context again.
                    _rootDirectory = configuationManager.AssemblyExecutionPath;
                }
                return _rootDirectory;
            }
        }
    }
}
