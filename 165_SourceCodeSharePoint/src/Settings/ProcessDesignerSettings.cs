/*
 * Keeps four process designer values and stores them as one XML setting of a given site.
 * SaveCurrentSettings serializes this instance and updates or adds the setting, and LoadSettings
 * deserializes it and copies the values back. Both methods take the site URL on each call rather
 * than keeping it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.SharePoint.Settings
{
    /// <summary>
    /// The process designer's settings for a web application, kept serialized as the
    /// "Process Designer"/ProcessDesignerSettings internal setting of its site.
    /// </summary>
    [Serializable]
    public class ProcessDesignerSettings
    {
        /// <summary>
        /// Load and save share Group and Key, so both address the same entry; as constants they are
        /// not serialized.
        /// </summary>
        private const string Group = "Process Designer";
        private const string Key = "ProcessDesignerSettings";

        public string ConnectionString { get; set; }

        public string ConfigurationManagerData { get; set; }

        public string DeploymentApplicationPool { get; set; }

        public string TargetWebApplicationUrl { get; set; }

        /// <summary>
        /// Reads into a separate instance and copies its four properties, since a method cannot
        /// swap this object for the one it read.
        /// </summary>
        public void LoadSettings(string siteUrl)
        {
            using (InternalSettings settings = new InternalSettings(siteUrl))
            {
                ProcessDesignerSettings stored;
                using (StringReader reader = new StringReader(settings.GetValue(Group, Key)))
                    stored = (ProcessDesignerSettings)new XmlSerializer(typeof(ProcessDesignerSettings)).Deserialize(reader);

                ConnectionString = stored.ConnectionString;
                ConfigurationManagerData = stored.ConfigurationManagerData;
                DeploymentApplicationPool = stored.DeploymentApplicationPool;
                TargetWebApplicationUrl = stored.TargetWebApplicationUrl;
            }
        }

        public void SaveCurrentSettings(string siteUrl)
        {
            string value;
            using (StringWriter writer = new StringWriter())
            {
                // The XML is built before the settings store is opened, so a serialization error
                // leaves the store untouched.
                new XmlSerializer(typeof(ProcessDesignerSettings)).Serialize(writer, this);
                value = writer.ToString();
            }
            using (InternalSettings settings = new InternalSettings(siteUrl))
            {
                // An existing entry is updated; otherwise the entry is added.
                if (settings.ItemExists(Group, Key))
                    settings.UpdateSetting(Group, Key, value);
                else
                    settings.AddSetting(Group, Key, value);
            }
        }
    }
}
