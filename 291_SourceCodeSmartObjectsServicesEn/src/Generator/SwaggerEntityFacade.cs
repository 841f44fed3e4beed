/*
 * Builds the description of one generated entity class from one entry of a schema-to-name map: its
 * class name, display name and the typed properties the entity template renders. Properties come
 * from the schema itself and, when it uses allOf with a reference, from the referenced schemas.
 * ResolveReferencedProperties finds those schemas recursively by name through the same map.
 * GetEntityType turns each property schema into a C# type name, and IsKnownEntityType lets callers
 * test whether a type name, after trimming array brackets, is one of the mapped classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    class SwaggerEntityFacade : EntityFacade
    {
        /// <summary>
        /// Searched by value in IsKnownEntityType; the constructor always replaces this empty
        /// default.
        /// </summary>
        private readonly IReadOnlyDictionary<SwaggerSchema, string> _nameMap = new Dictionary<SwaggerSchema, string>();

        public SwaggerEntityFacade(IReadOnlyDictionary<SwaggerSchema, string> nameMap, int mapIndex)
        {
            // An empty map is also rejected with ArgumentNullException, since there would be no
            // entry to describe.
            if (nameMap == null || nameMap.Count <= 0)
            {
                throw new ArgumentNullException(nameof(nameMap));
            }

            // Valid indexes run from 0 to Count - 1; with 3 entries, index 3 throws.
            if (mapIndex < 0 || mapIndex > nameMap.Count - 1)
            {
                throw new IndexOutOfRangeException(Resources.Exception_NameMapIndexOutOfRange);
            }
            
            _nameMap = nameMap;

            // The entry is picked by its position in the map's enumeration order.
            var kvp = nameMap.ElementAt(mapIndex);
            var schema = kvp.Key;

            // A blank mapped name falls back to a hashed name built from the schema's text;
            // otherwise the mapped name is capitalized.
            ClassName = string.IsNullOrWhiteSpace(kvp.Value) ? TypeNameGenerator.GenerateMd5Name(schema.ToString()) : kvp.Value.Capitalize();
            // The x-k2-displayName extension, when present, is used as the display name instead of
            // the class name.
            DisplayName = schema.Extensions.TryGetValue("x-k2-displayName", out var displayName) ? displayName : ClassName;

            // Collect properties including inherited ones via allOf
            var propertiesToGenerate = new Dictionary<string, SwaggerSchema>();
            var requiredProperties = new List<string>();

            // If this schema has allOf with a $ref, resolve the base schema properties first
            if (schema != null && schema.AllOf != null && !string.IsNullOrWhiteSpace(schema.Ref))
            {
                // Base properties and required names are gathered first, and the fresh visited set
                // guards against reference cycles for this one entity.
                ResolveReferencedProperties(nameMap, schema.Ref, propertiesToGenerate, requiredProperties, new HashSet<string>());
            }

            // Add properties defined on the current schema (overrides base if same name)
            if (schema != null && schema.Properties != null)
            {
                foreach (var prop in schema.Properties)
                {
                    if (!propertiesToGenerate.ContainsKey(prop.Key))
                    {
                        propertiesToGenerate.Add(prop.Key, prop.Value);
                    }
                }

                if (schema.RequiredProperties != null)
                {
                    foreach (var req in schema.RequiredProperties)
                    {
                        // Required names are kept unique, so a name listed by both a base and this
                        // schema appears once.
                        if (!requiredProperties.Contains(req))
                        {
                            requiredProperties.Add(req);
                        }
                    }
                }
            }

            // With no properties at all, the constructor returns without assigning Properties.
            if (schema == null || !propertiesToGenerate.Any())
            {
                return;
            }

            Properties = new List<EntityProperty>(propertiesToGenerate.Count);

            foreach (var kp in propertiesToGenerate)
            {
                // Requiredness comes from the merged list, so a property that a base schema lists
                // as required is required here too.
                var required = requiredProperties.Contains(kp.Key);
                var valueSchema = kp.Value;
                var type = valueSchema == null ? typeof(object) : valueSchema.CompilerType();
                var isValueType = type != null && type.IsValueType && type != typeof(string);

                // Optional properties ask GetEntityType for a nullable name: for an unreferenced
                // schema that is not in the name map and whose CompilerType is int, the type name
                // is "Int32?" and IsNullableValueType is true, while a required one gives "Int32".
                var eP = new EntityProperty
                {
                    Name = kp.Key.ToSafeName().Capitalize(),
                    JsonName = kp.Key,
                    TypeName = GetEntityType(nameMap, valueSchema, !required),
                    IsRequired = required,
                    IsValueType = isValueType,
                    IsNullableValueType = !required && isValueType
                };

                Properties.Add(eP);
            }

        }

        private static void ResolveReferencedProperties(IReadOnlyDictionary<SwaggerSchema, string> nameMap, string schemaRef, Dictionary<string, SwaggerSchema> properties, List<string> required, HashSet<string> visited)
        {
            if (string.IsNullOrWhiteSpace(schemaRef))
            {
                return;
            }

            // A reference such as "#/definitions/Pet" yields its last segment, capitalized, as the
            // entity name to look up.
            var referencedEntityName = schemaRef.Split('/').LastOrDefault()?.Capitalize();
            if (string.IsNullOrWhiteSpace(referencedEntityName))
            {
                return;
            }

            // Each name is resolved at most once per entity, so schemas that reference each other
            // end the recursion instead of looping.
            if (visited.Contains(referencedEntityName))
            {
                return;
            }

            visited.Add(referencedEntityName);

            // Find the schema in the name map by entity name
            var referenced = nameMap.FirstOrDefault(kvp => kvp.Value == referencedEntityName);
            var refSchema = referenced.Key;
            if (refSchema == null)
            {
                throw new ServiceDescriptorException($"Referenced schema '{referencedEntityName}' is not defined in the specification.", null);
            }

            // If the referenced schema itself contains allOf refs, resolve those first
            if (refSchema.AllOf != null && !string.IsNullOrWhiteSpace(refSchema.Ref))
            {
                // Chained allOf references are resolved deepest first, before this schema's own
                // properties are merged.
                ResolveReferencedProperties(nameMap, refSchema.Ref, properties, required, visited);
            }

            // Add referenced schema properties (do not overwrite if already added from nearest parent)
            if (refSchema.Properties != null)
            {
                foreach (var prop in refSchema.Properties)
                {
                    if (!properties.ContainsKey(prop.Key))
                    {
                        properties.Add(prop.Key, prop.Value);
                    }
                }
            }

            if (refSchema.RequiredProperties != null)
            {
                foreach (var req in refSchema.RequiredProperties)
                {
                    if (!required.Contains(req))
                    {
                        required.Add(req);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates to "Object", the name used whenever a schema gives no usable type.
        /// </summary>
        private static readonly string _defaultType = typeof(object).Name;

        public override bool IsKnownEntityType(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || _nameMap.Values == null)
            {
                return false;
            }

            // Compares the trimmed name exactly, and case-sensitively, against the map's values.
            var typeName = TypeNameGenerator.TrimArrayBrackets(name);
            return !string.IsNullOrWhiteSpace(typeName) && _nameMap.Values.Contains(typeName);
        }

        static string GetEntityType(IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchema schema)
        {
            return GetEntityType(nameMap, schema, false);
        }

        static string GetEntityType(IReadOnlyDictionary<SwaggerSchema, string> nameMap, SwaggerSchema schema, bool nullable)
        {
            if (schema == null)
                return _defaultType;

            // Arrays append "[]" to their item type, always resolved in non-nullable form, so an
            // array of arrays whose items reference Pet becomes "Pet[][]".
            if (schema.IsArray())
                return GetEntityType(nameMap, schema.Items) + "[]";

            if (string.IsNullOrWhiteSpace(schema.Ref))
            {
                // An object schema with no properties has no class of its own and maps to
                // "Object".
                if (schema.IsObject() && (schema.Properties == null || !schema.Properties.Any()))
                    return typeof(object).Name;

                // An inline schema that has its own map entry uses that class name.
                if (nameMap.TryGetValue(schema, out var name))
                    return name.Capitalize();

                var propType = schema.CompilerType();
                // Only value types get the nullable suffix; string keeps its plain name.
                if (nullable && propType.IsValueType && propType != typeof(string))
                    return propType.Name + "?";

                return propType.Name;
            }

            // A reference that names no mapped class falls back to "Object" rather than throwing
            // as ResolveReferencedProperties does.
            var refName = schema.Ref.Split('/').LastOrDefault()?.Capitalize();
            if (refName != null && nameMap.Values.Contains(refName))
                return refName;

            return _defaultType;
        }
    }
}
