namespace SourceCode.EventBus.Configuration
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Maps a Guid to the assembly, resolver and provider type names used for it. Every attribute
    /// is required.
    /// </summary>
    public class MappingConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Initializes a new instance of the MappingConfigurationElement class.
        /// </summary>
        public MappingConfigurationElement()
        {
        }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        [ConfigurationProperty( "guid", IsRequired = true )]
        public Guid Guid
        {
            // The Guid is also the collection key, so two mappings with the same Guid cannot both
            // be kept.
            get { return ( Guid )base[ "guid" ]; }
            set { base[ "guid" ] = value; }
        }

        /// <summary>
        /// Gets or sets the full name of the assembly.
        /// </summary>
        /// <value>
        /// The full name of the assembly.
        /// </value>
        [ConfigurationProperty( "assemblyfullname", IsRequired = true )]
        public string AssemblyFullName
        {
            // Kept as a string. Loading or resolving the assembly happens elsewhere, so a bad name
            // fails only where it is used.
            get { return ( string )base[ "assemblyfullname" ]; }
            set { base[ "assemblyfullname" ] = value; }
        }

        /// <summary>
        /// Gets or sets the assembly type resolver.
        /// </summary>
        /// <value>
        /// The assembly type resolver.
        /// </value>
        [ConfigurationProperty( "assemblytyperesolver", IsRequired = true )]
        public string AssemblyTypeResolver
        {
            get { return ( string )base[ "assemblytyperesolver" ]; }
            set { base[ "assemblytyperesolver" ] = value; }
        }

        /// <summary>
        /// Gets or sets the assembly type provider.
        /// </summary>
        /// <value>
        /// The assembly type provider.
        /// </value>
        [ConfigurationProperty( "assemblytypeprovider", IsRequired = true )]
        public string AssemblyTypeProvider
        {
            get { return ( string )base[ "assemblytypeprovider" ]; }
            set { base[ "assemblytypeprovider" ] = value; }
        }
    }
}
