namespace SourceCode.EventBus.Configuration
{
    using System;
    using System.Configuration;

    /// <summary>
    /// Binds the "eventadmin" element of the event bus section. Three of the int ids are required
    /// yet also carry defaults, so a missing attribute yields the default rather than failing the
    /// required check at read time in every case.
    /// </summary>
    public class EventAdminConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Initializes a new instance of the EventAdminConfigurationElement class.
        /// </summary>
        public EventAdminConfigurationElement()
        {
        }

        /// <summary>
        /// Gets or sets the smartobject dependancy class id.
        /// </summary>
        /// <value>
        /// The smartobject dependancy class id.
        /// </value>
        [ConfigurationProperty( "smartobjectdependancyclassid", IsRequired = true )]
        public Guid SmartobjectDependancyClassId
        {
            // The unboxing cast assumes the configuration system has already converted the
            // attribute to a Guid; a value that does not parse as a Guid fails while the section
            // is loaded, not here.
            get { return ( Guid )base[ "smartobjectdependancyclassid" ]; }
            set { base[ "smartobjectdependancyclassid" ] = value; }
        }

        /// <summary>
        /// Gets or sets the schedule dependancy class id.
        /// </summary>
        /// <value>
        /// The schedule dependancy class id.
        /// </value>
        [ConfigurationProperty( "scheduledependancyclassid" )]
        public Guid ScheduleDependancyClassId
        {
            // Not required, so an absent attribute reads as Guid.Empty, which callers must
            // tolerate.
            get { return ( Guid )base[ "scheduledependancyclassid" ]; }
            set { base[ "scheduledependancyclassid" ] = value; }
        }

        /// <summary>
        /// Gets or sets the event bus dependancy class ID.
        /// </summary>
        /// <value>
        /// The event bus dependancy class ID.
        /// </value>
        [ConfigurationProperty( "eventbusdependancyclassid", IsRequired = true )]
        public Guid EventbusDependancyClassID
        {
            get { return ( Guid )base[ "eventbusdependancyclassid" ]; }
            set { base[ "eventbusdependancyclassid" ] = value; }
        }

        /// <summary>
        /// Gets or sets the dependancy object browser ids.
        /// </summary>
        /// <value>
        /// The dependancy object browser ids.
        /// </value>
        [ConfigurationProperty( "dependancyobjectbrowserids", IsRequired = true )]
        public string DependancyObjectBrowserIds
        {
            // Returned as one raw string; any splitting into separate ids is left to callers.
            get { return ( string )base[ "dependancyobjectbrowserids" ]; }
            set { base[ "dependancyobjectbrowserids" ] = value; }
        }

        /// <summary>
        /// Gets or sets the worklist notification category id.
        /// </summary>
        /// <value>
        /// The worklist notification category id.
        /// </value>
        [ConfigurationProperty( "worklistnotificationcategoryid", IsRequired = true, DefaultValue = 9 )]
        public int WorklistNotificationCategoryId
        {
            // Defaults to 9 when the attribute is absent.
            get { return ( int )base[ "worklistnotificationcategoryid" ]; }
            set { base[ "worklistnotificationcategoryid" ] = value; }
        }

        /// <summary>
        /// Gets or sets the management event category id.
        /// </summary>
        /// <value>
        /// The management event category id.
        /// </value>
        [ConfigurationProperty( "managementeventcategoryid", IsRequired = true, DefaultValue = 10 )]
        public int ManagementEventCategoryId
        {
            // Defaults to 10 when the attribute is absent.
            get { return ( int )base[ "managementeventcategoryid" ]; }
            set { base[ "managementeventcategoryid" ] = value; }
        }
        
        /// <summary>
        /// Gets or sets the runtime eventcategory id.
        /// </summary>
        /// <value>
        /// The runtime eventcategory id.
        /// </value>
        [ConfigurationProperty( "runtimeeventcategoryid", IsRequired = true, DefaultValue = 11 )]
        public int RuntimeEventcategoryId
        {
            // Defaults to 11 when the attribute is absent.
            get { return ( int )base[ "runtimeeventcategoryid" ]; }
            set { base[ "runtimeeventcategoryid" ] = value; }
        }
    }
}
