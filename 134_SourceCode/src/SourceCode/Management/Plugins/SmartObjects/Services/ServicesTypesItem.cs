using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.SmartObjects.Services.Management;

namespace SourceCode.Management.Plugins.SmartObjects.Services
{
    /// <summary>
    /// A service type node of the SmartObjects plug-in's tree: the host server it stands under and, once
    /// its data is read, the service type as the host server's service management server registers it.
    /// A node's data is its "key!value*" pairs (HostServerName, HostServerPort, ServiceTypeGuid),
    /// either as they are or in Base64 as the tree passes them.
    /// </summary>
    public class ServicesTypesItem
    {
        public ServicesTypesItem(string name, string data)
            : this(name, ReadData(EncodeText.Decode64(data)))
        {
        }

        public ServicesTypesItem(string name, Dictionary<string, string> data)
        {
            this.Name = name;
            this.ServerName = Value(data, "HostServerName");
            this.ServerPort = Value(data, "HostServerPort");
            this.ServiceTypeGuid = Value(data, "ServiceTypeGuid");
        }

        public string Name { get; private set; }

        public string ServerName { get; private set; }

        public string ServerPort { get; private set; }

        public string ServiceTypeGuid { get; private set; }

        public string SystemName { get; private set; }

        public string DisplayName { get; private set; }

        public string Description { get; private set; }

        public string Path { get; private set; }

        /// <summary>
        /// True once the node's service type was read from the host server: the page then edits it.
        /// </summary>
        public bool Update { get; private set; }

        /// <summary>
        /// Reads the node's service type from the host server; a node without a service type (a new one)
        /// reads nothing.
        /// </summary>
        public void GetServiceTypeData()
        {
            if (string.IsNullOrEmpty(this.ServiceTypeGuid))
            {
                return;
            }

            ServiceManagementServer server = new ServiceManagementServer();
            try
            {
                server.CreateConnection();
                server.Connection.Open(ConnectionClass.GetConnectionString(this.ServerName, uint.Parse(this.ServerPort)));

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(server.GetServiceType(new Guid(this.ServiceTypeGuid)));
                XmlElement type = (XmlElement)doc.SelectSingleNode("servicetype");
                this.SystemName = type.GetAttribute("name");
                this.DisplayName = Text(type, "metadata/display/displayname");
                this.Description = Text(type, "metadata/display/description");
                XmlElement assembly = (XmlElement)type.SelectSingleNode("config/assembly");
                this.Path = assembly == null ? string.Empty : assembly.GetAttribute("path");
                this.Update = true;
            }
            finally
            {
                ConnectionClass.DisposeOfBaseApi(server);
            }
        }

        /// <summary>
        /// The pairs of "key!value*key!value*": the text after the last '*' is not a pair.
        /// </summary>
        internal static Dictionary<string, string> ReadData(string data)
        {
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string[] items = data.Split('*');
            for (int i = 0; i < items.Length - 1; i++)
            {
                string[] pair = items[i].Split('!');
                pairs.Add(pair[0], pair[1]);
            }
            return pairs;
        }

        internal static string Value(Dictionary<string, string> data, string key)
        {
            string value;
            return data.TryGetValue(key, out value) ? value : null;
        }

        internal static string Text(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(path);
            return found == null ? string.Empty : found.InnerText;
        }
    }
}
