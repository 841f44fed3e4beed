// Stand-in for the WCF Data Services proxy generator (see System.Data.Services.Design.csproj).
using System;
using System.Collections.Generic;
using System.Data.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Csdl;
using Microsoft.OData.CodeGen;

namespace System.Data.Services.Design
{
    public enum LanguageOption
    {
        GenerateCSharpCode,
        GenerateVBCode
    }

    public enum DataServiceCodeVersion
    {
        V1,
        V2
    }

    /// <summary>
    /// Writes the C# proxies of a v3 service's metadata: its entity, complex and enum types and a
    /// context with a query for each entity set of its containers.
    /// </summary>
    public class EntityClassGenerator
    {
        private const string ClientNamespace = "System.Data.Services.Client";

        public EntityClassGenerator(LanguageOption languageOption)
        {
            LanguageOption = languageOption;
            Version = DataServiceCodeVersion.V2;
        }

        public LanguageOption LanguageOption { get; private set; }
        public DataServiceCodeVersion Version { get; set; }
        public bool UseDataServiceCollection { get; set; }

        public IList<EdmSchemaError> GenerateCode(XmlReader sourceReader, TextWriter targetWriter, string namespacePrefix)
        {
            if (sourceReader == null) throw new ArgumentNullException("sourceReader");
            if (targetWriter == null) throw new ArgumentNullException("targetWriter");
            var errors = new List<EdmSchemaError>();
            // VB output and DataServiceCollection properties come back as errors in this stub,
            // whereas the WCF Data Services generator writes both.
            if (LanguageOption != LanguageOption.GenerateCSharpCode)
                errors.Add(SchemaError("Only C# proxies are generated.", 1, EdmSchemaErrorSeverity.Error));
            if (UseDataServiceCollection)
                errors.Add(SchemaError("Proxies with DataServiceCollection properties are not generated.", 2, EdmSchemaErrorSeverity.Error));
            if (errors.Count > 0)
                return errors;
            IEdmModel model;
            try
            {
                model = EdmxReader.Parse(sourceReader);
            }
            catch (XmlException ex)
            {
                errors.Add(SchemaError(ex.Message, 3, EdmSchemaErrorSeverity.Error));
                return errors;
            }

            var containers = model.EntityContainers().ToList();
            var types = new List<ProxyType>();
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
                    proxy.Members.AddRange(enumType.Members.Select(m => new KeyValuePair<string, long>(m.Name, m.Value)));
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
                    type.HasStream = model.GetAnnotationValue<string>(entityType, "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata", "HasStream") == "true";
                    type.Keys.AddRange(entityType.DeclaredKey.Select(k => k.Name));
                    var set = containers.SelectMany(c => c.EntitySets()).FirstOrDefault(s => s.ElementType == entityType);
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
            var sets = containers.SelectMany(c => c.EntitySets()).Select(s => new KeyValuePair<string, string>(s.Name, s.ElementType.Name)).ToList();
            ProxyWriter.Write(targetWriter, string.IsNullOrEmpty(namespacePrefix) ? "ODataProxy" : namespacePrefix,
                containers.Count > 0 ? containers[0].Name : "Container", types, sets, ClientNamespace, "System.Data.Services.Common", "DataServiceKeyAttribute", null);
            return errors;
        }

        /// <summary>
        /// System.Data.Entity keeps the constructor of its schema errors to itself.
        /// </summary>
        private static EdmSchemaError SchemaError(string message, int errorCode, EdmSchemaErrorSeverity severity)
        {
            return (EdmSchemaError)Activator.CreateInstance(typeof(EdmSchemaError), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, new object[] { message, errorCode, severity }, null);
        }

        private static string ClrType(IEdmTypeReference type)
        {
            if (type.IsCollection())
                return ProxyWriter.Collection(ClrType(((IEdmCollectionType)type.Definition).ElementType));
            if (type.IsPrimitive())
                return ProxyWriter.Primitive(((IEdmSchemaElement)type.Definition).FullName(), type.IsNullable, ClientNamespace);
            var named = type.Definition as IEdmSchemaElement;
            if (named == null)
                return null;
            return type.Definition is IEdmEnumType && type.IsNullable ? named.Name + "?" : named.Name;
        }
    }
}
