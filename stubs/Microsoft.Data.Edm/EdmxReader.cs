// Stand-in for the OData v3 entity data model library (see Microsoft.Data.Edm.csproj): reads a
// v3 metadata document (EDMX) into the model.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Data.Edm.Csdl
{
    public static class EdmxReader
    {
        /// <summary>
        /// Reads every schema of the document's data services: first the types and associations,
        /// then their properties, base types and navigation properties, then the containers.
        /// </summary>
        public static IEdmModel Parse(XmlReader reader)
        {
            var document = XDocument.Load(reader);
            var model = new CsdlModel();
            // This stub reads every element named Schema anywhere in the document, whatever its
            // namespace and whether or not Edmx and DataServices elements enclose it. The
            // library's reader checks that envelope and its version, and it rejects a document
            // that lacks them.
            var schemas = document.Descendants().Where(e => e.Name.LocalName == "Schema").ToList();
            if (schemas.Count == 0)
                throw new XmlException("The metadata document has no schema.");
            var aliases = new Dictionary<string, string>();
            foreach (var schema in schemas)
                if (schema.Attribute("Alias") != null)
                    aliases[(string)schema.Attribute("Alias")] = (string)schema.Attribute("Namespace");
            model.Aliases = aliases;

            var pending = new List<Tuple<XElement, CsdlStructuredType>>();
            var associations = new Dictionary<string, XElement>();
            foreach (var schema in schemas)
            {
                var ns = (string)schema.Attribute("Namespace");
                foreach (var element in schema.Elements())
                {
                    // This stub reads only entity, complex and enum types and associations. It
                    // skips other schema elements such as Function, ValueTerm, Using and
                    // Annotations, which the library's reader builds into the model.
                    switch (element.Name.LocalName)
                    {
                        case "EntityType":
                        case "ComplexType":
                            var type = element.Name.LocalName == "EntityType" ? (CsdlStructuredType)new CsdlEntityType(ns, (string)element.Attribute("Name")) : new CsdlComplexType(ns, (string)element.Attribute("Name"));
                            type.IsAbstract = (bool?)element.Attribute("Abstract") ?? false;
                            model.Add(type);
                            pending.Add(Tuple.Create(element, type));
                            foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace != XNamespace.None && a.Name.Namespace != XNamespace.Xmlns))
                                model.Annotate(type, attribute);
                            break;
                        case "EnumType":
                            var enumType = new CsdlEnumType(ns, (string)element.Attribute("Name"))
                            {
                                IsFlags = (bool?)element.Attribute("IsFlags") ?? false,
                                UnderlyingType = (IEdmPrimitiveType)model.Primitive((string)element.Attribute("UnderlyingType") ?? "Edm.Int32")
                            };
                            long next = 0;
                            foreach (var member in element.Elements().Where(e => e.Name.LocalName == "Member"))
                            {
                                next = (long?)member.Attribute("Value") ?? next;
                                enumType.MemberList.Add(new CsdlEnumMember((string)member.Attribute("Name"), next++));
                            }
                            model.Add(enumType);
                            break;
                        case "Association":
                            associations[ns + "." + (string)element.Attribute("Name")] = element;
                            break;
                    }
                }
            }

            foreach (var item in pending)
            {
                var element = item.Item1;
                var type = item.Item2;
                var baseName = (string)element.Attribute("BaseType");
                if (baseName != null)
                    type.BaseType = (IEdmStructuredType)model.FindDeclaredType(model.Unalias(baseName)) ?? throw new XmlException("The base type '" + baseName + "' is not declared.");
                foreach (var property in element.Elements().Where(e => e.Name.LocalName == "Property"))
                    type.Properties.Add(new CsdlStructuralProperty((string)property.Attribute("Name"), model.Reference((string)property.Attribute("Type"), (bool?)property.Attribute("Nullable") ?? true), type));
                foreach (var navigation in element.Elements().Where(e => e.Name.LocalName == "NavigationProperty"))
                    type.Properties.Add(new CsdlNavigationProperty((string)navigation.Attribute("Name"), model.NavigationTarget(navigation, associations), type));
                var entity = type as CsdlEntityType;
                var key = element.Elements().FirstOrDefault(e => e.Name.LocalName == "Key");
                if (entity != null && key != null)
                    entity.KeyNames.AddRange(key.Elements().Select(r => (string)r.Attribute("Name")));
            }

            foreach (var schema in schemas)
            {
                var ns = (string)schema.Attribute("Namespace");
                foreach (var element in schema.Elements().Where(e => e.Name.LocalName == "EntityContainer"))
                {
                    var container = new CsdlEntityContainer(ns, (string)element.Attribute("Name"));
                    foreach (var attribute in element.Attributes().Where(a => a.Name.Namespace != XNamespace.None && a.Name.Namespace != XNamespace.Xmlns))
                        model.Annotate(container, attribute);
                    foreach (var set in element.Elements().Where(e => e.Name.LocalName == "EntitySet"))
                    {
                        var setType = model.FindDeclaredType(model.Unalias((string)set.Attribute("EntityType"))) as IEdmEntityType;
                        container.ElementList.Add(new CsdlEntitySet(container, (string)set.Attribute("Name"), setType ?? throw new XmlException("The entity set '" + (string)set.Attribute("Name") + "' names no entity type.")));
                    }
                    foreach (var import in element.Elements().Where(e => e.Name.LocalName == "FunctionImport"))
                    {
                        var returnType = (string)import.Attribute("ReturnType");
                        var function = new CsdlFunctionImport(container, (string)import.Attribute("Name"))
                        {
                            ReturnType = returnType == null ? null : model.Reference(returnType, true),
                            IsBindable = (bool?)import.Attribute("IsBindable") ?? false,
                            IsSideEffecting = (bool?)import.Attribute("IsSideEffecting") ?? true,
                            IsComposable = (bool?)import.Attribute("IsComposable") ?? false
                        };
                        foreach (var parameter in import.Elements().Where(e => e.Name.LocalName == "Parameter"))
                        {
                            EdmFunctionParameterMode mode;
                            Enum.TryParse((string)parameter.Attribute("Mode") ?? "In", out mode);
                            function.ParameterList.Add(new CsdlFunctionParameter((string)parameter.Attribute("Name"), model.Reference((string)parameter.Attribute("Type"), (bool?)parameter.Attribute("Nullable") ?? true), mode));
                        }
                        foreach (var attribute in import.Attributes().Where(a => a.Name.Namespace != XNamespace.None && a.Name.Namespace != XNamespace.Xmlns))
                            model.Annotate(function, attribute);
                        container.ElementList.Add(function);
                    }
                    model.Add(container);
                }
            }
            return model;
        }
    }

    internal sealed class CsdlModel : IEdmModel
    {
        private readonly List<IEdmSchemaElement> _elements = new List<IEdmSchemaElement>();
        private readonly Dictionary<string, IEdmSchemaType> _types = new Dictionary<string, IEdmSchemaType>(StringComparer.Ordinal);
        private readonly Dictionary<string, IEdmPrimitiveType> _primitives = new Dictionary<string, IEdmPrimitiveType>(StringComparer.Ordinal);
        private readonly Dictionary<Tuple<IEdmElement, string, string>, object> _annotations = new Dictionary<Tuple<IEdmElement, string, string>, object>();

        internal Dictionary<string, string> Aliases { get; set; }
        public IEnumerable<IEdmSchemaElement> SchemaElements { get { return _elements; } }
        /// <summary>
        /// This stub's model references no other model, so SchemaElementsAcrossModels returns only
        /// this model's elements. The library's models also reference its core model of Edm types.
        /// </summary>
        public IEnumerable<IEdmModel> ReferencedModels { get { return Enumerable.Empty<IEdmModel>(); } }

        public IEdmSchemaType FindDeclaredType(string qualifiedName)
        {
            IEdmSchemaType type;
            return qualifiedName != null && _types.TryGetValue(qualifiedName, out type) ? type : null;
        }

        public IEdmEntityContainer FindDeclaredEntityContainer(string name)
        {
            return _elements.OfType<IEdmEntityContainer>().FirstOrDefault(c => c.Name == name || c.FullName() == name);
        }

        internal void Add(IEdmSchemaElement element)
        {
            _elements.Add(element);
            if (element is IEdmSchemaType)
                _types[element.FullName()] = (IEdmSchemaType)element;
        }

        internal void Annotate(IEdmElement element, XAttribute attribute)
        {
            _annotations[Tuple.Create(element, attribute.Name.NamespaceName, attribute.Name.LocalName)] = attribute.Value;
        }

        internal object Annotation(IEdmElement element, string namespaceName, string localName)
        {
            object value;
            return _annotations.TryGetValue(Tuple.Create(element, namespaceName, localName), out value) ? value : null;
        }

        internal string Unalias(string name)
        {
            int dot = name.LastIndexOf('.');
            string ns;
            return dot > 0 && Aliases.TryGetValue(name.Substring(0, dot), out ns) ? ns + name.Substring(dot) : name;
        }

        internal IEdmType Primitive(string name)
        {
            IEdmPrimitiveType primitive;
            if (!_primitives.TryGetValue(name, out primitive))
            {
                EdmPrimitiveTypeKind kind;
                Enum.TryParse(name.Substring(4), out kind);
                _primitives[name] = primitive = new CsdlPrimitiveType(name.Substring(4), kind);
            }
            return primitive;
        }

        /// <summary>
        /// A type named in the metadata: an Edm primitive, a declared type or a collection of one.
        /// </summary>
        internal IEdmTypeReference Reference(string name, bool nullable)
        {
            if (string.IsNullOrEmpty(name))
                throw new XmlException("A property or parameter has no type.");
            if (name.StartsWith("Collection(", StringComparison.Ordinal) && name.EndsWith(")", StringComparison.Ordinal))
                return new CsdlTypeReference(new CsdlCollectionType(Reference(name.Substring(11, name.Length - 12), true)), nullable);
            if (name.StartsWith("Edm.", StringComparison.Ordinal))
                return new CsdlTypeReference(Primitive(name), nullable);
            var type = FindDeclaredType(Unalias(name));
            if (type == null)
                throw new XmlException("The type '" + name + "' is not declared.");
            return new CsdlTypeReference(type, nullable);
        }

        /// <summary>
        /// The type of a navigation property: the entity type at its association's other end, a
        /// collection of it when that end is many.
        /// </summary>
        internal IEdmTypeReference NavigationTarget(XElement navigation, Dictionary<string, XElement> associations)
        {
            XElement association;
            if (!associations.TryGetValue(Unalias((string)navigation.Attribute("Relationship")), out association))
                throw new XmlException("The association '" + (string)navigation.Attribute("Relationship") + "' is not declared.");
            var end = association.Elements().FirstOrDefault(e => e.Name.LocalName == "End" && (string)e.Attribute("Role") == (string)navigation.Attribute("ToRole"));
            if (end == null)
                throw new XmlException("The association '" + (string)association.Attribute("Name") + "' has no end '" + (string)navigation.Attribute("ToRole") + "'.");
            var target = Reference((string)end.Attribute("Type"), (string)end.Attribute("Multiplicity") != "1");
            return (string)end.Attribute("Multiplicity") == "*" ? new CsdlTypeReference(new CsdlCollectionType(target), false) : target;
        }
    }

    internal abstract class CsdlSchemaElement : IEdmSchemaElement
    {
        protected CsdlSchemaElement(string ns, string name)
        {
            Namespace = ns;
            Name = name;
        }

        public string Name { get; private set; }
        public string Namespace { get; private set; }
        public virtual EdmSchemaElementKind SchemaElementKind { get { return EdmSchemaElementKind.TypeDefinition; } }
    }

    internal sealed class CsdlPrimitiveType : CsdlSchemaElement, IEdmPrimitiveType
    {
        internal CsdlPrimitiveType(string name, EdmPrimitiveTypeKind kind) : base("Edm", name)
        {
            PrimitiveKind = kind;
        }

        public EdmPrimitiveTypeKind PrimitiveKind { get; private set; }
        public EdmTypeKind TypeKind { get { return EdmTypeKind.Primitive; } }
    }

    internal abstract class CsdlStructuredType : CsdlSchemaElement, IEdmStructuredType, IEdmSchemaType
    {
        protected CsdlStructuredType(string ns, string name) : base(ns, name)
        {
        }

        public bool IsAbstract { get; set; }
        public IEdmStructuredType BaseType { get; set; }
        internal List<IEdmProperty> Properties { get; } = new List<IEdmProperty>();
        public IEnumerable<IEdmProperty> DeclaredProperties { get { return Properties; } }
        public abstract EdmTypeKind TypeKind { get; }
    }

    internal sealed class CsdlEntityType : CsdlStructuredType, IEdmEntityType
    {
        internal CsdlEntityType(string ns, string name) : base(ns, name)
        {
        }

        internal List<string> KeyNames { get; } = new List<string>();
        public override EdmTypeKind TypeKind { get { return EdmTypeKind.Entity; } }
        public IEnumerable<IEdmStructuralProperty> DeclaredKey { get { return KeyNames.Select(k => Properties.OfType<IEdmStructuralProperty>().First(p => p.Name == k)); } }
    }

    internal sealed class CsdlComplexType : CsdlStructuredType, IEdmComplexType
    {
        internal CsdlComplexType(string ns, string name) : base(ns, name)
        {
        }

        public override EdmTypeKind TypeKind { get { return EdmTypeKind.Complex; } }
    }

    internal sealed class CsdlEnumMember : IEdmEnumMember
    {
        internal CsdlEnumMember(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public long Value { get; private set; }
    }

    internal sealed class CsdlEnumType : CsdlSchemaElement, IEdmEnumType
    {
        internal CsdlEnumType(string ns, string name) : base(ns, name)
        {
        }

        public IEdmPrimitiveType UnderlyingType { get; set; }
        public bool IsFlags { get; set; }
        internal List<IEdmEnumMember> MemberList { get; } = new List<IEdmEnumMember>();
        public IEnumerable<IEdmEnumMember> Members { get { return MemberList; } }
        public EdmTypeKind TypeKind { get { return EdmTypeKind.Enum; } }
    }

    internal sealed class CsdlCollectionType : IEdmCollectionType
    {
        internal CsdlCollectionType(IEdmTypeReference elementType)
        {
            ElementType = elementType;
        }

        public IEdmTypeReference ElementType { get; private set; }
        public EdmTypeKind TypeKind { get { return EdmTypeKind.Collection; } }
    }

    internal sealed class CsdlTypeReference : IEdmTypeReference
    {
        internal CsdlTypeReference(IEdmType definition, bool nullable)
        {
            Definition = definition;
            IsNullable = nullable;
        }

        public IEdmType Definition { get; private set; }
        public bool IsNullable { get; private set; }
    }

    internal abstract class CsdlProperty : IEdmProperty
    {
        protected CsdlProperty(string name, IEdmTypeReference type, IEdmStructuredType declaringType)
        {
            Name = name;
            Type = type;
            DeclaringType = declaringType;
        }

        public string Name { get; private set; }
        public IEdmTypeReference Type { get; private set; }
        public IEdmStructuredType DeclaringType { get; private set; }
    }

    internal sealed class CsdlStructuralProperty : CsdlProperty, IEdmStructuralProperty
    {
        internal CsdlStructuralProperty(string name, IEdmTypeReference type, IEdmStructuredType declaringType) : base(name, type, declaringType)
        {
        }
    }

    internal sealed class CsdlNavigationProperty : CsdlProperty, IEdmNavigationProperty
    {
        internal CsdlNavigationProperty(string name, IEdmTypeReference type, IEdmStructuredType declaringType) : base(name, type, declaringType)
        {
        }
    }

    internal sealed class CsdlEntityContainer : CsdlSchemaElement, IEdmEntityContainer
    {
        internal CsdlEntityContainer(string ns, string name) : base(ns, name)
        {
        }

        internal List<IEdmEntityContainerElement> ElementList { get; } = new List<IEdmEntityContainerElement>();
        public IEnumerable<IEdmEntityContainerElement> Elements { get { return ElementList; } }
        public override EdmSchemaElementKind SchemaElementKind { get { return EdmSchemaElementKind.EntityContainer; } }
    }

    internal sealed class CsdlEntitySet : IEdmEntitySet
    {
        internal CsdlEntitySet(IEdmEntityContainer container, string name, IEdmEntityType elementType)
        {
            Container = container;
            Name = name;
            ElementType = elementType;
        }

        public IEdmEntityContainer Container { get; private set; }
        public string Name { get; private set; }
        public IEdmEntityType ElementType { get; private set; }
    }

    internal sealed class CsdlFunctionParameter : IEdmFunctionParameter
    {
        internal CsdlFunctionParameter(string name, IEdmTypeReference type, EdmFunctionParameterMode mode)
        {
            Name = name;
            Type = type;
            Mode = mode;
        }

        public string Name { get; private set; }
        public IEdmTypeReference Type { get; private set; }
        public EdmFunctionParameterMode Mode { get; private set; }
    }

    internal sealed class CsdlFunctionImport : IEdmFunctionImport
    {
        internal CsdlFunctionImport(IEdmEntityContainer container, string name)
        {
            Container = container;
            Name = name;
        }

        public IEdmEntityContainer Container { get; private set; }
        public string Name { get; private set; }
        public IEdmTypeReference ReturnType { get; set; }
        internal List<IEdmFunctionParameter> ParameterList { get; } = new List<IEdmFunctionParameter>();
        public IEnumerable<IEdmFunctionParameter> Parameters { get { return ParameterList; } }
        public bool IsBindable { get; set; }
        public bool IsSideEffecting { get; set; }
        public bool IsComposable { get; set; }
    }
}
