/*
 * Turns a service's metadata into a callable client. The metadata comes either from a metadata
 * exchange request or from crawling the WSDL, and every document it imports, over HTTP GET with
 * the stored credentials and headers; either way it lands in one MetadataSet. Build then imports
 * contracts and endpoints from that set, emits client classes with ServiceContractGenerator and
 * compiles them in memory into ProxyAssembly. All of this runs inside a constructor, so an
 * instance either has Endpoints and ProxyAssembly set or construction throws. CreateProxy
 * afterwards finds the generated client for an endpoint's contract and wraps an instance of it.
 */
namespace WcfSamples.DynamicProxy
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using SourceCode.SmartObjects.Services.Endpoints.Common;
    using WsdlDescription = System.Web.Services.Description.ServiceDescription;

    /// <summary>
    /// Reads a service's metadata (its WSDL over HTTP GET, or a metadata exchange endpoint),
    /// imports its endpoints and contracts, and compiles a client proxy assembly for them.
    /// </summary>
    public class DynamicProxyFactory
    {
        /// <summary>
        /// Attached to every WebClient that Download creates.
        /// </summary>
        readonly ICredentials _credentials;
        /// <summary>
        /// Never null once a constructor has run, so Download can loop over it without a check;
        /// each entry becomes a request header.
        /// </summary>
        readonly IEnumerable<HttpHeader> _httpHeaders;

        /// <summary>
        /// Downloads the metadata and builds the proxy.
        /// </summary>
        public DynamicProxyFactory(string serviceMetadataUrl, ICredentials credentials, bool useMexEndpoint, string serviceName, IEnumerable<HttpHeader> httpHeaders)
        {
            _credentials = credentials;
            _httpHeaders = httpHeaders ?? Enumerable.Empty<HttpHeader>();
            // The fields are assigned first because DownloadMetadata reaches Download, which reads
            // them.
            Build(DownloadMetadata(serviceMetadataUrl, useMexEndpoint));
        }

        /// <summary>
        /// Builds the proxy from the stored metadata files unless a refresh is asked for or none
        /// are stored; downloaded metadata is written to the working folder and kept in FilesXML.
        /// </summary>
        public DynamicProxyFactory(string serviceMetadataUrl, ICredentials credentials, bool useMexEndpoint, string serviceName, string workingFolder, string filesXml, bool refresh, IEnumerable<HttpHeader> httpHeaders)
        {
            _credentials = credentials;
            _httpHeaders = httpHeaders ?? Enumerable.Empty<HttpHeader>();

            MetadataSet metadata;
            // Stored XML is reused only when no refresh is asked for and filesXml is non-empty.
            // Any other case downloads afresh; for example, refresh set to true with stored XML
            // present still downloads.
            if (!refresh && !string.IsNullOrEmpty(filesXml))
            {
                using (var reader = XmlReader.Create(new StringReader(filesXml)))
                {
                    metadata = MetadataSet.ReadFrom(reader);
                }
            }
            else
            {
                metadata = DownloadMetadata(serviceMetadataUrl, useMexEndpoint);
            }

            var builder = new StringBuilder();
            // Both sources are written back out the same way, so FilesXML and the file always hold
            // the set as MetadataSet serializes it, without an XML declaration.
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                metadata.WriteTo(writer);
            }
            FilesXML = builder.ToString();
            // The file is named from serviceName through SafeFileName and overwritten if present;
            // workingFolder must already exist or WriteAllText throws.
            File.WriteAllText(Path.Combine(workingFolder, SafeFileName(serviceName) + ".xml"), FilesXML);

            // Build runs after the metadata has been saved, so a compile failure still leaves the
            // file on disk.
            Build(metadata);
        }

        /// <summary>
        /// The endpoints the metadata describes.
        /// </summary>
        public ServiceEndpointCollection Endpoints { get; private set; }

        /// <summary>
        /// The stored metadata: a metadata set's XML.
        /// </summary>
        public string FilesXML { get; private set; }

        /// <summary>
        /// The compiled client proxy.
        /// </summary>
        public Assembly ProxyAssembly { get; private set; }

        /// <summary>
        /// Creates a proxy over the generated client class of the endpoint's contract.
        /// </summary>
        public DynamicProxy CreateProxy(ServiceEndpoint endpoint)
        {
            if (endpoint == null)
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            // GetInterface matches the contract by interface name, and IsClientBase keeps only
            // generated clients; when several classes match, the first in GetExportedTypes order
            // wins.
            var clientType = ProxyAssembly.GetExportedTypes()
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.GetInterface(endpoint.Contract.Name) != null && IsClientBase(t));
            if (clientType == null)
            {
                throw new InvalidOperationException("No client class implements the contract " + endpoint.Contract.Name + ".");
            }

            // Relies on the generated client exposing a constructor that takes a Binding and an
            // EndpointAddress, which Activator picks by argument types.
            return new DynamicProxy(Activator.CreateInstance(clientType, endpoint.Binding, endpoint.Address));
        }

        /// <summary>
        /// Walks every ancestor because the generated client derives from ClientBase closed over
        /// its contract interface, so only the generic definition can be compared with
        /// ClientBase&lt;&gt;.
        /// </summary>
        static bool IsClientBase(Type type)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ClientBase<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Null or empty names become "Service". Each character the platform forbids in file names
        /// is replaced with '_', so on Windows "Orders:v2" becomes "Orders_v2".
        /// </summary>
        static string SafeFileName(string name)
        {
            name = string.IsNullOrEmpty(name) ? "Service" : name;
            return Path.GetInvalidFileNameChars().Aggregate(name, (n, c) => n.Replace(c, '_'));
        }

        MetadataSet DownloadMetadata(string serviceMetadataUrl, bool useMexEndpoint)
        {
            if (useMexEndpoint)
            {
                // With ResolveMetadataReferences on, the exchange client follows references
                // itself, so this path needs none of the crawling below.
                var mexClient = new MetadataExchangeClient(new Uri(serviceMetadataUrl), MetadataExchangeClientMode.MetadataExchange);
                mexClient.ResolveMetadataReferences = true;
                return mexClient.GetMetadata();
            }

            // The WSDL and every document it imports, each fetched once.
            var metadata = new MetadataSet();
            // Keys are absolute URIs compared without regard to case, so two documents that import
            // each other, or one schema included twice, are downloaded only once and the recursion
            // ends.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            AddDocument(metadata, seen, new Uri(serviceMetadataUrl));
            return metadata;
        }

        void AddDocument(MetadataSet metadata, HashSet<string> seen, Uri location)
        {
            if (!seen.Add(location.AbsoluteUri))
            {
                return;
            }

            string text = Download(location);
            var root = new XmlDocument();
            // The text is parsed here only to inspect the root element; the schema or WSDL reader
            // below parses it again.
            root.LoadXml(text);

            // Any root element whose local name is schema, whatever its namespace, is read as an
            // XSD; every other document is read as WSDL.
            if (root.DocumentElement.LocalName == "schema")
            {
                var schema = XmlSchema.Read(new StringReader(text), null);
                metadata.MetadataSections.Add(MetadataSection.CreateFromSchema(schema));
                foreach (XmlSchemaExternal external in schema.Includes)
                {
                    if (!string.IsNullOrEmpty(external.SchemaLocation))
                    {
                        // Relative locations resolve against the current document, e.g. a location
                        // of ?xsd=xsd0 found in a document fetched as .../svc.svc?wsdl resolves to
                        // .../svc.svc?xsd=xsd0.
                        AddDocument(metadata, seen, new Uri(location, external.SchemaLocation));
                    }
                }
                return;
            }

            var description = WsdlDescription.Read(new StringReader(text));
            metadata.MetadataSections.Add(MetadataSection.CreateFromServiceDescription(description));
            // Imported WSDL documents that give a location are fetched recursively and added as
            // their own sections; imports without a location are skipped.
            foreach (System.Web.Services.Description.Import import in description.Imports)
            {
                if (!string.IsNullOrEmpty(import.Location))
                {
                    AddDocument(metadata, seen, new Uri(location, import.Location));
                }
            }
            // Schemas embedded in the types section already travel inside this WSDL section; only
            // the documents they include or import by location are fetched.
            foreach (XmlSchema schema in description.Types.Schemas)
            {
                foreach (XmlSchemaExternal external in schema.Includes)
                {
                    if (!string.IsNullOrEmpty(external.SchemaLocation))
                    {
                        AddDocument(metadata, seen, new Uri(location, external.SchemaLocation));
                    }
                }
            }
        }

        string Download(Uri location)
        {
            // A new WebClient is made per document; Encoding sets how DownloadString turns the
            // reply bytes into text.
            using (var client = new WebClient { Credentials = _credentials, Encoding = Encoding.UTF8 })
            {
                foreach (var header in _httpHeaders)
                {
                    // Assigning through the indexer replaces any earlier value, so a header name
                    // listed twice sends only its last value.
                    client.Headers[header.Name] = header.Value;
                }

                return client.DownloadString(location);
            }
        }

        void Build(MetadataSet metadata)
        {
            var importer = new WsdlImporter(metadata);
            var contracts = importer.ImportAllContracts();
            // Endpoints is public and read by callers to choose what they pass to CreateProxy.
            Endpoints = importer.ImportAllEndpoints();

            // ClientClass makes the generator emit ClientBase-derived client classes alongside the
            // contract interfaces; CreateProxy looks for exactly those.
            var generator = new ServiceContractGenerator { Options = ServiceContractGenerationOptions.ClientClass };
            foreach (var contract in contracts)
            {
                generator.GenerateServiceContractType(contract);
            }

            // Warnings are ignored; all non-warning messages are joined, one per line, into the
            // exception text.
            if (generator.Errors.Any(e => !e.IsWarning))
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, generator.Errors.Where(e => !e.IsWarning).Select(e => e.Message)));
            }

            // GenerateInMemory keeps the assembly off disk. The four references cover the base
            // types, XML, ServiceModel client types and the DataContract attributes the generated
            // code uses.
            var parameters = new CompilerParameters { GenerateInMemory = true };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add("System.Xml.dll");
            parameters.ReferencedAssemblies.Add(typeof(ClientBase<>).Assembly.Location);
            parameters.ReferencedAssemblies.Add(typeof(System.Runtime.Serialization.DataContractAttribute).Assembly.Location);

            using (var provider = CodeDomProvider.CreateProvider("CSharp"))
            {
                var results = provider.CompileAssemblyFromDom(parameters, generator.TargetCompileUnit);
                // Each compile error is reported as its number and text, e.g. "CS0246 - The type
                // or namespace name ... could not be found".
                var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
                if (errors.Count > 0)
                {
                    throw new InvalidOperationException(string.Join(Environment.NewLine, errors.Select(e => e.ErrorNumber + " - " + e.ErrorText)));
                }

                // Set only after compilation succeeds, so CreateProxy never sees a null assembly
                // on a constructed instance.
                ProxyAssembly = results.CompiledAssembly;
            }
        }
    }
}
