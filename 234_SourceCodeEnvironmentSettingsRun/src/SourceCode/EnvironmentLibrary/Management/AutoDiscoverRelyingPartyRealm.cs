using System;
using System.Collections.Generic;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// A relying party realm of an auto-discover response, with its audience URIs.
    /// </summary>
    [Serializable]
    public class AutoDiscoverRelyingPartyRealm
    {
        private readonly List<string> _audienceUri = new List<string>();

        public string RealmUri { get; set; }

        public List<string> AudienceUri
        {
            get { return _audienceUri; }
        }
    }
}
