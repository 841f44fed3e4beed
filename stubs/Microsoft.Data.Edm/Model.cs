// Stand-in for the OData v3 entity data model library (see Microsoft.Data.Edm.csproj): the model's
// interfaces and the extension methods the callers use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Data.Edm
{
    public enum EdmTypeKind
    {
        None,
        Primitive,
        Entity,
        Complex,
        Row,
        Collection,
        EntityReference,
        Enum
    }

    public enum EdmSchemaElementKind
    {
        None,
        TypeDefinition,
        Function,
        ValueTerm,
        EntityContainer
    }

    /// <summary>
    /// This stub's enum lacks the spatial kinds (Geography, Geometry and their subtypes) that the
    /// library's enum has. The reader here therefore gives such Edm types the kind None.
    /// </summary>
    public enum EdmPrimitiveTypeKind
    {
        None,
        Binary,
        Boolean,
        Byte,
        DateTime,
        DateTimeOffset,
        Decimal,
        Double,
        Guid,
        Int16,
        Int32,
        Int64,
        SByte,
        Single,
        String,
        Stream,
        Time
    }

    public enum EdmMultiplicity
    {
        Unknown,
        ZeroOrOne,
        One,
        Many
    }

    public enum EdmFunctionParameterMode
    {
        None,
        In,
        Out,
        InOut
    }

    public interface IEdmElement
    {
    }

    public interface IEdmNamedElement : IEdmElement
    {
        string Name { get; }
    }

    public interface IEdmSchemaElement : IEdmNamedElement
    {
        EdmSchemaElementKind SchemaElementKind { get; }
        string Namespace { get; }
    }

    public interface IEdmType : IEdmElement
    {
        EdmTypeKind TypeKind { get; }
    }

    public interface IEdmSchemaType : IEdmSchemaElement, IEdmType
    {
    }

    public interface IEdmPrimitiveType : IEdmSchemaType
    {
        EdmPrimitiveTypeKind PrimitiveKind { get; }
    }

    public interface IEdmTypeReference : IEdmElement
    {
        IEdmType Definition { get; }
        bool IsNullable { get; }
    }

    public interface IEdmCollectionType : IEdmType
    {
        IEdmTypeReference ElementType { get; }
    }

    public interface IEdmProperty : IEdmNamedElement
    {
        IEdmTypeReference Type { get; }
        IEdmStructuredType DeclaringType { get; }
    }

    public interface IEdmStructuralProperty : IEdmProperty
    {
    }

    public interface IEdmNavigationProperty : IEdmProperty
    {
    }

    public interface IEdmStructuredType : IEdmType
    {
        bool IsAbstract { get; }
        IEdmStructuredType BaseType { get; }
        IEnumerable<IEdmProperty> DeclaredProperties { get; }
    }

    public interface IEdmEntityType : IEdmStructuredType, IEdmSchemaType
    {
        IEnumerable<IEdmStructuralProperty> DeclaredKey { get; }
    }

    public interface IEdmComplexType : IEdmStructuredType, IEdmSchemaType
    {
    }

    public interface IEdmEnumMember : IEdmNamedElement
    {
        long Value { get; }
    }

    public interface IEdmEnumType : IEdmSchemaType
    {
        IEdmPrimitiveType UnderlyingType { get; }
        bool IsFlags { get; }
        IEnumerable<IEdmEnumMember> Members { get; }
    }

    public interface IEdmEntityContainerElement : IEdmNamedElement
    {
        IEdmEntityContainer Container { get; }
    }

    public interface IEdmEntitySet : IEdmEntityContainerElement
    {
        IEdmEntityType ElementType { get; }
    }

    public interface IEdmFunctionParameter : IEdmNamedElement
    {
        IEdmTypeReference Type { get; }
        EdmFunctionParameterMode Mode { get; }
    }

    public interface IEdmFunctionImport : IEdmEntityContainerElement
    {
        IEdmTypeReference ReturnType { get; }
        IEnumerable<IEdmFunctionParameter> Parameters { get; }
        bool IsBindable { get; }
        bool IsSideEffecting { get; }
        bool IsComposable { get; }
    }

    public interface IEdmEntityContainer : IEdmSchemaElement
    {
        IEnumerable<IEdmEntityContainerElement> Elements { get; }
    }

    public interface IEdmModel : IEdmElement
    {
        IEnumerable<IEdmSchemaElement> SchemaElements { get; }
        IEnumerable<IEdmModel> ReferencedModels { get; }
        IEdmSchemaType FindDeclaredType(string qualifiedName);
        IEdmEntityContainer FindDeclaredEntityContainer(string name);
    }

    public static class EdmExtensionMethods
    {
        public static string FullName(this IEdmSchemaElement element)
        {
            return (element.Namespace ?? string.Empty) + "." + (element.Name ?? string.Empty);
        }

        /// <summary>
        /// The schema elements of the model and of the models it references.
        /// </summary>
        public static IEnumerable<IEdmSchemaElement> SchemaElementsAcrossModels(this IEdmModel model)
        {
            return model.SchemaElements.Concat(model.ReferencedModels.SelectMany(m => m.SchemaElements));
        }

        public static IEnumerable<IEdmEntityContainer> EntityContainers(this IEdmModel model)
        {
            return model.SchemaElementsAcrossModels().OfType<IEdmEntityContainer>();
        }

        public static IEnumerable<IEdmEntitySet> EntitySets(this IEdmEntityContainer container)
        {
            return container.Elements.OfType<IEdmEntitySet>();
        }

        public static IEnumerable<IEdmFunctionImport> FunctionImports(this IEdmEntityContainer container)
        {
            return container.Elements.OfType<IEdmFunctionImport>();
        }

        public static IEnumerable<IEdmStructuralProperty> Key(this IEdmEntityType type)
        {
            for (IEdmEntityType current = type; current != null; current = current.BaseType as IEdmEntityType)
                if (current.DeclaredKey != null && current.DeclaredKey.Any())
                    return current.DeclaredKey;
            return Enumerable.Empty<IEdmStructuralProperty>();
        }

        public static bool IsCollection(this IEdmTypeReference type)
        {
            return type != null && type.Definition is IEdmCollectionType;
        }

        public static bool IsPrimitive(this IEdmTypeReference type)
        {
            return type != null && type.Definition is IEdmPrimitiveType;
        }

        /// <summary>
        /// An annotation of an element: in this model, an attribute of a foreign namespace that
        /// the element carried in the metadata.
        /// </summary>
        public static T GetAnnotationValue<T>(this IEdmModel model, IEdmElement element, string namespaceName, string localName) where T : class
        {
            // In this stub, only a model built by this stub's reader carries annotations, and any
            // other model gives null. The library reads annotations from any model through that
            // model's annotation manager.
            var annotated = model as Csdl.CsdlModel;
            return annotated == null ? null : annotated.Annotation(element, namespaceName, localName) as T;
        }
    }
}
