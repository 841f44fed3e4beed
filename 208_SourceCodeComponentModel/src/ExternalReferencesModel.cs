/*
 * Builds a separate model that holds only what a model refers to but does not define. It validates
 * the model against clones of the given base types. It then turns each unresolved type, property
 * or method reference reported by validation into a stub in a new Model. ExternalModelContainer
 * lets the validation manager query the source model directly. AddComplexType and AddMethod create
 * stubs on demand or return one that already exists, so repeated references to the same type or
 * method reuse one stub. MatchNameNamespace decides sameness by name and namespace, ignoring case.
 */
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Services;
using System;
using System.Linq;
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
    public static class ExternalReferencesModel
    {
        /// <summary>
        /// Thin adapter: item lookups go straight to the wrapped model, Dispose does nothing and
        /// GetService supplies no service for any type.
        /// </summary>
        public class ExternalModelContainer : IModelContainer
        {
            public ExternalModelContainer(IModel model)
            {
                this.Model = model;
            }

            public IModel Model { get; private set; }

            public void Dispose()
            {
            }

            public FindItemsResult FindItems(QueryItemOptions options)
            {
                return this.Model.FindItems(options);
            }

            public GetItemResult GetItem(GetItemOptions options)
            {
                return this.Model.GetItem(options);
            }

            public object GetService(Type serviceType)
            {
                return null;
            }
        }

        public static Model Build(IModel model, CachedQueryContext baseTypeContext)
        {
            // Clone all complex types
            var baseTypeCollectionContext = new CachedQueryContext("baseTypes", CacheOptions.EnableCaching);
            // Validation works against copies, so the items of baseTypeContext themselves are
            // never handed to the validation manager.
            baseTypeCollectionContext.Add(baseTypeContext.Select(t => t.CreateClone()), GetOptionFlags.None);

            var valManager = new ValidationManager(new ExternalModelContainer(model), baseTypeCollectionContext, ValidationOptions.Validate);
            // Validate fills ValidationResults, which the loop below reads, so it must run before
            // that loop.
            valManager.Validate((IQueryContext)model);

            var extModel = new Model();
            // Abstract complex types are copied in first, so later lookups on extModel can find
            // their clones.
            extModel.Members.AddRange(model.Members
                .OfType<ComplexType>()
                .Where(ct => ct.Flags.Contains(ComplexTypeFlags.Abstract))
                .Select(ct => ct.CreateClone())
                .OfType<MemberItemBase>());

            // Only results with code 106, 107 or 108 whose source is a member reference become
            // stubs; all other results are ignored.
            foreach (var memberRef in valManager.ValidationResults.Where(compRes => compRes.Code == 106 || compRes.Code == 107 || compRes.Code == 108)
                .Select(valRes => valRes.Source)
                .OfType<MemberRefBase>())
            {
                if (memberRef is TypeRef)
                {
                    TypeRef complexTypeRef = (TypeRef)memberRef;

                    // A type used inside a method reference goes into the set that holds the
                    // method stub, not into the top-level members.
                    if (complexTypeRef.ParentItem is MethodRef)
                    {
                        MethodRef methodRef = (MethodRef)complexTypeRef.ParentItem;
                        var extMethod = AddMethod(methodRef, extModel);
                        var extAbsComplexTypesCollection = extMethod?.ParentItem as ModelItemSet<MemberItemBase>;
                        if (extAbsComplexTypesCollection != null)
                        {
                            // The negated nullable result equals true only when no complex type in
                            // the set matches by name and namespace, so a match skips the add.
                            if (!extAbsComplexTypesCollection.OfType<ComplexType>()?.Any(ct => MatchNameNamespace(complexTypeRef, ct)) == true)
                            {
                                // The add is also skipped when extModel already resolves the
                                // reference to a complex type, such as an abstract type cloned
                                // above.
                                if (!(extModel.GetItem(GetItemOptions.Create(complexTypeRef.CreateClone())).Result is ComplexType))
                                    extAbsComplexTypesCollection.Add(new ComplexType(complexTypeRef.Name, complexTypeRef.Namespace, complexTypeRef.BaseType));
                            }
                        }
                    }
                    else
                    {
                        AddComplexType(complexTypeRef, extModel);
                    }
                }
                else if (memberRef is PropertyRef && memberRef.Target is TypeRef)
                {
                    // Ensures the owning type's stub exists, then adds the property once; a later
                    // reference with the same name and namespace, in any casing, adds nothing.
                    var extComplexType = AddComplexType((TypeRef)memberRef.Target, extModel);
                    PropertyRef propRef = (PropertyRef)memberRef;
                    if (!extComplexType.Members.OfType<Property>().Any(prop => MatchNameNamespace(propRef, prop)))
                        extComplexType.Members.Add(new Property(propRef.Name, propRef.Namespace, propRef.ReturnType, propRef.ModifierAttributes, propRef.Value, false));

                    continue;
                }
                else if (memberRef is MethodRef)
                {
                    AddMethod((MethodRef)memberRef, extModel);
                    continue;
                }
            }

            return extModel;
        }

        /// <summary>
        /// Looks up a clone of the reference; when extModel has no complex type for it, adds a new
        /// one with the reference's name, namespace and base type to the top-level members.
        /// </summary>
        private static ComplexType AddComplexType(TypeRef typeRef, Model extModel)
        {
            var extComplexType = extModel.GetItem(GetItemOptions.Create(typeRef.CreateClone())).Result as ComplexType;
            if (extComplexType == null)
            {
              extComplexType = new ComplexType(typeRef.Name, typeRef.Namespace, typeRef.BaseType);
              extModel.Members.Add(extComplexType);
            }
            return extComplexType;
        }

        /// <summary>
        /// Returns null when the method reference's target is not a TypeRef; otherwise finds or
        /// creates the owning type stub and a method stub inside it, created with a null last
        /// argument.
        /// </summary>
        private static Method AddMethod(MethodRef methodRef, Model extModel)
        {
            Method extMethod = null;
            TypeRef complexTypeRef = methodRef.Target as TypeRef;
            if (complexTypeRef != null)
            {
                var extComplexType = AddComplexType(complexTypeRef, extModel);
                extMethod = extComplexType.Members.OfType<Method>().FirstOrDefault(m => MatchNameNamespace(methodRef, m));
                if (extMethod == null)
                {
                    extMethod = new Method(methodRef.Name, methodRef.Namespace, methodRef.ReturnType, null);
                    extComplexType.Members.Add(extMethod);
                }
            }
            return extMethod;
        }

        /// <summary>
        /// Ordinal and case-insensitive on both parts, so Order in ns matches ORDER in NS;
        /// expected's Name and Namespace must be non-null or Equals throws.
        /// </summary>
        private static bool MatchNameNamespace(ITypedItem expected, ITypedItem actual)
        {
            return expected.Name.Equals(actual.Name, StringComparison.OrdinalIgnoreCase)
                && expected.Namespace.Equals(actual.Namespace, StringComparison.OrdinalIgnoreCase);
        }
    }
}
