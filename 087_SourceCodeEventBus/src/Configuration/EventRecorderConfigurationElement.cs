/*
 * Maps one recorder element of the configuration to three required string attributes: a name that
 * serves as the element's key, and the assembly and type that name the recorder class. Values are
 * read and written through the ConfigurationElement indexer.
 */
namespace SourceCode.EventBus.Configuration
{
    using System.Configuration;

    /// <summary>
    /// A "recorder" element: the event recorder class the server loads and starts, by name.
    /// </summary>
    public class EventRecorderConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty( "name", IsRequired = true, IsKey = true )]
        public string Name
        {
            get { return ( string )base[ "name" ]; }
            set { base[ "name" ] = value; }
        }

        [ConfigurationProperty( "assembly", IsRequired = true )]
        public string Assembly
        {
            get { return ( string )base[ "assembly" ]; }
            set { base[ "assembly" ] = value; }
        }

        [ConfigurationProperty( "type", IsRequired = true )]
        public string Type
        {
            get { return ( string )base[ "type" ]; }
            set { base[ "type" ] = value; }
        }
    }
}
