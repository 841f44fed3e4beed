/*
 * Turns an OData type reference into the .NET type used for it. GetSchemaTypeElement finds the
 * named schema element, unwrapping a collection to its element type. GetResolvedType looks that
 * element's full name up first in EdmMappings and then in the proxy assembly, and converts the
 * result with GetArrayType when the reference is a collection.
 */
using System;
using System.Reflection;
using Microsoft.OData.Edm;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    internal static class IEdmTypeReferenceExtensions
    {
        internal static Type GetResolvedType(this IEdmTypeReference typeReference, Assembly assembly)
        {
            var schemaElement = typeReference.GetSchemaTypeElement();

            Type elementType = null;
            // The element is null when the reference is null or when neither it nor its collection
            // element is a schema element; the result is then null.
            if (!(schemaElement is null))
            {
                if (!EdmMappings.Mappings.TryGetValue(schemaElement.FullName(), out elementType))
                {
                    // Names missing from the primitive table go to the assembly lookup; if that
                    // gives null, the result stays null and no array conversion happens.
                    elementType = schemaElement.GetResolvedTypeFromAssembly(assembly);
                }

                if (elementType != null && typeReference.IsCollection())
                {
                    elementType = elementType.GetArrayType();
                }
            }

            return elementType;
        }

        internal static IEdmSchemaElement GetSchemaTypeElement(this IEdmTypeReference typeReference)
        {
            if (!(typeReference is null))
            {
                var edmType = typeReference.Definition;

                var schemaElement = edmType as IEdmSchemaElement;
                if (schemaElement is null)
                {
                    // A collection type is not itself a schema element, so the name is taken from
                    // its element type's definition instead.
                    if (edmType is IEdmCollectionType collectionType && !(collectionType.ElementType is null))
                    {
                        schemaElement = collectionType.ElementType.Definition as IEdmSchemaElement;
                    }
                }

                return schemaElement;
            }

            return null;
        }
    }
}
