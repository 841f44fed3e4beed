using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
    /// <summary>
    /// An assembly the designer's hosted server may load for a host and id, with the classes it
    /// may call in it.
    /// </summary>
    public class TrustedAssemblyElement : ConfigurationElement
    {
        [ConfigurationProperty("host", IsRequired = true)]
        public string Host
        {
            get { return (string)this["host"]; }
            set { this["host"] = value; }
        }

        [ConfigurationProperty("id", IsRequired = true)]
        public string Id
        {
            get { return (string)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("assembly", IsRequired = true)]
        public string Assembly
        {
            get { return (string)this["assembly"]; }
            set { this["assembly"] = value; }
        }

        [ConfigurationProperty("classCollection", IsDefaultCollection = true)]
        [ConfigurationCollection(typeof(ClassCollection), AddItemName = "class")]
        public ClassCollection ClassCollection
        {
            get { return (ClassCollection)base["classCollection"]; }
        }
    }
}
