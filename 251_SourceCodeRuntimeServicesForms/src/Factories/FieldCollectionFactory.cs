/*
 * Two composition-exported factories handle form fields. The collection factory forwards each
 * Field to the imported field factory. When IncludeVariables is set, the field factory adds a
 * ComplexType named after the field under a "Fields" type nested inside its source's ComplexType.
 * When IncludeReferences is set and the source is a SmartObject, it also adds a reference to the
 * matching SmartObject property. ApplyChanges looks that property up by value in the root's
 * References and copies the found name and display name back onto the field.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using Constants = SourceCode.Runtime.Services.Forms.Constants;
    using Property = SourceCode.ComponentModel.Property;
    using DataType = SourceCode.ComponentModel.DataType;
    using SourceCode.Forms.Authoring;

    [Export(typeof(IFieldCollectionFactory))]
    public class FieldCollectionFactory : BaseFactory<FieldCollection>, IFieldCollectionFactory
    {
        /// <summary>
        /// Supplied by composition and used for every field in both directions; set to null by
        /// Dispose.
        /// </summary>
        [Import]
        private IFieldFactory _fieldFactory;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldCollectionFactory"/> class
        /// </summary>
        public FieldCollectionFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(FieldCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // itemResult is checked before the null-instance return; options is validated only by
            // the field factory, once a non-null field reaches it.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance == null) { return; }

            foreach (Field member in instance.EnumerateSafely())
            {
                this._fieldFactory.Generate(member, options, ref itemResult);
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, FieldCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // rootComplexType is not checked here; the field factory rejects a null root at the
            // first non-null field.
            if (instance == null) { return; }

            foreach (Field member in instance.EnumerateSafely())
            {
                this._fieldFactory.ApplyChanges(rootComplexType, member);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this._fieldFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }

    [Export(typeof(IFieldFactory))]
    public class FieldFactory : BaseFactory<Field>, IFieldFactory
    {
        [Import]
        private IFormsFindReference _findReference;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldFactory"/> class
        /// </summary>
        public FieldFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(Field instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (options == null) { throw new ArgumentNullException(nameof(options)); }
            // Both arguments are required even for a null field; options is checked first, so it
            // is reported when both are null.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance == null) { return; }
            // A field with no source produces nothing in either direction, because both the
            // variable placement and the reference lookup need the source.
            if (instance.Source == null) { return; }

            if (options.Contains(GetOptionFlags.IncludeVariables))
            {
                //Display metadata of field as well
                var parentComplex = itemResult.Result<ComplexType>().GetComplexType(instance.Source).GetNestedComplexType("Fields", true, MemberScope.Static);
                // The "Fields" type is static-scoped and nested under the ComplexType for the
                // field's source, and the field's type is named by its Name.
                var member = new ComplexType(instance.Name, parentComplex.CreateChildNamespace(), Constants.BaseTypes.FieldBaseType);

                if (options.Contains(GetOptionFlags.IncludeMetadata))
                {
                    // The field Guid is read-only, unlike the read-write Guid that the state
                    // factory emits.
                    member.AddMember(new Property("Guid", member.CreateChildNamespace(), new TypeRef(DataType.Guid), AssignableModifiers.ReadOnly, new ValueRef(instance.Guid), true));
                }

                parentComplex.AddMember(member);
            }

#pragma warning disable 618
            // Only SmartObject sources get references, and their SourceID must be GUID text, or
            // Guid.Parse throws FormatException.
            if (options.Contains(GetOptionFlags.IncludeReferences) && instance.Source.SourceType == ViewSourceType.SmartObject)
            {
                var smartObjectRef = this._findReference.FindReferenceSmartObject(Guid.Parse(instance.Source.SourceID), options, FindOptionFlags.ConstructDummyIfNotFound);
                if (smartObjectRef != null)
                {
                    // The SmartObject reference's parent TypeRef is the container in which the
                    // property reference is looked up.
                    var complexType = smartObjectRef.FindParentTargetOfType<TypeRef>();

                    // A primary source gets a placeholder property when none is found; a
                    // non-primary source gets none, so spRef can be null and is then skipped.
                    FindOptionFlags createIfNeeded = FindOptionFlags.ConstructDummyIfNotFound;
                    if (instance.Source != null && !instance.Source.IsPrimary)
                    {
                        createIfNeeded = FindOptionFlags.None;
                    }

                    PropertyRef spRef = this._findReference.FindReferenceSmartObjectProperty(complexType, instance.FieldName, instance.DataType.GetTypeRef(), options, createIfNeeded, instance.FieldDisplayName);
                    if (spRef != null) { itemResult.AddReference(spRef); }
                }
            }
#pragma warning restore 618
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, Field instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (rootComplexType == null) { throw new ArgumentNullException(nameof(rootComplexType)); }
            if (instance == null) { return; }
            if (instance.Source == null) { return; }

#pragma warning disable 618
            if (instance.Source.SourceType == ViewSourceType.SmartObject)
            {
                // The property is matched by field name, data type and SmartObject GUID; when
                // nothing matches, FieldName and FieldDisplayName keep their current values.
                var refObject = this._findReference.FindReferenceSmartObjectPropertyByValue(rootComplexType.References, instance.FieldName, instance.DataType.GetTypeRef(), Guid.Parse(instance.Source.SourceID));
                if (refObject != null)
                {
                    instance.FieldName = refObject.Name;
                    instance.FieldDisplayName = refObject.DisplayName;
                }
            }
#pragma warning restore 618
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                this._findReference = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
