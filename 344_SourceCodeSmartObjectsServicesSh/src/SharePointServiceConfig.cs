/*
 * Holds a SharePoint service's settings as two string dictionaries: free-form configuration
 * values, and authentication values that start as Integrated mode with blank credentials.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    #region Namespaces
    using System.Collections.Generic;
    using SourceCode.SmartObjects.Services.Management;
    #endregion
    /// <summary>
    /// SharePoint service configuration class
    /// </summary>
    public class SharePointServiceConfig
    {
        public Dictionary<string, string> ConfigSettings { get; set; }
        public Dictionary<string, string> AuthSettings { get; set; }
        public SharePointServiceConfig()
        {
            // Starts empty; LoadDefaultConfig and LoadServiceInstance replace the whole
            // dictionary.
            ConfigSettings = new Dictionary<string, string>();
            AuthSettings = new Dictionary<string, string>();
            // The mode is stored as its enum name, so Enum.Parse can turn it back into an
            // AuthenticationMode.
            AuthSettings.Add("AuthenticationMode", AuthenticationMode.Integrated.ToString());
            AuthSettings.Add("Username", "");
            AuthSettings.Add("Password", "");
            AuthSettings.Add("RetainPassword", "false");
        }
    }
}
