using System.Configuration;
using System.Xml.Serialization;

namespace SourceCode.EventBus.Configuration
{
    // an element within the Assembly collection
    public class AssemblyConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Creates a new AssemblyConfigurationElement.
        /// </summary>
        public AssemblyConfigurationElement()
        {
        }

        #region Properties

        /// <summary>
        /// Display name of the assembly
        /// </summary>
        [ConfigurationProperty("displayname", IsRequired = true)]
        public string DisplayName
        {
            // Stored under the "displayname" attribute, which the collection also uses as the
            // element key, so two entries with the same display name clash.
            get
            {
                return (string) this["displayname"];
            }
            set
            {
                this["displayname"] = value;
            }
        }

        /// <summary>
        /// Full path of the assembly
        /// </summary>
        [ConfigurationProperty("fullname", IsRequired = true)]
        public string FullName
        {
            // Read as given from config; the reflection helpers load it by path when rooted and by
            // assembly name otherwise.
            get
            {
                return (string) this["fullname"];
            }
            set
            {
                this["fullname"] = value;
            }
        }

        #endregion
    }
}
