namespace SourceCode.EventBus.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using SourceCode.Hosting.Server.Interfaces;

    /// <summary>
    /// Root section of the event bus settings. Most properties read straight from the configuration
    /// file, but SendMailFrom can be overridden at runtime by a host server setting.
    /// </summary>
    public class EventBusConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Override for the sendmailfrom attribute. When it is null, SendMailFrom falls back to the
        /// file value.
        /// </summary>
        private string _sendMailFrom;

        /// <summary>
        /// The section subscribes to a static event and never unsubscribes, so every constructed
        /// instance stays reachable and keeps refreshing for the life of the process.
        /// </summary>
        public EventBusConfigurationSection()
        {
            // load initial values
            this.OnConfigChanged(null);

            // register to react on changes
            SourceCode.Configuration.ConfigEventing.ConfigChanged += this.OnConfigChanged;
        }

        /// <summary>
        /// A null list forces a refresh. Otherwise the refresh runs only when the list names the
        /// send-from token, matched case-insensitively. Other changes leave the override untouched.
        /// </summary>
        private void OnConfigChanged(List<string> variableTokens)
        {
            if (variableTokens is null || variableTokens.Contains("[ExchangeMSGraphSendMailFrom]", StringComparer.OrdinalIgnoreCase))
            {
                // With no current host context the whole chain yields null, so the override is
                // cleared and the file value takes over. A non-string or empty value is treated
                // the same way.
                if ((HostServerContext.Current?.GetService<IServiceMarshalling>().GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphSendMailFrom]") is string value) && !string.IsNullOrEmpty(value))
                {
                    this._sendMailFrom = value;
                }
                else
                {
                    // Clearing rather than keeping the old value means a removed host setting
                    // stops overriding the file value on the next notification.
                    this._sendMailFrom = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the mail assembly.
        /// </summary>
        /// <value>
        /// The mail assembly.
        /// </value>
        [ConfigurationProperty( "mailassembly", IsRequired = true )]
        public string MailAssembly
        {
            get { return ( string )base[ "mailassembly" ]; }
            set { base[ "mailassembly" ] = value; }
        }

        /// <summary>
        /// Gets or sets the type of the mail assembly.
        /// </summary>
        /// <value>
        /// The type of the mail assembly.
        /// </value>
        [ConfigurationProperty( "mailassemblytype", IsRequired = true )]
        public string MailAssemblyType
        {
            get { return ( string )base[ "mailassemblytype" ]; }
            set { base[ "mailassemblytype" ] = value; }
        }

        /// <summary>
        /// Gets or sets the mail method signature.
        /// </summary>
        /// <value>
        /// The mail method signature.
        /// </value>
        [ConfigurationProperty( "mailmethodsignature", IsRequired = true )]
        public string MailMethodSignature
        {
            get { return ( string )base[ "mailmethodsignature" ]; }
            set { base[ "mailmethodsignature" ] = value; }
        }

        /// <summary>
        /// Gets or sets the send mail from.
        /// </summary>
        /// <value>
        /// The send mail from.
        /// </value>
        [ConfigurationProperty( "sendmailfrom", IsRequired = true )]
        public string SendMailFrom
        {
            // The host override wins whenever one is set. For example, a host value of a@x with a
            // file value of b@x returns a@x, and once the host value is removed it returns b@x.
            get { return this._sendMailFrom ?? ( string )base[ "sendmailfrom" ]; }
            set
            {
                try
                {
                    // A read-only section would throw on assignment. That throw is avoided, and
                    // any other failure is swallowed, so setting this property never throws.
                    if (!this.IsReadOnly())
                    {
                        base[ "sendmailfrom" ] = value;
                    }
                }
                catch
                {
                }
                finally
                {
                    // Runs even when writing the file value failed, so the assigned value still
                    // takes effect through the override. A later host setting change will
                    // overwrite it, and setting null drops the override back to the file value.
                    this._sendMailFrom = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the notification template path.
        /// </summary>
        /// <value>
        /// The notification template path.
        /// </value>
        [ConfigurationProperty( "notificationtemplatepath", IsRequired = true )]
        public string NotificationTemplatePath
        {
            get { return ( string )base[ "notificationtemplatepath" ]; }
            set { base[ "notificationtemplatepath" ] = value; }
        }

        /// <summary>
        /// Gets or sets the event bus server dependencies.
        /// </summary>
        /// <value>
        /// The event bus server dependencies.
        /// </value>
        [ConfigurationProperty( "eventbusserverdependencies", IsRequired = true )]
        public string EventBusServerDependencies
        {
            get { return ( string )base[ "eventbusserverdependencies" ]; }
            set { base[ "eventbusserverdependencies" ] = value; }
        }

        /// <summary>
        /// Gets or sets the MSMQ path.
        /// </summary>
        /// <value>
        /// The MSMQ path.
        /// </value>
        [ConfigurationProperty( "msmqpath" )]
        public string MSMQPath
        {
            get { return ( string )base[ "msmqpath" ]; }
            set { base[ "msmqpath" ] = value; }
        }

        /// <summary>
        /// Gets or sets the MSMQ error path.
        /// </summary>
        /// <value>
        /// The MSMQ error path.
        /// </value>
        [ConfigurationProperty( "msmqerrorpath" )]
        public string MSMQErrorPath
        {
            get { return ( string )base[ "msmqerrorpath" ]; }
            set { base[ "msmqerrorpath" ] = value; }
        }

        /// <summary>
        /// Gets or sets the MSMQ empty queue assembly.
        /// </summary>
        /// <value>
        /// The MSMQ empty queue assembly.
        /// </value>
        [ConfigurationProperty( "msmqemptyqueueassembly" )]
        public string MSMQEmptyQueueAssembly
        {
            get { return ( string )base[ "msmqemptyqueueassembly" ]; }
            set { base[ "msmqemptyqueueassembly" ] = value; }
        }

        /// <summary>
        /// Gets or sets the type of the MSMQ empty queue.
        /// </summary>
        /// <value>
        /// The type of the memq empty queue.
        /// </value>
        [ConfigurationProperty( "memqemptyqueuetype" )]
        public string MSMQEmptyQueueType
        {
            // The attribute name is "memqemptyqueuetype", not "msmq…", so configuration files must
            // use that spelling.
            get { return ( string )base[ "memqemptyqueuetype" ]; }
            set { base[ "memqemptyqueuetype" ] = value; }
        }

        /// <summary>
        /// Gets or sets the MSMQ empty method signature.
        /// </summary>
        /// <value>
        /// The MSMQ empty method signature.
        /// </value>
        [ConfigurationProperty( "msmqemptymethodsignature" )]
        public string MSMQEmptyMethodSignature
        {
            get { return ( string )base[ "msmqemptymethodsignature" ]; }
            set { base[ "msmqemptymethodsignature" ] = value; }
        }

        /// <summary>
        /// Gets or sets the empty queue timeout.
        /// </summary>
        /// <value>
        /// The empty queue timeout.
        /// </value>
        [ConfigurationProperty( "emptyqueuetimeout", DefaultValue = 5000 )]
        public int EmptyQueueTimeout
        {
            // Defaults to 5000 when the attribute is absent. No unit is enforced here.
            get { return ( int )base[ "emptyqueuetimeout" ]; }
            set { base[ "emptyqueuetimeout" ] = value; }
        }

        /// <summary>
        /// Gets or sets the event queuing assembly.
        /// </summary>
        /// <value>
        /// The event queuing assembly.
        /// </value>
        [ConfigurationProperty( "eventqueuingassembly", IsRequired = true )]
        public string EventQueuingAssembly
        {
            get { return ( string )base[ "eventqueuingassembly" ]; }
            set { base[ "eventqueuingassembly" ] = value; }
        }

        /// <summary>
        /// Gets or sets the type of the event queuing.
        /// </summary>
        /// <value>
        /// The type of the event queuing.
        /// </value>
        [ConfigurationProperty( "eventqueuingtype", IsRequired = true )]
        public string EventQueuingType
        {
            get { return ( string )base[ "eventqueuingtype" ]; }
            set { base[ "eventqueuingtype" ] = value; }
        }

        /// <summary>
        /// Gets or sets the queue polling interval.
        /// </summary>
        /// <value>
        /// The queue polling interval.
        /// </value>
        [ConfigurationProperty( "queuepollinginterval", IsRequired = true )]
        public int QueuePollingInterval
        {
            get { return ( int )base[ "queuepollinginterval" ]; }
            set { base[ "queuepollinginterval" ] = value; }
        }

        /// <summary>
        /// Gets or sets the size of the event pool.
        /// </summary>
        /// <value>
        /// The size of the event pool.
        /// </value>
        [ConfigurationProperty( "eventbuffersize", IsRequired = true )]
        public int EventBuffersize
        {
            get { return ( int )base[ "eventbuffersize" ]; }
            set { base[ "eventbuffersize" ] = value; }
        }

        /// <summary>
        /// Gets or sets the get events interval.
        /// </summary>
        /// <value>
        /// The get events interval.
        /// </value>
        [ConfigurationProperty( "eventpollinginterval", IsRequired = true )]
        public int EventPollingInterval
        {
            get { return ( int )base[ "eventpollinginterval" ]; }
            set { base[ "eventpollinginterval" ] = value; }
        }

        /// <summary>
        /// Gets or sets the get schedules interval.
        /// </summary>
        /// <value>
        /// The get schedules interval.
        /// </value>
        [ConfigurationProperty( "getschedulesinterval", IsRequired = true, DefaultValue = 60 )]
        public int GetSchedulesInterval
        {
            // Defaults to 60 when the attribute is absent.
            get { return ( int )base[ "getschedulesinterval" ]; }
            set { base[ "getschedulesinterval" ] = value; }
        }

        /// <summary>
        /// Gets the mappings.
        /// </summary>
        /// <value>
        /// The mappings.
        /// </value>
        [ConfigurationProperty( "mappings", IsRequired = true )]
        public MappingConfigurationElementCollection Mappings =>
            base[ "mappings" ] as MappingConfigurationElementCollection;

        /// <summary>
        /// Gets the assemblies.
        /// </summary>
        /// <value>
        /// The assemblies.
        /// </value>
        [ConfigurationProperty( "assemblies", IsRequired = true )]
        public AssemblyConfigurationElementCollection Assemblies =>
            base[ "assemblies" ] as AssemblyConfigurationElementCollection;

        /// <summary>
        /// Gets the resolvers.
        /// </summary>
        /// <value>
        /// The resolvers.
        /// </value>
        [ConfigurationProperty( "resolvers", IsRequired = true )]
        public ResolverConfigurationElementCollection Resolvers =>
            base[ "resolvers" ] as ResolverConfigurationElementCollection;

        /// <summary>
        /// Gets or sets the event admin.
        /// </summary>
        /// <value>
        /// The event admin.
        /// </value>
        [ConfigurationProperty( "eventadmin", IsRequired = true )]
        public EventAdminConfigurationElement EventAdmin
        {
            get { return ( EventAdminConfigurationElement )base[ "eventadmin" ]; }
            set { base[ "eventadmin" ] = value; }
        }

        /// <summary>
        /// Gets or sets the client recorder.
        /// </summary>
        /// <value>
        /// The client recorder.
        /// </value>
        [ConfigurationProperty( "clientrecorder", IsRequired = true )]
        public ClientRecorderConfigurationElement ClientRecorder
        {
            get { return ( ClientRecorderConfigurationElement )base[ "clientrecorder" ]; }
            set { base[ "clientrecorder" ] = value; }
        }

        /// <summary>
        /// Gets the event recorders.
        /// </summary>
        /// <value>
        /// The event recorders.
        /// </value>
        [ConfigurationProperty( "eventrecorders" )]
        public EventRecorderConfigurationElementCollection EventRecorders =>
            base[ "eventrecorders" ] as EventRecorderConfigurationElementCollection;

        /// <summary>
        /// Gets the scheduler event recorders.
        /// </summary>
        /// <value>
        /// The scheduler event recorders.
        /// </value>
        [ConfigurationProperty( "schedulereventrecorders", IsRequired = true )]
        public EventRecorderConfigurationElementCollection SchedulerEventRecorders =>
            base[ "schedulereventrecorders" ] as EventRecorderConfigurationElementCollection;

        /// <summary>
        /// Gets the out of office behavior configuration.
        /// </summary>
        /// <value>
        /// The out of office Behavior Configuration.
        /// </value>
        [ConfigurationProperty("outOfOffice", IsRequired = false)]
        public OutOfOfficeConfigurationElement OutOfOffice => 
            base["outOfOffice"] as OutOfOfficeConfigurationElement;
    }
}
