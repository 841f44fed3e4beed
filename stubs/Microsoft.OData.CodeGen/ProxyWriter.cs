// Stand-in for the OData client code generators (see Microsoft.OData.CodeGen.csproj): the C# of
// the proxy types, from the types and entity sets a generator read from the service's metadata.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.CSharp;

namespace Microsoft.OData.CodeGen
{
    internal enum ProxyKind
    {
        Entity,
        Complex,
        Enum
    }

    /// <summary>
    /// An entity, complex or enum type of the service, with the C# types of its properties.
    /// </summary>
    internal sealed class ProxyType
    {
        internal ProxyType(ProxyKind kind, string name, string serverName)
        {
            Kind = kind;
            Name = name;
            ServerName = serverName;
        }

        internal ProxyKind Kind { get; private set; }
        internal string Name { get; private set; }
        internal string ServerName { get; private set; }
        internal string BaseName { get; set; }
        internal bool IsAbstract { get; set; }
        internal bool HasStream { get; set; }
        internal string EntitySet { get; set; }
        internal string EnumUnderlyingType { get; set; }
        internal bool IsFlags { get; set; }
        internal List<string> Keys { get; } = new List<string>();
        internal List<KeyValuePair<string, string>> Properties { get; } = new List<KeyValuePair<string, string>>();
        internal List<KeyValuePair<string, long>> Members { get; } = new List<KeyValuePair<string, long>>();
    }

    internal static class ProxyWriter
    {
        private static readonly CSharpCodeProvider CSharp = new CSharpCodeProvider();

        /// <summary>
        /// The C# type of an Edm primitive type (Edm.Int32 and the like), null for one the
        /// client does not read (spatial types).
        /// </summary>
        internal static string Primitive(string edmName, bool nullable, string clientNamespace)
        {
            string clr;
            switch (edmName.StartsWith("Edm.", StringComparison.Ordinal) ? edmName.Substring(4) : edmName)
            {
                case "Binary": return "byte[]";
                case "String": return "string";
                case "Stream": return "global::" + clientNamespace + ".DataServiceStreamLink";
                case "Boolean": clr = "bool"; break;
                case "Byte": clr = "byte"; break;
                case "SByte": clr = "sbyte"; break;
                case "Int16": clr = "short"; break;
                case "Int32": clr = "int"; break;
                case "Int64": clr = "long"; break;
                case "Single": clr = "float"; break;
                case "Double": clr = "double"; break;
                case "Decimal": clr = "decimal"; break;
                case "Guid": clr = "global::System.Guid"; break;
                // Edm.Date becomes DateTime and Edm.TimeOfDay becomes TimeSpan here, where the
                // OData v4 client generator uses the Date and TimeOfDay types of
                // Microsoft.OData.Edm.
                case "DateTime":
                case "Date": clr = "global::System.DateTime"; break;
                case "DateTimeOffset": clr = "global::System.DateTimeOffset"; break;
                case "Time":
                case "TimeOfDay":
                case "Duration": clr = "global::System.TimeSpan"; break;
                // Spatial types give null, so the caller drops those properties, where the OData
                // client generator maps them to Microsoft.Spatial types.
                default: return null;
            }
            return nullable ? clr + "?" : clr;
        }

        internal static string Collection(string elementType)
        {
            return elementType == null ? null : "global::System.Collections.ObjectModel.Collection<" + elementType + ">";
        }

        internal static string Identifier(string name)
        {
            return CSharp.CreateEscapedIdentifier(name);
        }

