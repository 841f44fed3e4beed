/*
 * Emits one C# source file: fixed using lines, then a namespace named after the assembly. For each
 * entity the factory yields by index, it writes a display-named class with one JSON-mapped
 * auto-property per property. Names and JSON names pass through Literal, which the proxy template
 * reuses.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    using System;
    using System.Text;

    /// <summary>
    /// Writes the C# source of the entity classes of a descriptor: one class per entity, each
    /// property mapped to its JSON name.
    /// </summary>
    public class EntityTemplate
    {
        readonly IEntityFactory _factory;
        readonly string _namespace;
        readonly bool _useJObject;

        public EntityTemplate(IEntityFactory factory, string assemblyName, bool useJObject)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _namespace = assemblyName;
            _useJObject = useJObject;
        }

        /// <summary>
        /// The source of the classes; untyped properties are JSON objects when the instance asks
        /// for them.
        /// </summary>
        public string TransformText()
        {
            var code = new StringBuilder();
            code.AppendLine("using System;");
            code.AppendLine("using System.Collections.Generic;");
            code.AppendLine("using System.ComponentModel;");
            code.AppendLine("using Newtonsoft.Json;");
            code.AppendLine("using Newtonsoft.Json.Linq;");
            code.AppendLine("using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;");
            code.AppendLine();
            code.AppendLine("namespace " + _namespace);
            code.AppendLine("{");
            for (int i = 0; i < _factory.NameCount; i++)
            {
                var entity = _factory.Create(i);
                code.AppendLine("    [DisplayName(" + Literal(entity.DisplayName) + ")]");
                code.AppendLine("    public class " + entity.ClassName);
                code.AppendLine("    {");
                foreach (var property in entity.Properties)
                {
                    // C# forbids a member named like its enclosing class, so a property Order in
                    // class Order becomes Order_; the JsonProperty attribute still maps it to the
                    // JSON name.
                    var name = property.Name == entity.ClassName ? property.Name + "_" : property.Name;
                    // Matches the type name "Object" exactly, since typeof(object).Name gives that
                    // and not the keyword "object".
                    var type = _useJObject && property.TypeName == typeof(object).Name ? nameof(Newtonsoft.Json.Linq.JObject) : property.TypeName;
                    code.AppendLine("        [JsonProperty(" + Literal(property.JsonName) + ")]");
                    code.AppendLine("        public " + type + " " + name + " { get; set; }");
                }
                code.AppendLine("    }");
            }
            code.AppendLine("}");
            return code.ToString();
        }

        /// <summary>
        /// Emits a verbatim string with its quotes doubled, so say "hi" becomes @"say ""hi""", and
        /// a null value becomes the null keyword.
        /// </summary>
        internal static string Literal(string value) => value == null ? "null" : "@\"" + value.Replace("\"", "\"\"") + "\"";
    }
}
