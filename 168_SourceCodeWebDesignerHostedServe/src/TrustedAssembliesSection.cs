/*
 * Element with a required xmlns attribute and a default collection of "trustedAssembly" entries,
 * which TrustedAssemblyCollection keys by host and id.
 */
using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
    public class TrustedAssembliesSection : ConfigurationElement
    {
        [ConfigurationProperty("xmlns", IsRequired = true)]
        public string Xmlns
        {
            get { return (string)this["xmlns"]; }
            set { this["xmlns"] = value; }
        }

        /// <summary>
        /// IsDefaultCollection lets trustedAssembly entries sit directly inside this element, with
        /// no wrapping collection tag.
        /// </summary>
        [ConfigurationProperty("trustedAssemblyCollection", IsDefaultCollection = true, Options = ConfigurationPropertyOptions.IsRequired)]
        [ConfigurationCollection(typeof(TrustedAssemblyCollection), AddItemName =  "trustedAssembly" )]
        public TrustedAssemblyCollection TrustedAssemblyCollection
        {
            get
            {
                return ((TrustedAssemblyCollection)(base["trustedAssemblyCollection"]));
            }               
        }
    }
}
