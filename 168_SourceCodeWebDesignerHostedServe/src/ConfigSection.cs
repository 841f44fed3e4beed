/*
 * Root section whose one required child, "trustedAssembliesSection", holds the trusted assembly
 * settings.
 */
using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
    public class ConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("trustedAssembliesSection", IsRequired = true)]
        public TrustedAssembliesSection TrustedAssembliesSection
        {
            // The indexer key must match the ConfigurationProperty name above.
            get { return (TrustedAssembliesSection) this["trustedAssembliesSection"]; }
            set { this["trustedAssembliesSection"] = value; }
        }
    }
}
