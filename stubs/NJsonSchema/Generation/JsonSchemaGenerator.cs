/*
 * Picks a schema type and format for a .NET type from its type code alone, after unwrapping
 * Nullable<T>. Unlike NJsonSchema, it never fills in an object's properties or an array's item
 * schema, and it takes no account of the settings it keeps.
 */
using System;
using System.Collections;
using System.Threading.Tasks;

// Stand-in (see the project file): the JSON schema type and format of a .NET type; a class or
// struct that is not a simple value is an object.
namespace NJsonSchema.Generation
{
    public class JsonSchemaGenerator
    {
        public JsonSchemaGenerator(JsonSchemaGeneratorSettings settings)
        {
            Settings = settings;
        }

        public JsonSchemaGeneratorSettings Settings { get; }

        public Task<JsonSchema4> GenerateAsync(Type type)
        {
            var schema = new JsonSchema4();
            type = Nullable.GetUnderlyingType(type) ?? type;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    schema.Type = JsonObjectType.Boolean;
                    break;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    schema.Type = JsonObjectType.Integer;
                    schema.Format = "int32";
                    break;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    schema.Type = JsonObjectType.Integer;
                    schema.Format = "int64";
                    break;
                case TypeCode.Single:
                    schema.Type = JsonObjectType.Number;
                    schema.Format = "float";
                    break;
                case TypeCode.Double:
                    schema.Type = JsonObjectType.Number;
                    schema.Format = "double";
                    break;
                case TypeCode.Decimal:
                    schema.Type = JsonObjectType.Number;
                    schema.Format = "decimal";
                    break;
                case TypeCode.DateTime:
                    schema.Type = JsonObjectType.String;
                    schema.Format = "date-time";
                    break;
                case TypeCode.Char:
                case TypeCode.String:
                    schema.Type = JsonObjectType.String;
                    break;
                default:
                    if (type == typeof(Guid))
                    {
                        schema.Type = JsonObjectType.String;
                        schema.Format = "guid";
                    }
                    else if (type == typeof(TimeSpan))
                    {
                        schema.Type = JsonObjectType.String;
                        schema.Format = "time-span";
                    }
                    else if (type == typeof(byte[]))
                    {
                        schema.Type = JsonObjectType.String;
                        schema.Format = "byte";
                    }
                    else if (typeof(IEnumerable).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type))
                        schema.Type = JsonObjectType.Array;
                    else
                        schema.Type = JsonObjectType.Object;
                    break;
            }
            return Task.FromResult(schema);
        }
    }
}
