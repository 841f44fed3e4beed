// Stand-in for the OData v4 client code generator (see Microsoft.OData.CodeGen.csproj).
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;

namespace Microsoft.OData.CodeGen.Templates
{
    /// <summary>
    /// Makes the generators of client proxies.
    /// </summary>
    public class ODataT4CodeGeneratorFactory
    {
        public ODataT4CodeGenerator Create()
        {
            return new ODataT4CodeGenerator();
        }
    }

    /// <summary>
    /// Reads a service's metadata document (from its URL, with the custom headers, or from a
    /// file) and writes the C# proxies of its types and entity sets.
    /// </summary>
    public class ODataT4CodeGenerator
    {
        private const string ClientNamespace = "Microsoft.OData.Client";
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public enum LanguageOption
        {
            CSharp,
            VB
        }

        public ODataT4CodeGenerator()
        {
            Errors = new CompilerErrorCollection();
        }

        public string MetadataDocumentUri { get; set; }
        public LanguageOption TargetLanguage { get; set; }
        public bool IgnoreUnexpectedElementsAndAttributes { get; set; }
        public string NamespacePrefix { get; set; }
        public bool UseDataServiceCollection { get; set; }
        public CompilerErrorCollection Errors { get; private set; }

        /// <summary>
        /// Headers sent with the metadata request, one "Name: value" a line.
        /// </summary>
        public void SetCustomHttpHeadersFromString(string headers)
        {
            _headers.Clear();
            foreach (var line in (headers ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    _headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
        }

        public string TransformText()
        {
            Errors.Clear();
            // Only C# is written here: a VB target adds an error and returns empty text, where the
            // OData client generator also writes Visual Basic proxies.
            if (TargetLanguage != LanguageOption.CSharp)
            {
                Errors.Add(new CompilerError(null, 0, 0, "ODataT4", "Only C# proxies are generated."));
                return string.Empty;
            }
            // A request for DataServiceCollection properties is refused with an error, where the
            // OData client generator can write proxies that use them.
            if (UseDataServiceCollection)
            {
                Errors.Add(new CompilerError(null, 0, 0, "ODataT4", "Proxies with DataServiceCollection properties are not generated."));
                return string.Empty;
            }
            IEdmModel model;
            IEnumerable<Microsoft.OData.Edm.Validation.EdmError> errors;
            using (var reader = XmlReader.Create(new StringReader(ReadMetadata())))
            {
                if (!CsdlReader.TryParse(reader, IgnoreUnexpectedElementsAndAttributes, out model, out errors))
                {
                    foreach (var error in errors)
                        Errors.Add(new CompilerError(null, 0, 0, error.ErrorCode.ToString(), error.ErrorMessage));
                    return string.Empty;
                }
            }

            var types = new List<ProxyType>();
            var sets = new List<KeyValuePair<string, string>>();
            var container = model.EntityContainer;
            // Only schema types are read. Functions, actions and singletons get no proxies here,
            // unlike the OData client generator.
            foreach (var element in model.SchemaElements.OfType<IEdmSchemaType>())
            {
                var enumType = element as IEdmEnumType;
                if (enumType != null)
                {
                    var proxy = new ProxyType(ProxyKind.Enum, enumType.Name, enumType.FullName())
                    {
                        EnumUnderlyingType = ProxyWriter.Primitive(enumType.UnderlyingType.FullName(), false, ClientNamespace),
                        IsFlags = enumType.IsFlags
                    };
                    proxy.Members.AddRange(enumType.Members.Select(m => new KeyValuePair<string, long>(m.Name, m.Value.Value)));
                    types.Add(proxy);
                    continue;
                }
                var structured = element as IEdmStructuredType;
                if (structured == null)
                    continue;
                var entityType = element as IEdmEntityType;
                var type = new ProxyType(entityType != null ? ProxyKind.Entity : ProxyKind.Complex, element.Name, element.FullName())
                {
                    IsAbstract = structured.IsAbstract,
                    BaseName = structured.BaseType != null ? ((IEdmSchemaElement)structured.BaseType).Name : null
                };
                if (entityType != null)
                {
                    type.HasStream = entityType.HasStream;
                    type.Keys.AddRange((entityType.Key() ?? Enumerable.Empty<IEdmStructuralProperty>()).Select(k => k.Name));
                    var set = container == null ? null : container.EntitySets().FirstOrDefault(s => s.EntityType() == entityType);
                    type.EntitySet = set != null ? set.Name : null;
                }
                foreach (var property in structured.DeclaredProperties)
                {
                    var clr = ClrType(property.Type);
                    if (clr != null)
                        type.Properties.Add(new KeyValuePair<string, string>(property.Name, clr));
                }
                types.Add(type);
            }
            if (container != null)
                sets.AddRange(container.EntitySets().Select(s => new KeyValuePair<string, string>(s.Name, s.EntityType().Name)));

            var code = new StringWriter();
            // All proxies go into one namespace: NamespacePrefix, or ODataProxy when it is empty.
            // The OData client generator keeps each schema's namespace instead.
            ProxyWriter.Write(code, string.IsNullOrEmpty(NamespacePrefix) ? "ODataProxy" : NamespacePrefix, container != null ? container.Name : "Container",
                types, sets, ClientNamespace, ClientNamespace, "KeyAttribute", "global::" + ClientNamespace + ".BaseEntityType");
            return code.ToString();
        }

        private static string ClrType(IEdmTypeReference type)
        {
            if (type.IsCollection())
                return ProxyWriter.Collection(ClrType(type.AsCollection().ElementType()));
            if (type.IsPrimitive())
                return ProxyWriter.Primitive(type.Definition.FullTypeName(), type.IsNullable, ClientNamespace);
            var named = type.Definition as IEdmSchemaElement;
            if (named == null)
                return null;
            return type.IsEnum() && type.IsNullable ? named.Name + "?" : named.Name;
        }

        private string ReadMetadata()
        {
            if (string.IsNullOrEmpty(MetadataDocumentUri))
                throw new InvalidOperationException("The generator has no metadata document address.");
            Uri uri;
            if (!Uri.TryCreate(MetadataDocumentUri, UriKind.Absolute, out uri) || uri.IsFile)
                return File.ReadAllText(uri != null ? uri.LocalPath : MetadataDocumentUri);
            var request = (HttpWebRequest)WebRequest.Create(uri);
            foreach (var header in _headers)
                request.Headers[header.Key] = header.Value;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
