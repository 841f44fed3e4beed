// Stand-in for IIS's configuration manager: each instance works on its own copy of the machine's IIS
// configuration, which CommitChanges makes the machine's. IIS is not on these machines, so that
// configuration lives in this process and starts empty.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private static readonly object Sync = new object();
        private static XDocument _machineConfiguration = new XDocument(
            new XElement("configuration",
                new XElement("system.applicationHost", new XElement("applicationPools"), new XElement("sites"))));

        private readonly XDocument _configuration;

        public ServerManager()
        {
            lock (Sync)
                _configuration = new XDocument(_machineConfiguration);
        }

        private XElement ApplicationHost => _configuration.Root.Element("system.applicationHost");

        public SiteCollection Sites => new SiteCollection(ApplicationHost.Element("sites"));

        public ApplicationPoolCollection ApplicationPools => new ApplicationPoolCollection(ApplicationHost.Element("applicationPools"));

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_configuration.Root);
        }

        /// <summary>
        /// The configuration of a site, or of one of its applications by virtual path.
        /// </summary>
        public Configuration GetWebConfiguration(string siteName, string virtualPath = "/")
        {
            return new Configuration(_configuration.Root, siteName + virtualPath.TrimEnd('/'));
        }

        public void CommitChanges()
        {
            lock (Sync)
                _machineConfiguration = new XDocument(_configuration);
        }

        public void Dispose()
        {
        }
    }
}
