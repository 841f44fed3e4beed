/*
 * Keeps a list of servers in an XML file under the site's App_Data folder, and builds an
 * environment settings manager for one server. Every read and write loads the whole file afresh
 * through Load. Writers change that document in memory and save it back whole, all under one lock,
 * so requests in this process do not interleave. Find matches a server by its ServerName
 * attribute, ignoring case. GetEnvironmentLibraryManager never touches the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Management.Plugins.EnvironmentLibrary
{
    /// <summary>
    /// The servers the environment library plug-in manages, kept by server name in the site's
    /// App_Data/EnvironmentLibraryServers.xml (one server element, its properties as attributes:
    /// ServerName, ServerPort, ConnString, Domain, HostServerName, HostServerPort), and the
    /// environment settings manager of one of them.
    /// </summary>
    public static class EnvironmentLibraryServerData
    {
        /// <summary>
        /// Attribute names in the same order as the values array in SaveEnvironmentLibraryData:
        /// index i of one pairs with index i of the other, so both must change together.
        /// </summary>
        private static readonly string[] Properties = { "ServerName", "ServerPort", "ConnString", "Domain", "HostServerName", "HostServerPort" };
        /// <summary>
        /// Held around each load-change-save, so two requests in this process cannot each load the
        /// file and then save over the other's change.
        /// </summary>
        private static readonly object FileLock = new object();

        private static string FileName
        {
            get { return Path.Combine(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data"), "EnvironmentLibraryServers.xml"); }
        }

        /// <summary>
        /// Each server by name, its value the Dictionary&lt;string, string&gt; of its properties.
        /// </summary>
        public static Dictionary<string, object> GetAllServerData()
        {
            Dictionary<string, object> servers = new Dictionary<string, object>();
            lock (FileLock)
            {
                // An attribute missing from an element reads as an empty string, so every property
                // key is always present in the inner dictionary.
                foreach (XmlElement server in Load().DocumentElement.GetElementsByTagName("server"))
                {
                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    foreach (string property in Properties)
                    {
                        properties.Add(property, server.GetAttribute(property));
                    }
                    // The indexer is used instead of Add, so a later element with the same name
                    // replaces an earlier one rather than throwing. Keys compare case-sensitively
                    // here, unlike in Find.
                    servers[properties["ServerName"]] = properties;
                }
            }
            return servers;
        }

        /// <summary>
        /// Adds the server, or replaces the one of that name.
        /// </summary>
        public static void SaveEnvironmentLibraryData(string serverName, string serverPort, string connString, string domain, string hostServerName, string hostServerPort)
        {
            lock (FileLock)
            {
                XmlDocument document = Load();
                XmlElement server = Find(document, serverName);
                // With no match, a new element is appended at the end of the root. With a match,
                // the element is rewritten in place and its ServerName takes the casing given now,
                // e.g. "srv01" replaces "SRV01".
                if (server == null)
                {
                    server = document.CreateElement("server");
                    document.DocumentElement.AppendChild(server);
                }
                string[] values = { serverName, serverPort, connString, domain, hostServerName, hostServerPort };
                for (int i = 0; i < Properties.Length; i++)
                {
                    // A null value is stored as an empty attribute.
                    server.SetAttribute(Properties[i], values[i] ?? string.Empty);
                }
                // The first save creates the file, since Load builds a root only in memory when
                // none exists.
                document.Save(FileName);
            }
        }

        public static void DeleteServerData(string serverName)
        {
            lock (FileLock)
            {
                XmlDocument document = Load();
                XmlElement server = Find(document, serverName);
                // For an unknown name nothing is written, and a file that never existed stays
                // absent.
                if (server != null)
                {
                    document.DocumentElement.RemoveChild(server);
                    document.Save(FileName);
                }
            }
        }

        /// <summary>
        /// The environment settings manager of the server, its templates, field types and plug-in types
        /// read from the server.
        /// </summary>
        public static EnvironmentSettingsManager GetEnvironmentLibraryManager(string serverName, string serverPort, bool useIntegrated)
        {
            EnvironmentSettingsManager manager = new EnvironmentSettingsManager(true);
            // The port must parse as an unsigned 32-bit number, or UInt32.Parse throws before the
            // connection string is set.
            manager.ConnectionString = ConnectionClass.GetConnectionString(serverName, UInt32.Parse(serverPort), useIntegrated);
            manager.InitializeSettingsManager();
            return manager;
        }

        private static XmlDocument Load()
        {
            XmlDocument document = new XmlDocument();
            if (File.Exists(FileName))
            {
                document.Load(FileName);
            }
            else
            {
                // A missing file gives an empty servers root that is kept only in memory, so
                // readers get no servers.
                document.AppendChild(document.CreateElement("servers"));
            }
            return document;
        }

        private static XmlElement Find(XmlDocument document, string serverName)
        {
            // GetElementsByTagName searches at any depth, and the first match in document order is
            // returned.
            foreach (XmlElement server in document.DocumentElement.GetElementsByTagName("server"))
            {
                if (string.Equals(server.GetAttribute("ServerName"), serverName, StringComparison.OrdinalIgnoreCase))
                {
                    return server;
                }
            }
            return null;
        }
    }
}
