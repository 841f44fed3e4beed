/*
 * Reads the connector's boolean switches from the service configuration it shares with its base
 * settings, parsing the stored string again on every access. Each switch follows one of three
 * rules. Strict switches throw InvalidDataException when the value is not a boolean, lenient ones
 * read such a value as false, and AddInputPropsFromReturn is false when the key is absent but
 * throws on a present non-boolean value.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    using System;
    using System.IO;
    using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;

    /// <summary>
    /// OData Connector Settings class to wrap all connection related parameters.
    /// </summary>
    internal class ODataConnectorSettings : ODataServiceSettings
    {
        /// <summary>
        /// Shares the base settings' configuration, headers and credentials; the flags below are
        /// read from configuration on each access.
        /// </summary>
        internal ODataConnectorSettings(ODataServiceSettings odataServiceSettings) : base(odataServiceSettings)
        {

        }

        internal bool AddNavigationPropertiesToListMethods
        {
            get
            {
                // The "as string" turns a null or non-string value into null, and bool.TryParse
                // fails on null, so such a value throws below; "True" or "false" in any letter
                // case parse, while "yes" and "1" do not.
                var configValue = _serviceConfiguration[Resources.AddNavigationPropertiesToListMethods] as string;
                bool returnValue;
                // Strict: a missing or non-boolean value throws instead of defaulting.
                if (!bool.TryParse(configValue, out returnValue))
                {
                    throw new InvalidDataException("Unable to read Configuration Setting" + Environment.NewLine + Resources.AddNavigationPropertiesToListMethods);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Reads the setting named by Resources.AddQueryOptionsToMethods, a resource name that
        /// differs from the property's own name.
        /// </summary>
        internal bool AddQueryOptions
        {
            get
            {
                var configValue = _serviceConfiguration[Resources.AddQueryOptionsToMethods] as string;
                bool returnValue;
                // Strict like AddNavigationPropertiesToListMethods; a missing or invalid value
                // throws.
                if (!bool.TryParse(configValue, out returnValue))
                {
                    throw new InvalidDataException("Unable to read Configuration Setting" + Environment.NewLine + Resources.AddQueryOptionsToMethods);
                }

                return returnValue;
            }
        }
        
        /// <summary>
        /// For example, a stored "yes" reads as false here, where AddQueryOptions would throw on
        /// the same value.
        /// </summary>
        internal bool HandleServiceOperationsFilters
        {
            get
            {
                var configValue = _serviceConfiguration[Resources.HandleServiceOperationFilters] as string;
                bool returnValue;
                // Lenient: a missing or non-boolean value reads as false.
                if (bool.TryParse(configValue, out returnValue))
                {
                    return returnValue;
                }

                return false;
            }
        }

        /// <summary>
        /// Lenient in the same way as HandleServiceOperationsFilters: anything but a parsable
        /// boolean gives false.
        /// </summary>
        internal bool IgnoreMissingProperties
        { 
            get
            {
                var configValue = _serviceConfiguration[Resources.IgnoreMissingProperties] as string;
                bool returnValue;
                if (bool.TryParse(configValue, out returnValue))
                {
                    return returnValue;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Same lenient read; the result is false unless the stored value parses as true.
        /// </summary>
        internal bool IgnoreResourceNotFoundException
        {
            get
            {
                var configValue = _serviceConfiguration[Resources.IgnoreResourceNotFoundException] as string;
                bool returnValue;
                if (bool.TryParse(configValue, out returnValue))
                {
                    return returnValue;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Same lenient read, keyed on the Use_POST_Tunneling resource name.
        /// </summary>
        internal bool UsePostTunneling
        {
            get
            {
                var configValue = _serviceConfiguration[Resources.Use_POST_Tunneling] as string;
                bool returnValue;
                if (bool.TryParse(configValue, out returnValue))
                {
                    return returnValue;
                }

                return false;
            }
        }
        
        internal bool AddInputPropsFromReturn
        {
            get
            {
                bool returnValue = false; //Default to false if custom config isnt found
                // An absent key defaults to false, but a key that is present with a non-boolean
                // value throws.
                if (this._serviceConfiguration.Contains(Resources.AddInputPropsFromReturn))
                {
                    var configValue = _serviceConfiguration[Resources.AddInputPropsFromReturn] as string;
                    if (!bool.TryParse(configValue, out returnValue))
                    {
                        throw new InvalidDataException("Unable to read Configuration Setting" + Environment.NewLine + Resources.AddInputPropsFromReturn);
                    }
                }

                return returnValue;
            }
        }
    }
}
