// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A web application: its zones' IIS settings, its timer jobs and its site collections, held
    /// in memory. Lookup finds those created in this process.
    /// </summary>
    public class SPWebApplication : SPPersistedObject
    {
        static readonly List<SPWebApplication> _all = new List<SPWebApplication>();

        public SPWebApplication(string displayName, Uri responseUri)
            : base(displayName, null)
        {
            DisplayName = displayName;
            _responseUri = responseUri;
            IisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
            JobDefinitions = new SPJobDefinitionCollection();
            Sites = new SPSiteCollection();
            ContentDatabases = new List<SPDatabase>();
            Properties = new System.Collections.Hashtable();
            Features = new SPFeatureCollection(this);
            Policies = new SPPolicyCollection();
            lock (_all) _all.Add(this);
        }

        readonly Uri _responseUri;

        public string DisplayName { get; private set; }

        public SPFarm Farm
        {
            get { throw new SPFarmNotAvailableException("The farm"); }
        }

        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }

        public SPJobDefinitionCollection JobDefinitions { get; private set; }

        public SPSiteCollection Sites { get; private set; }

        /// <summary>
        /// The content databases of the web application.
        /// </summary>
        public List<SPDatabase> ContentDatabases { get; private set; }

        public SPApplicationPool ApplicationPool { get; set; }

        public System.Collections.Hashtable Properties { get; private set; }

        public SPFeatureCollection Features { get; private set; }

        /// <summary>
        /// The records centers the web application sends files to.
        /// </summary>
        /// <summary>
        /// The records center's submission service of the web application; null when none is set.
        /// </summary>
        public Uri OfficialFileUrl { get; set; }

        public System.Collections.Generic.List<SPOfficialFileHost> OfficialFileHosts { get; } = new System.Collections.Generic.List<SPOfficialFileHost>();

        public SPPolicyCollection Policies { get; private set; }

        public bool IsAdministrationWebApplication
        {
            get { return this is SPAdministrationWebApplication; }
        }

        /// <summary>
        /// The farm's web service, which deploys application content to the servers.
        /// </summary>
        public SPWebService WebService
        {
            get { return SPWebService.ContentService; }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            return _responseUri;
        }

        public static SPWebApplication Lookup(Uri requestUri)
        {
            lock (_all)
            {
                foreach (SPWebApplication app in _all)
                    if (app._responseUri != null && app._responseUri.IsBaseOf(requestUri))
                        return app;
            }
            throw new SPFarmNotAvailableException("The web application at " + requestUri);
        }
    }
}
