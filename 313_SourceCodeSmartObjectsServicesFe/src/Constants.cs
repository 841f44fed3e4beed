/*
 * Holds the configuration keys matched by ConfigurationRepository.GetConfigurationValue, the
 * separator used inside element settings, and the service-type GUID strings that key those element
 * settings in appSettings.
 */
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.SmartObjects.Services.FeatureSettings.Repository
{
    internal static class Constants
    {
        public const string OrganizationSecret = "[ORGANIZATION_SECRET]";
        public const string IntegratorKey = "[INTEGRATOR_KEY]";
        /// <summary>
        /// The bracketed keys and the GUID strings are all uppercase because GetConfigurationValue
        /// uppercases the incoming key before comparing it with these constants.
        /// </summary>
        public const string IntegratorBaseUrl = "[INTEGRATION_BASE_URL]";
        public const string AccountId = "[ACCOUNT_ID]";
        public const string IntegratorDomainExtension = "[INTEGRATOR_DOMAIN_EXT]";
        public const string Dynamics365ForSalesDescriptorLocation = "[DYNAMICS_365_FS_DESCRIPTOR_LOCATION]";
        /// <summary>
        /// Separates the element id from the OAuth proxy name in an element setting value.
        /// </summary>
        public const char ElementConfigSplitCharacter = '|';
        public const string BoxServiceTypeGuid = "60429086-1A55-41D7-B51D-D0759A5E5FE0";
        public const string DropboxServiceTypeGuid = "00CB4D98-4205-4604-A39C-5878A647A1DA";
        public const string OneDriveServiceTypeGuid = "1C913FCC-CC71-4CE2-9980-501FE037F5AD";
        public const string GoogleDriveServiceTypeGuid = "24CC1D9C-9CD1-4CB7-AF05-59A3677EA515";
        public const string DynamicsServiceTypeGuid = "F8BD6030-557C-46DC-8F57-B2ABB062B633";
    }
}
