using System;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// The OAuth resource and realm that modern apps sign in to through Azure Active Directory.
    /// </summary>
    [Serializable]
    public class OAuthResourceInfo
    {
        public string ResourceId { get; set; }

        public string RealmId { get; set; }
    }
}
