using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

// Stand-in (see the project file): the registry of model schemas that a document's definitions
// hold; a model is registered once, under its name, and referred to from operations.
namespace Swashbuckle.Swagger
{
    public class SchemaRegistry
    {
        public SchemaRegistry()
        {
            Definitions = new Dictionary<string, Schema>();
        }

        public IDictionary<string, Schema> Definitions { get; }

        public Schema GetOrRegister(Type type)
        {
            var primitive = Primitive(type);
            if (primitive != null)
                return primitive;

            var element = type.IsArray ? type.GetElementType() : type.GetInterfaces().Concat(new[] { type })
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
            if (element != null && typeof(IEnumerable).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type))
                return new Schema { type = "array", items = GetOrRegister(element) };

            // Generic models are named as the generator names them: KeyValuePair[String,Int32].
            string name = type.IsGenericType
                ? type.Name.Substring(0, type.Name.IndexOf('`')) + "[" + string.Join(",", type.GetGenericArguments().Select(a => a.Name)) + "]"
                : type.Name;
            if (!Definitions.ContainsKey(name))
            {
                // Types implementing IDictionary come here and become named objects of their
                // public properties, unlike Swashbuckle, which inlines them as objects whose
                // additionalProperties hold the value type.
                var schema = new Schema { type = "object", properties = new Dictionary<string, Schema>() };
                Definitions[name] = schema;
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    schema.properties[property.Name] = GetOrRegister(property.PropertyType);
            }
            return new Schema { @ref = "#/definitions/" + name };
        }

        private static Schema Primitive(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(Guid) || type == typeof(char))
                return new Schema { type = "string", format = type == typeof(Guid) ? "uuid" : null };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
                return new Schema { type = "string", format = "date-time" };
            if (type == typeof(bool))
                return new Schema { type = "boolean" };
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte))
                return new Schema { type = "integer", format = "int32" };
            if (type == typeof(long))
                return new Schema { type = "integer", format = "int64" };
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return new Schema { type = "number", format = type == typeof(float) ? "float" : "double" };
            // Enums here always become a plain string schema with no value list; Swashbuckle by
            // default describes them as int32 integers and lists their values.
            if (type.IsEnum)
                return new Schema { type = "string" };
            if (type == typeof(object))
                return new Schema { type = "object" };
            return null;
        }
    }
}
