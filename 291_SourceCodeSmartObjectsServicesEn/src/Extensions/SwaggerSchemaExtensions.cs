/*
 * Interprets Swagger schemas for code generation. It provides tests for arrays, objects,
 * references and map-like objects, plus a mapping from Swagger type and format to a CLR type. It
 * also renders a schema as C# type text. Array and list text is built by recursing through nested
 * item schemas, with the leaf name supplied by a caller's callback. GetReferencedTypeName tries,
 * in order: arrays, references resolved against the name map, the map's own entry for the schema,
 * and finally the CLR type, marked nullable when it is optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class SwaggerSchemaExtensions
  {
    public static bool IsArray(this SwaggerSchemaBase schema)
    {
      if (schema == default(SwaggerSchemaBase))
      {
        return false;
      }

      // The type name is compared ignoring case; a schema with no type is neither an array nor an
      // object.
      return schema.Type != default(string) && schema.Type.Equals("array", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsObject(this SwaggerSchemaBase schema)
    {
      if (schema == default(SwaggerSchemaBase))
      {
        return false;
      }

      return schema.Type != default(string) && schema.Type.Equals("object", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True for an object schema that describes its values through additionalProperties and
    /// declares no named properties of its own.
    /// </summary>
    public static bool IsCollectionOfObjects(this SwaggerSchema schema)
    {
      if (schema == default(SwaggerSchema))
      {
        throw new ArgumentNullException(nameof(schema));
      }

      // Without additionalProperties the schema is never treated as a collection.
      if (schema.AdditionalProperties == default(SwaggerSchema))
      {
        return false;
      }

      if (schema.Properties != default(IDictionary<string, SwaggerSchema>) && schema.Properties.Any())
      {
        return false;
      }

      return schema.IsObject();
    }

    public static Type CompilerType(this SwaggerSchemaBase schema)
    {
      // Anything unrecognised, including a null schema or a missing type, maps to object.
      var result = typeof(object);

      if (schema == default(SwaggerSchemaBase))
      {
        return result;
      }

      // Type names match exactly and case-sensitively, and the format guards for each type are
      // tried before its plain case.
      switch (schema.Type)
      {
        case "boolean":
          return typeof(bool);

        // Both date and date-time map to DateTime.
        case "string" when schema.FormatEquals("date-time") || schema.FormatEquals("date"):
          return typeof(DateTime);

        // The byte format, base64 text, maps to a byte array.
        case "string" when schema.FormatEquals("byte"):
          return typeof(byte[]);

        case "string":
          return typeof(string);

        case "number" when schema.FormatEquals("float"):
          return typeof(float);

        // Any number format other than float, including none, gives double.
        case "number":
          return typeof(double);

        case "integer" when schema.FormatEquals("int32"):
          return typeof(int);

        // Any integer format other than int32, such as int64 or none, gives long.
        case "integer":
          return typeof(long);

        case "array":
          try
          {
            // Recurses into the item schema, so an array of int32 arrays becomes int[][]. A null
            // Items gives object[], because the recursion returns object for null.
            return schema.Items.CompilerType().MakeArrayType();
          }
          catch (TypeLoadException)
          {
            // A TypeLoadException while building the array type falls back to object.
            return result;
          }

        case "file":
          // Swagger's file type maps to the generator's RequestFile.
          return typeof(RequestFile);

        default:
          return result;
      }
    }

    /// <summary>
    /// Format comparison that tolerates a missing format and ignores case.
    /// </summary>
    private static bool FormatEquals(this SwaggerSchemaBase schema, string value) => schema.Format != default(string) && schema.Format.Equals(value, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Starts a fresh builder, so a null or non-array schema yields an empty string.
    /// </summary>
    public static string AsArray(this SwaggerSchema schema, Func<SwaggerSchema, string> getType)
    {
      var builder = new StringBuilder();

      schema.AsArray(builder, getType);

      return builder.ToString();
    }

    public static void AsArray(this SwaggerSchema schema, StringBuilder arrayBuilder, Func<SwaggerSchema, string> getType)
    {
      if (arrayBuilder == default(StringBuilder))
      {
        throw new ArgumentNullException(nameof(arrayBuilder));
      }

      if (schema == default(SwaggerSchema) || !schema.IsArray())
      {
        return;
      }

      // Nested arrays recurse first and each level then appends [], so an array of arrays of
      // strings gives string[][] when getType returns string.
      if (schema.Items != default(SwaggerSchema) && schema.Items.IsArray())
      {
        schema.Items.AsArray(arrayBuilder, getType);
      }
      else
      {
        // getType receives the innermost item schema, which is null if Items is missing.
        arrayBuilder.Append(getType(schema.Items));
      }

      arrayBuilder.Append("[]");
    }

    public static string AsList(this SwaggerSchema schema, Func<SwaggerSchema, string> getType)
    {
      var builder = new StringBuilder();

      schema.AsList(builder, getType);

      return builder.ToString();
    }

    public static void AsList(this SwaggerSchema schema, StringBuilder listBuilder, Func<SwaggerSchema, string> getType)
    {
      if (listBuilder == default(StringBuilder))
      {
        throw new ArgumentNullException(nameof(listBuilder));
      }

      if (schema == default(SwaggerSchema) || !schema.IsArray())
      {
        return;
      }

      // Each array level wraps the inner text in List<...>, so an array of arrays of integers
      // gives List<List<long>> when getType returns long.
      listBuilder.Append("List<");

      if (schema.Items != default(SwaggerSchema) && schema.Items.IsArray())
      {
        schema.Items.AsList(listBuilder, getType);
      }
      else
      {
        listBuilder.Append(getType(schema.Items));
      }

      listBuilder.Append(">");
    }

    public static bool IsReference(this SwaggerSchema schema)
    {
      if (schema == default(SwaggerSchema))
      {
        throw new ArgumentNullException(nameof(schema));
      }

      // Any non-blank Ref counts as a reference.
      return !string.IsNullOrWhiteSpace(schema.Ref);
    }

    /// <summary>
    /// Treats the schema as optional, so value types come back with a ? suffix.
    /// </summary>
    public static string GetReferencedTypeName(this IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchema schema) => nameMap.GetReferencedTypeName(schema, false);
    public static string GetReferencedTypeName(this IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchema schema, bool required)
    {
      if (nameMap == default(IReadOnlyDictionary<SwaggerSchema, string>))
      {
        throw new ArgumentNullException(nameof(nameMap));
      }

      if (schema == default(SwaggerSchema))
      {
        // A missing schema resolves to Object, the CLR name of System.Object.
        return typeof(object).Name;
      }

      if (schema.IsArray())
      {
        // Appends [] to the item's name and passes the required flag through. An optional array of
        // int32 items not in the map gives Int32?[].
        return nameMap.GetReferencedTypeName(schema.Items, required) + "[]";
      }

      if (schema.IsReference())
      {
        // Takes the last segment of the reference path, so #/definitions/Pet gives Pet.
        var typeName = schema.Ref.Split('/').LastOrDefault();

        // Searches the map's values for that name, ignoring case. No match leaves a default pair
        // whose Value is null. A match returns the spelling stored in the map.
        var pair = nameMap.DefaultIfEmpty().FirstOrDefault(m => !string.IsNullOrWhiteSpace(typeName) && m.Value != null && m.Value.Equals(typeName, StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrWhiteSpace(pair.Value))
        {
          // An unresolved reference is a descriptor error, not a fallback to object.
          throw new ServiceDescriptorException(Resources.Exception_SwaggerReferenceNotFound, schema.Ref);
        }

        return pair.Value;
      }

      // A schema found as a key in the map uses its assigned name directly.
      if (nameMap.TryGetValue(schema, out var conventionName))
      {
        return conventionName;
      }

      var serviceSchemaType = schema.CompilerType();
      // Value types get a ? suffix unless required, so an optional boolean gives Boolean? and a
      // required one gives Boolean, while String is never suffixed.
      return required || !serviceSchemaType.IsValueType ? serviceSchemaType.Name : $"{serviceSchemaType.Name}?";
    }

    public static string GetReferencedTypeName(this IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchemaBase schema) => nameMap.GetReferencedTypeName(schema, false);
    /// <summary>
    /// Base-schema overload: it only handles arrays and CLR types, with no reference or map lookup
    /// at this level.
    /// </summary>
    public static string GetReferencedTypeName(this IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchemaBase schema, bool required)
    {
      if (schema == default(SwaggerSchemaBase))
      {
        return typeof(object).Name;
      }

      if (schema.IsArray())
      {
        // Items is cast to SwaggerSchema so the full overload, with reference and map handling,
        // resolves the element type.
        return nameMap.GetReferencedTypeName((SwaggerSchema)schema.Items, required) + "[]";
      }

      var serviceSchemaType = schema.CompilerType();
      return required || !serviceSchemaType.IsValueType ? serviceSchemaType.Name : $"{serviceSchemaType.Name}?";
    }
  }
}
