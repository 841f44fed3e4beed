/*
 * Holds a site's server names, ports and URLs and moves them to and from a site setting as XML.
 * Serialize produces the XML text, and SaveCurrentSettings writes it, updating the entry or adding
 * it. LoadCurrentSettings reads the XML back and copies its values onto this instance. The site
 * URL given at construction decides which site both methods use.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.SharePoint.Settings
{
    /// <summary>
    /// The K2 servers a site connects to, kept serialized as the General/ConnectionSettings
    /// internal setting.
    /// </summary>
    [Serializable]
    public class ConnectionSettings
    {
        /// <summary>
        /// Private and read-only, so XmlSerializer neither writes nor restores it; it only selects
        /// the site.
        /// </summary>
        private readonly string _siteUrl;

        /// <summary>
        /// XmlSerializer creates instances through this constructor while deserializing; an
        /// instance built this way uses the current site.
        /// </summary>
        public ConnectionSettings()
        {
        }

        public ConnectionSettings(string siteUrl)
        {
            _siteUrl = siteUrl;
        }

        public string HostServer { get; set; }

        /// <summary>
        /// Ports are unsigned and serialize as element text; an unset port is written as 0.
        /// </summary>
        public uint HostServerPort { get; set; }

        public string WorkflowManagementServer { get; set; }

        public uint WorkflowManagementServerPort { get; set; }

        public string WorkflowServer { get; set; }

        public uint WorkflowServerPort { get; set; }

        public string InstalledProduct { get; set; }

        public string RuntimeServicesURL { get; set; }

        public string ReportServiceURL { get; set; }

        /// <summary>
        /// Writes every public property and leaves out null strings; a new serializer is built on
        /// each call.
        /// </summary>
        public string Serialize()
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(ConnectionSettings)).Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Stores the settings for the site (the current one when none was given).
        /// </summary>
        public void SaveCurrentSettings()
        {
            // A null site URL selects the parameterless InternalSettings, otherwise the given site
            // is used; the using block disposes it afterwards.
            using (InternalSettings settings = _siteUrl == null ? new InternalSettings() : new InternalSettings(_siteUrl))
            {
                // Checking first means an existing entry is updated rather than added a second
                // time.
                if (settings.ItemExists("General", "ConnectionSettings"))
                    settings.UpdateSetting("General", "ConnectionSettings", Serialize());
                else
                    settings.AddSetting("General", "ConnectionSettings", Serialize());
            }
        }

        /// <summary>
        /// Loads the settings stored for the site (the current one when none was given).
        /// </summary>
        public void LoadCurrentSettings()
        {
            using (InternalSettings settings = _siteUrl == null ? new InternalSettings() : new InternalSettings(_siteUrl))
            {
                ConnectionSettings stored;
                // The stored XML is read into a separate instance, because an object cannot
                // replace itself; its values are then copied onto this one.
                using (StringReader reader = new StringReader(settings.GetValue("General", "ConnectionSettings")))
                    stored = (ConnectionSettings)new XmlSerializer(typeof(ConnectionSettings)).Deserialize(reader);

                HostServer = stored.HostServer;
                HostServerPort = stored.HostServerPort;
                WorkflowManagementServer = stored.WorkflowManagementServer;
                WorkflowManagementServerPort = stored.WorkflowManagementServerPort;
                WorkflowServer = stored.WorkflowServer;
                WorkflowServerPort = stored.WorkflowServerPort;
                InstalledProduct = stored.InstalledProduct;
            }
        }
    }
}
