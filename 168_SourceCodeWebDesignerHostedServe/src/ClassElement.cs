using System.Configuration;

namespace SourceCode.WebDesigner.HostedServer.Config
{
    /// <summary>
    /// One class of a trusted assembly: the name the designer asks for, and the full type name that
    /// is created in the assembly for it.
    /// </summary>
    public class ClassElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("namespace", IsRequired = true)]
        public string Namespace
        {
            get { return (string)this["namespace"]; }
            set { this["namespace"] = value; }
        }
    }
}
