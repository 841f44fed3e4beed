using System;
using System.Collections.Generic;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// What the environment settings server tells a client about this server: product versions and
    /// licences, the default environment fields, the install type and the relying party realms.
    /// Sent through the host server's marshalling, and as JSON.
    /// </summary>
    [Serializable]
    public class AutoDiscoverResponse
    {
        public Dictionary<string, string> ProductVersions { get; set; }

        public Dictionary<string, bool> ProductLicenses { get; set; }

        public AutoDiscoverEnvironment Environment { get; set; }

        public string InstallType { get; set; }

        public List<AutoDiscoverRelyingPartyRealm> RelyingPartyRealms { get; set; }
    }
}
