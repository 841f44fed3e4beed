/*
 * Gathers static helpers the form template code calls, covering several areas. These are namespace
 * declarations and lookups on DOM elements, XPath building, generated schemas for web service data
 * connections, file loading and saving, and unique names. They also cover web paths and
 * credentials, and which features a form format allows. Most methods work only on the element or
 * collection passed in and keep no state, handing the rest to the shared _Common helpers. A
 * namespace is carried as an XmlQualifiedName whose Name is the prefix and whose Namespace is the
 * URI, and every namespace helper reads it that way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using _Common = SourceCode.Workflow.Design.InfoPath.Common;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// Helpers of the form template object model: the form's namespaces, XML and XPath helpers,
    /// naming, the SharePoint web service paths, and the cabinet (.xsn) packing and unpacking.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Service paths relative to a site, without a leading slash, ready to be joined to a site
        /// URL with CombineWebPaths.
        /// </summary>
        public const string K2SPFormServicesWsUrl = "_vti_bin/K2SPFormsServices.asmx";
        public const string K2SPFilesWsUrl = "_vti_bin/K2SPFiles.asmx";
        public const string K2SPContentTypesWsUrl = "_vti_bin/K2SPContentTypes.asmx";
        public const string K2SPDocumentLibrariesWsUrl = "_vti_bin/K2SPDocumentLibraries.asmx";

        public static readonly XmlQualifiedName DfsNamespace = new XmlQualifiedName(_Common.DataFormSolutionNamespacePrefix, _Common.DataFormSolutionNamespaceUri);
        public static readonly XmlQualifiedName InfoPath2003Namespace = new XmlQualifiedName("xd", _Common.InfoPath2003NamespaceUri);
        public static readonly XmlQualifiedName XsdNamespace = new XmlQualifiedName(_Common.XmlSchemaNamespacePrefix, _Common.XmlSchemaNamespaceUri);
        public static readonly XmlQualifiedName XsiNamespace = new XmlQualifiedName(_Common.XmlSchemaInstanceNamespacePrefix, _Common.XmlSchemaInstanceNamespaceUri);
        public static readonly XmlQualifiedName SoapEnvelopeNamespace = new XmlQualifiedName(_Common.SoapEnvelopeNamespacePrefix, _Common.SoapEnvelopeNamespaceUri);
        public static readonly XmlQualifiedName Soap12Namespace = new XmlQualifiedName("soap12", "http://schemas.xmlsoap.org/wsdl/soap12/");

        /// <summary>
        /// Each get builds a new list of prefix and URI pairs from the shared dictionary.
        /// </summary>
        public static IEnumerable<XmlQualifiedName> DefaultSchemaNamespaces
        {
            get { return ToNames(_Common.DefaultSchemaNamespaces); }
        }

        /// <summary>
        /// Passes false, giving the same set that AddGeneralWsAdapterNss uses for InfoPath2007 and
        /// later formats.
        /// </summary>
        public static IEnumerable<XmlQualifiedName> DefaultWebServiceNamespaces
        {
            get { return ToNames(_Common.SetWebservicePropertiesNamespaces(false)); }
        }

        private static IEnumerable<XmlQualifiedName> ToNames(Dictionary<string, string> namespaces)
        {
            List<XmlQualifiedName> names = new List<XmlQualifiedName>();
            foreach (KeyValuePair<string, string> ns in namespaces)
                names.Add(new XmlQualifiedName(ns.Key, ns.Value));
            return names;
        }

        public static void RaiseXmlValidationErrors(object sender, ValidationEventArgs e)
        {
            _Common.RaiseXmlValidationErrors(sender, e);
        }

        #region XML
        /// <summary>
        /// Collects only the prefixed declarations written on this element. A default xmlns
        /// declaration has an empty prefix and is skipped, and declarations on ancestors are not
        /// included.
        /// </summary>
        public static XmlNamespaceManager GetElementNamespaces(XmlElement element)
        {
            XmlNamespaceManager nsm = new XmlNamespaceManager(element.OwnerDocument.NameTable);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Prefix == "xmlns")
                    nsm.AddNamespace(attribute.LocalName, attribute.Value);
            }
            return nsm;
        }

        /// <summary>
        /// Skips a null namespace or an empty URI. It touches the element and the optional manager
        /// only where the prefix is not yet bound to that URI, so a repeated call changes nothing
        /// and a prefix bound to another URI is rebound.
        /// </summary>
        public static void AddNamespaceToElement(XmlElement element, XmlNamespaceManager nsm, XmlQualifiedName ns)
        {
            if (ns == null || string.IsNullOrEmpty(ns.Namespace))
                return;
            if (element.GetAttribute("xmlns:" + ns.Name) != ns.Namespace)
                element.SetAttribute("xmlns:" + ns.Name, ns.Namespace);
            if (nsm != null && nsm.LookupNamespace(ns.Name) != ns.Namespace)
                nsm.AddNamespace(ns.Name, ns.Namespace);
        }

        public static void AddGeneralWsAdapterNss(XmlElement element, XmlNamespaceManager nsm, SolutionFormatVersions formatVersion)
        {
            // Formats older than InfoPath2007 get the namespace set made with true, newer ones the
            // set made with false; the data form solution namespace is always added last.
            foreach (KeyValuePair<string, string> ns in _Common.SetWebservicePropertiesNamespaces(formatVersion < SolutionFormatVersions.InfoPath2007))
                AddNamespaceToElement(element, nsm, new XmlQualifiedName(ns.Key, ns.Value));
            AddNamespaceToElement(element, nsm, DfsNamespace);
        }

        /// <summary>
        /// Declares the namespaces a web service adapter's messages use on an element: the data
        /// form solution namespace first, then the service's own namespace (taken from its SOAP
        /// action) under a prefix of its own.
        /// </summary>
        public static XmlQualifiedName[] AddSpecificWsAdapterNss(WebServiceAdapter adapter, XmlElement element, XmlNamespaceManager nsm)
        {
            AddNamespaceToElement(element, nsm, DfsNamespace);
            // A null adapter, a null operation or a SOAP action that yields no namespace leaves
            // the second slot of the result null.
            string serviceNamespace = adapter == null || adapter.Operation == null ? null : WebServiceOperation.GetNamespace(adapter.Operation.SoapAction);
            if (string.IsNullOrEmpty(serviceNamespace))
                return new XmlQualifiedName[] { DfsNamespace, null };
            // A prefix already in scope for the URI is reused; otherwise a free nsN prefix is
            // chosen from this element's own declarations.
            string prefix = element.GetPrefixOfNamespace(serviceNamespace);
            XmlQualifiedName ns = new XmlQualifiedName(string.IsNullOrEmpty(prefix) ? GetNewNamespacePrefix("ns", element) : prefix, serviceNamespace);
            AddNamespaceToElement(element, nsm, ns);
            return new XmlQualifiedName[] { DfsNamespace, ns };
        }

        /// <summary>
        /// Counts from 1: with xmlns:ns1 and xmlns:ns2 on the element it returns ns3. Only this
        /// element's attributes are checked, not its ancestors'.
        /// </summary>
        private static string GetNewNamespacePrefix(string prefix, XmlElement element)
        {
            string candidate = prefix + 1;
            for (int i = 2; element.HasAttribute("xmlns:" + candidate); i++)
                candidate = prefix + i;
            return candidate;
        }

        /// <summary>
        /// Tries the bare prefix first, then numbered ones: with tns and tns1 taken it returns
        /// tns2.
        /// </summary>
        public static string GetNewNamespacePrefix(string prefix, Dictionary<string, string> existingNamespaces)
        {
            string candidate = prefix;
            for (int i = 1; existingNamespaces.ContainsKey(candidate); i++)
                candidate = prefix + i;
            return candidate;
        }

        /// <summary>
        /// Returns the first child with that prefixed local name, or null. The prefix must be
        /// registered in the manager, or SelectSingleNode throws; a null parent returns null before
        /// the namespace is looked at.
        /// </summary>
        public static XmlElement GetXmlElement(XmlElement parent, XmlNamespaceManager nsm, XmlQualifiedName ns, string localName)
        {
            if (parent == null)
                return null;
            return parent.SelectSingleNode(string.Format("{0}:{1}", ns.Name, localName), nsm) as XmlElement;
        }

        /// <summary>
        /// Walks up through element parents, prepending each qualified name, until it reaches the
        /// document or a detached top, giving e.g. /my:myFields/my:group/my:field. No position
        /// predicates are added, so same-named siblings share a path.
        /// </summary>
        public static string BuildXPath(XmlElement element)
        {
            StringBuilder path = new StringBuilder();
            for (XmlNode node = element; node is XmlElement; node = node.ParentNode)
                path.Insert(0, "/" + node.Name);
            return path.ToString();
        }

        /// <summary>
        /// The XPath of an element of a secondary data source, as the form's rules address it.
        /// </summary>
        public static string BuildXPath(XmlElement element, string dataSourceName)
        {
            // E.g. data source Lookup and /dfs:myFields/dfs:dataFields give
            // xdXDocument:GetDOM("Lookup")/dfs:myFields/dfs:dataFields.
            return string.Format("xdXDocument:GetDOM(\"{0}\"){1}", dataSourceName, BuildXPath(element));
        }

        /// <summary>
        /// The schema of a web service data connection's myFields root: its queryFields hold the
        /// request element and its dataFields the response element of the service.
        /// </summary>
        public static XmlSchema CreateDataFormSolutionSchema(string requestName, string responseName, XmlQualifiedName serviceNamespace)
        {
            // The schema is built as a DOM and then parsed, so problems are reported through
            // RaiseXmlValidationErrors. serviceNamespace must not be null, since its prefix is
            // used in the references: with prefix ns1 and request GetItems, queryFields refers to
            // ns1:GetItems.
            XmlDocument doc = new XmlDocument();
            XmlElement schema = doc.AppendChild(doc.CreateElement(XsdNamespace.Name, "schema", XsdNamespace.Namespace)) as XmlElement;
            schema.SetAttribute("targetNamespace", DfsNamespace.Namespace);
            schema.SetAttribute("elementFormDefault", "qualified");
            AddNamespaceToElement(schema, null, DfsNamespace);
            AddNamespaceToElement(schema, null, serviceNamespace);
            schema.AppendChild(CreateDfsElement(doc, "myFields", new string[] { "queryFields", "dataFields" }));
            schema.AppendChild(CreateDfsElement(doc, "queryFields", new string[] { serviceNamespace.Name + ":" + requestName }));
            schema.AppendChild(CreateDfsElement(doc, "dataFields", new string[] { serviceNamespace.Name + ":" + responseName }));
            using (XmlNodeReader reader = new XmlNodeReader(doc))
                return XmlSchema.Read(reader, RaiseXmlValidationErrors);
        }

        private static XmlElement CreateDfsElement(XmlDocument doc, string name, string[] refs)
        {
            XmlElement element = doc.CreateElement(XsdNamespace.Name, "element", XsdNamespace.Namespace);
            element.SetAttribute("name", name);
            XmlElement sequence = element.AppendChild(doc.CreateElement(XsdNamespace.Name, "complexType", XsdNamespace.Namespace))
                .AppendChild(doc.CreateElement(XsdNamespace.Name, "sequence", XsdNamespace.Namespace)) as XmlElement;
            foreach (string reference in refs)
            {
                XmlElement child = sequence.AppendChild(doc.CreateElement(XsdNamespace.Name, "element", XsdNamespace.Namespace)) as XmlElement;
                // A reference without a colon is taken as a data form solution element and gets
                // that prefix; a prefixed one is kept as given.
                child.SetAttribute("ref", reference.Contains(":") ? reference : DfsNamespace.Name + ":" + reference);
            }
            return element;
        }
        #endregion

        #region Files
        public static XmlDocument LoadXmlFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // Whitespace nodes are kept as they appear in the file, so they survive a later save.
            doc.PreserveWhitespace = true;
            doc.Load(fileName);
            return doc;
        }

        /// <summary>
        /// An XmlDocument is returned as the same instance; anything else must be a byte array of
        /// XML, or the cast fails.
        /// </summary>
        public static XmlDocument LoadXmlFile(object content)
        {
            if (content is XmlDocument)
                return (XmlDocument)content;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            using (MemoryStream stream = new MemoryStream((byte[])content))
                doc.Load(stream);
            return doc;
        }

        public static void SaveXmlFile(XmlDocument xml, string fileName, bool indent)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = indent;
            // UTF-8 without a byte order mark, as SaveXsdFile also writes.
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(fileName, settings))
                xml.Save(writer);
        }

        public static XmlSchema LoadXsdFile(string fileName)
        {
            using (XmlReader reader = XmlReader.Create(fileName))
                return XmlSchema.Read(reader, RaiseXmlValidationErrors);
        }

        public static void SaveXsdFile(XmlSchema schema, string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                schema.Write(writer);
        }

        public static byte[] GetBytes(string fileName)
        {
            return System.IO.File.ReadAllBytes(fileName);
        }

        public static void SaveFile(byte[] content, string fileName)
        {
            System.IO.File.WriteAllBytes(fileName, content);
        }

        public static void DeleteDirectory(DirectoryInfo directory)
        {
            _Common.DeleteDirectory(directory);
        }

        public static void DeleteDirectory(DirectoryInfo directory, bool raiseError)
        {
            _Common.DeleteDirectory(directory, raiseError);
        }

        public static DirectoryInfo GetTempDirectory(bool includeUniqueFolder)
        {
            return _Common.GetTempDirectory(includeUniqueFolder);
        }

        public static string GetNewFileName(string preferredName, DirectoryInfo directory)
        {
            return _Common.GetUniqueFileName(preferredName, directory);
        }

        /// <summary>Packs every file of a folder into an uncompressed cabinet (.xsn) file.</summary>
        public static void MakeCabFile(DirectoryInfo files, FileInfo cabFile, DirectoryInfo tempDirectory)
        {
            Cabinet.Write(files, cabFile.FullName);
            // Refresh makes cabFile report the new file's existence and length.
            cabFile.Refresh();
        }

        /// <summary>Unpacks a cabinet (.xsn) file into a folder.</summary>
        public static void ExtractFiles(FileInfo cabFile, DirectoryInfo destination)
        {
            Cabinet.Extract(cabFile.FullName, destination);
            destination.Refresh();
        }
        #endregion

        #region Names
        public static string GetNewName(string preferredName, string currentName)
        {
            return SourceCode.Workflow.Common.General.GetNewName(preferredName, currentName);
        }

        public static string GetNewName(string preferredName, DesignerNameCollection existing)
        {
            return GetNewName(preferredName, existing, false);
        }

        public static string GetNewName(string preferredName, DesignerNameCollection existing, bool isFileName)
        {
            string baseName = isFileName ? Path.GetFileNameWithoutExtension(preferredName) : preferredName;
            string extension = isFileName ? Path.GetExtension(preferredName) : string.Empty;
            string candidate = preferredName;
            // A null collection, or a name the collection does not hold (its indexer gives null),
            // is returned as is. Otherwise a number is added, placed before the extension when
            // isFileName is set: view.xsl, then view1.xsl, view2.xsl.
            for (int i = 1; existing != null && existing[candidate] != null; i++)
                candidate = baseName + i + extension;
            return candidate;
        }

        public static string GetNewUrn(string urn, string newName)
        {
            return _Common.GetNewUrn(urn, newName);
        }

        public static string CreateUniqueUrnPart()
        {
            // Uses UTC to the second, with hyphens in place of colons, so the part adds no colon
            // to the URN; two calls within one second give the same value.
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH-mm-ss");
        }

        public static string CreateUniqueUrn(string urn)
        {
            return urn + ":" + CreateUniqueUrnPart();
        }
        #endregion

        #region Web
        /// <summary>
        /// Empty parts are skipped. The first part keeps its leading text and loses trailing
        /// slashes; later parts lose slashes at both ends and are joined with one slash, so ("a/",
        /// "/b/", "", "c") gives "a/b/c".
        /// </summary>
        public static string CombineWebPaths(params string[] paths)
        {
            StringBuilder result = new StringBuilder();
            foreach (string path in paths)
            {
                if (string.IsNullOrEmpty(path))
                    continue;
                if (result.Length > 0)
                    result.Append('/').Append(path.Trim('/'));
                else
                    result.Append(path.TrimEnd('/'));
            }
            return result.ToString();
        }

        public static string AddWsdl(string url)
        {
            // Case is ignored, so a URL already ending in ?wsdl is not given a second suffix; null
            // or empty is returned unchanged.
            if (string.IsNullOrEmpty(url) || url.EndsWith("?WSDL", StringComparison.OrdinalIgnoreCase))
                return url;
            return url + "?WSDL";
        }

        public static string RemoveWsdl(string url)
        {
            // Removes the five characters of ?WSDL in whatever case they appear.
            if (!string.IsNullOrEmpty(url) && url.EndsWith("?WSDL", StringComparison.OrdinalIgnoreCase))
                return url.Substring(0, url.Length - 5);
            return url;
        }

        public static void SetCredentials(CredentialCache credentials, string url)
        {
            // Only an absolute, well-formed URL is used. Credentials are registered for its
            // scheme, host and port, not its path, so one entry covers every service on that
            // server.
            if (credentials == null || string.IsNullOrEmpty(url) || !Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return;
            Uri uri = new Uri(url);
            Uri root = new Uri(uri.GetLeftPart(UriPartial.Authority));
            // The current user's default network credentials are added for NTLM and Negotiate only
            // when neither is already registered, so credentials the caller set are kept.
            if (credentials.GetCredential(root, "NTLM") == null && credentials.GetCredential(root, "Negotiate") == null)
            {
                credentials.Add(root, "NTLM", CredentialCache.DefaultNetworkCredentials);
                credentials.Add(root, "Negotiate", CredentialCache.DefaultNetworkCredentials);
            }
        }
        #endregion

        /// <summary>
        /// Returns the exception to show when a feature can't be used in the given form format,
        /// or null when it can.
        /// </summary>
        public static FeatureNotSupportedException IsFeatureSupported(SolutionFormatVersions formatVersion, Features feature)
        {
            SolutionFormatVersions needed;
            switch (feature)
            {
                case Features.Rules:
                    needed = SolutionFormatVersions.InfoPath2003SP1;
                    break;
                case Features.SubmitAsString:
                case Features.CompatibilityOptions:
                case Features.BrowserOptions:
                case Features.OfflineOptions:
                    needed = SolutionFormatVersions.InfoPath2007;
                    break;
                default:
                    return null;
            }
            // Compares enum values, so it depends on SolutionFormatVersions running from older to
            // newer, and features not listed are allowed in every format. The exception is
            // returned, not thrown: Rules in a format before InfoPath2003SP1 yields one.
            return formatVersion < needed ? new FeatureNotSupportedException(feature, formatVersion) : null;
        }
    }
}
