/*
 * Edits the init text of a role-provider XML configuration: a semicolon-separated list of
 * name=value pairs whose DataSources value is itself an XML fragment listing domains. The
 * constructor parses the XML, keeps the document, and splits the roleprovider/init text into
 * _roleInitDic. Each data-source edit parses DataSources from the dictionary, changes the fragment
 * and stores it back, then joins all pairs into the init element so that dictionary and document
 * agree. Callers read the result through ToString. GetDomains reads the init text from the
 * document instead.
 */
using SourceCode.SmartObjects.Services.K2Management.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class RoleInit
    {
        private XDocument _initXmlDocument;
        /// <summary>
        /// Parsed init pairs. Data-source edits change this first and then rebuild the init element
        /// from it.
        /// </summary>
        private Dictionary<string, string> _roleInitDic;
        private readonly string _roleInitXml;
        private XElement _roleInitXmlNode;
        private readonly string _securityLabel;
        public RoleInit(string securityLabel, string roleInitXml)
        {
            if (string.IsNullOrEmpty(securityLabel))
            {
                throw new ArgumentNullException("securityLabel", Resources.ErrorSecurityLabelDoesNotExist + " : " + _securityLabel);
            }

            if (string.IsNullOrWhiteSpace(roleInitXml))
            {
                throw new ArgumentNullException("roleInitXml", Resources.ErrorSecurityLabelDoesNotExist + " : " + _securityLabel);
            }
            _securityLabel = securityLabel;
            _roleInitXml = roleInitXml;
            _initXmlDocument = XDocument.Parse(_roleInitXml);
            _roleInitXmlNode = _initXmlDocument.XPathSelectElement(@"roleprovider/init");
            _roleInitDic = GetRoleInitDictionary(_roleInitXmlNode.Value);
        }

        /// <summary>
        /// Each part is split at its first '=', so a value may itself contain '=', as the
        /// DataSources XML attributes do. A part with no '=' makes Substring throw
        /// ArgumentOutOfRangeException, and a repeated name throws ArgumentException.
        /// </summary>
        private static Dictionary<string, string> GetRoleInitDictionary(string initXml) => initXml
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => new[] { part.Substring(0, part.IndexOf('=')), part.Substring(part.IndexOf('=') + 1) })
                .ToDictionary(split => split[0], split => split[1]);

        internal void AddDataSource(string netBiosName, string path)
        {
            if (string.IsNullOrWhiteSpace(netBiosName))
            {
                throw new ArgumentNullException(nameof(netBiosName));
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Throws KeyNotFoundException when the init text has no DataSources entry.
            var dataSources = XDocument.Parse(_roleInitDic["DataSources"]);
            // Every element below the root must carry a NetBiosName attribute, or this lookup
            // throws. Names match ignoring case.
            var dataSource = dataSources.Elements().Descendants().Where(x => x.Attribute("NetBiosName").Value.Equals(netBiosName, StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();

            // If a data source already exist for this NetBIOS name then do not add another one.
            if (dataSource != null)
            {
                return;
            }

            // Create new data source and add it.
            XElement newDataSource = new XElement("DataSource");
            newDataSource.SetAttributeValue("NetBiosName", netBiosName);
            newDataSource.SetAttributeValue("Path", path);

            // On an XDocument, Element returns the root only if it has this name, so the
            // fragment's root must be DataSources.
            XElement domains = dataSources.Element("DataSources");
            if (domains == null)
            {
                throw new XmlSyntaxException("DataSources element is missing from Role Initialization configuration.");
            }

            domains.Add(newDataSource);

            // Update the init declaration with the new data sources the role init has.
            UpdateMultiDomainAttribute(dataSources);
            // XDocument.ToString writes the fragment without an XML declaration.
            _roleInitDic["DataSources"] = Convert.ToString(dataSources);
            // MultiDomain becomes a new pair if it was not already present.
            string newData = string.Join(";", _roleInitDic.Select(x => x.Key + "=" + x.Value).ToArray());
            _initXmlDocument.XPathSelectElement(@"roleprovider/init").Value = newData;
        }

        internal void DeleteDataSource(string netBiosName)
        {
            var dataSources = XDocument.Parse(_roleInitDic["DataSources"]);
            var dataSource = dataSources.Elements().Descendants().Where(x => x.Attribute("NetBiosName").Value.Equals(netBiosName, StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();

            if (dataSource != null)
            {
                dataSource.Remove();

                // Update the init declaration with the new data sources the role init has.
                UpdateMultiDomainAttribute(dataSources);
                _roleInitDic["DataSources"] = Convert.ToString(dataSources);
                string newData = string.Join(";", _roleInitDic.Select(x => x.Key + "=" + x.Value).ToArray());
                _initXmlDocument.XPathSelectElement(@"roleprovider/init").Value = newData;
            }
        }

        internal Domain GetDomain(string netBiosName)
        {
            var domains = XDocument.Parse(_roleInitDic["DataSources"]);
            var domain = domains.Elements().Descendants().Where(x => x.Attribute("NetBiosName").Value.Equals(netBiosName, StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();
            // Returns null when no data source matches the name.
            return domain == null ? null : Domain.Convert(domain);
        }

        /// <summary>
        /// Reads the document's current init text rather than _roleInitDic. A missing
        /// "DataSources=" pair (case-sensitive) leaves dataSources null, and the Substring call
        /// then throws.
        /// </summary>
        internal Domain[] GetDomains()
        {
            // Get the DataSources from RoleInit Configuration.
            string dataSources = _initXmlDocument.XPathSelectElement(@"roleprovider/init")
                .Value
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(x => x.StartsWith("DataSources="));

            var xDocument = XDocument.Parse(dataSources.Substring(dataSources.IndexOf('=') + 1));
            // Passing the root elements makes GetEnumerable map every element inside the root.
            return Domain.GetEnumerable(xDocument.Elements()).ToArray();
        }

        internal DomainSettings GetDomainSettings() => DomainSettings.Create(_roleInitDic);

        /// <summary>
        /// Only the init element is rewritten, with each pair formatted by
        /// DomainSettings.CreateSetting. _roleInitDic keeps its earlier values, and the data-source
        /// methods rebuild init from _roleInitDic.
        /// </summary>
        public void SaveDomainSettings(DomainSettings domainSettings)
        {
            string newData = string.Join(";", _roleInitDic.Select(x => domainSettings.CreateSetting(x, "{0}={1}")).ToArray());
            // Update init element.
            _initXmlDocument.XPathSelectElement(@"roleprovider/init").Value = newData;
        }

        /// <summary>
        /// Does nothing when no data source has the original name. MultiDomain is left as it is
        /// because the number of data sources does not change.
        /// </summary>
        internal void SetDataSource(string originalNetBiosName, string newNetBiosName, string newPath)
        {
            var dataSources = XDocument.Parse(_roleInitDic["DataSources"]);
            var dataSource = dataSources.Elements().Descendants().Where(x => x.Attribute("NetBiosName").Value.Equals(originalNetBiosName, StringComparison.OrdinalIgnoreCase)).ToList().FirstOrDefault();

            if (dataSource != null)
            {
                dataSource.SetAttributeValue("Path", newPath);
                dataSource.SetAttributeValue("NetBiosName", newNetBiosName);

                _roleInitDic["DataSources"] = Convert.ToString(dataSources);
                string newData = string.Join(";", _roleInitDic.Select(x => x.Key + "=" + x.Value).ToArray());
                _initXmlDocument.XPathSelectElement(@"roleprovider/init").Value = newData;
            }
        }

        internal string ToString(SaveOptions options) => _initXmlDocument.ToString(options);

        private void UpdateMultiDomainAttribute(XDocument dataSources)
        {
            // Nodes counts every child node of the root, not only elements. Two DataSource
            // children give "True"; one or none give "False".
            if (dataSources.Root.Nodes().Count() > 1)
            {
                _roleInitDic["MultiDomain"] = "True";
            }
            else
            {
                _roleInitDic["MultiDomain"] = "False";
            }
        }
    }
}
