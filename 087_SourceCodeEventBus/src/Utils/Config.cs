/*
 * Gives access to the "sourcecode.eventbus" configuration section, which is loaded once when the
 * class is first used, and looks up connection strings by an enum value.
 */
using System;
using System.Configuration;

using SourceCode.EventBus.Configuration;

namespace SourceCode.EventBus.Utils
{
    public class Config
    {
        //Connection string names
        public enum ConnectionStringType : int { 
            /// <summary>
            /// Each member except SMTPServer is looked up under its own enum name as the connection
            /// string name.
            /// </summary>
            HostServer, 
            EventBusDB, 
            EventBusSchedulerDB,
            SMTPServer
        } ;

        // Configuration root element
        private static EventBusConfigurationSection _eventbusConfiguration = ConfigurationManager.GetSection("sourcecode.eventbus") as EventBusConfigurationSection;

        public static EventBusConfigurationSection EventBusConfiguration
        {
            get
            {
                // The "as" cast leaves the field null when the section is missing or has another
                // type, so every read of this property then throws here.
                if (_eventbusConfiguration == null)
                {
                    throw new Exception("Configuration Section Not Configured.");
                }

                return _eventbusConfiguration;
            }
        }



        /// <summary>
        /// get the connection string based on passed in configuration type enum
        /// </summary>
        /// <param name="connectionStringType"></param>
        /// <returns></returns>
        public static string GetConnectionString(ConnectionStringType connectionStringType)
        {
            string connectionString = string.Empty;
            switch (connectionStringType)
            {
                // SMTPServer maps to a fixed entry name; every other value uses its enum name, for
                // example EventBusDB looks up "EventBusDB".
                case ConnectionStringType.SMTPServer:
                    connectionString = "SourceCode.Net.Mail.SmtpConnection";
                    break;
                default:
                    connectionString = connectionStringType.ToString();        
                    break;                
            }

            // Returns null, not an empty string, when no connection string with that name exists.
            if (ConfigurationManager.ConnectionStrings[connectionString] != null)
            {
                return ConfigurationManager.ConnectionStrings[connectionString].ConnectionString;
            }
            return null;
        }

    }
}