        /// <summary>
        /// Writes the types in one namespace (entity types without a base type derive from
        /// entityBase, where the client has one), then the context: a DataServiceContext with the
        /// service's type names and a query for each entity set.
        /// </summary>
        internal static void Write(TextWriter writer, string namespaceName, string containerName, IList<ProxyType> types,
            IList<KeyValuePair<string, string>> entitySets, string clientNamespace, string attributeNamespace, string keyAttribute, string entityBase)
        {
            writer.WriteLine("// Generated from the service's metadata.");
            writer.WriteLine("namespace " + namespaceName);
            writer.WriteLine("{");
            foreach (var type in types)
            {
                if (type.Kind == ProxyKind.Enum)
                {
                    if (type.IsFlags)
                        writer.WriteLine("    [global::System.Flags]");
                    writer.WriteLine("    public enum " + Identifier(type.Name) + " : " + type.EnumUnderlyingType);
                    writer.WriteLine("    {");
                    writer.WriteLine(string.Join(",\r\n", type.Members.Select(m => "        " + Identifier(m.Key) + " = " + m.Value.ToString(CultureInfo.InvariantCulture))));
                    writer.WriteLine("    }");
                    continue;
                }
                if (type.Kind == ProxyKind.Entity && type.Keys.Count > 0)
                    writer.WriteLine("    [global::" + attributeNamespace + "." + keyAttribute + "(" + string.Join(", ", type.Keys.Select(k => "\"" + k + "\"")) + ")]");
                if (type.EntitySet != null)
                    writer.WriteLine("    [global::" + attributeNamespace + ".EntitySetAttribute(\"" + type.EntitySet + "\")]");
                if (type.HasStream)
                    writer.WriteLine("    [global::" + attributeNamespace + ".HasStreamAttribute]");
                var baseName = type.BaseName != null ? Identifier(type.BaseName) : type.Kind == ProxyKind.Entity ? entityBase : null;
                writer.WriteLine("    public " + (type.IsAbstract ? "abstract " : "") + "partial class " + Identifier(type.Name) + (baseName != null ? " : " + baseName : ""));
                writer.WriteLine("    {");
                foreach (var property in type.Properties)
                {
                    var initializer = property.Value.StartsWith("global::System.Collections.ObjectModel.Collection<", StringComparison.Ordinal) ? " = new " + property.Value + "();" : "";
                    // Properties are written as plain auto-properties, where the OData client
                    // generator writes backing fields with partial OnChanging and OnChanged hooks
                    // for each property.
                    writer.WriteLine("        public " + property.Value + " " + Identifier(property.Key) + " { get; set; }" + initializer);
                }
                writer.WriteLine("    }");
            }
            var context = Identifier(containerName);
            writer.WriteLine("    public partial class " + context + " : global::" + clientNamespace + ".DataServiceContext");
            writer.WriteLine("    {");
            writer.WriteLine("        private static readonly global::System.Collections.Generic.Dictionary<string, global::System.Type> ServerTypes = new global::System.Collections.Generic.Dictionary<string, global::System.Type>");
            writer.WriteLine("        {");
            writer.WriteLine(string.Join(",\r\n", types.Select(t => "            { \"" + t.ServerName + "\", typeof(" + Identifier(t.Name) + ") }")));
            writer.WriteLine("        };");
            // The context carries no embedded copy of the service's model, unlike the context the
            // OData client generator writes, which loads one as its format's service model.
            writer.WriteLine("        public " + context + "(global::System.Uri serviceRoot) : base(serviceRoot)");
            writer.WriteLine("        {");
            writer.WriteLine("            this.ResolveName = type => global::System.Linq.Enumerable.FirstOrDefault(global::System.Linq.Enumerable.Select(global::System.Linq.Enumerable.Where(ServerTypes, p => p.Value == type), p => p.Key));");
            writer.WriteLine("            this.ResolveType = name => { global::System.Type type; return ServerTypes.TryGetValue(name, out type) ? type : null; };");
            writer.WriteLine("        }");
            foreach (var set in entitySets)
            {
                writer.WriteLine("        public global::" + clientNamespace + ".DataServiceQuery<" + Identifier(set.Value) + "> " + Identifier(set.Key));
                writer.WriteLine("        {");
                writer.WriteLine("            get { return base.CreateQuery<" + Identifier(set.Value) + ">(\"" + set.Key + "\"); }");
                writer.WriteLine("        }");
            }
            writer.WriteLine("    }");
            writer.WriteLine("}");
        }
    }
}
