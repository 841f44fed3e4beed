/*
 * Two composition-exported factories handle event source mappings in two directions. Generate
 * turns mappings into references added to a shared GetItemResult. ApplyChanges copies identifiers
 * and names from a root ComplexType's References back onto each mapping. The collection factory
 * does no lookups of its own: it hands each SourceMapping to the imported item factory, which
 * sends every lookup to an imported IFormsFindReference. After Dispose, both classes throw
 * ObjectDisposedException from Generate and ApplyChanges, and Dispose drops the imported
 * dependency.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring.Eventing;

    /// <summary>
    /// Exported under its interface so composition can supply it wherever a source mapping
    /// collection factory is imported; its only state is the imported item factory and the disposed
    /// flag.
    /// </summary>
    [Export(typeof(IEventingSourceMappingCollectionFactory))]
    internal class EventingSourceMappingCollectionFactory : BaseFactory<SourceMappingCollection>, IEventingSourceMappingCollectionFactory
    {
        /// <summary>
        /// Supplied by composition and used for every member in both directions; set to null by
        /// Dispose.
        /// </summary>
        [Import]
        private IEventingSourceMappingFactory _sourceMappingFactory;

        /// <summary>
        /// Set by Dispose; Generate and ApplyChanges check it before anything else.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventingSourceMappingCollectionFactory"/> class
        /// </summary>
        public EventingSourceMappingCollectionFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(SourceMappingCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // itemResult is checked before the null-instance return, so a null result throws even
            // when there is nothing to generate; options is not checked here, so a null options
            // only throws once a non-null member reaches the item factory.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            // A null collection adds no references and is not an error.
            if (instance == null) { return; }

            // Every member writes into the same itemResult, so references from all mappings
            // accumulate in one result.
            foreach (SourceMapping member in instance.EnumerateSafely())
            {
                this._sourceMappingFactory.Generate(member, options, ref itemResult);
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, SourceMappingCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // rootComplexType is not checked here; the item factory throws ArgumentNullException
            // for it at the first non-null member, so an empty collection with a null root
            // succeeds.
            if (instance == null) { return; }

            foreach (SourceMapping member in instance.EnumerateSafely())
            {
                this._sourceMappingFactory.ApplyChanges(rootComplexType, member);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The flag keeps the field reset to one pass, while base.Dispose still runs on every
            // call.
            if (!disposed)
            {
                this._sourceMappingFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Per-mapping factory; every lookup, whether building references or matching them back, goes
    /// through the imported find-reference service.
    /// </summary>
    [Export(typeof(IEventingSourceMappingFactory))]
    internal class EventingSourceMappingFactory : BaseFactory<SourceMapping>, IEventingSourceMappingFactory
    {
        [Import]
        private IFormsFindReference _findReference;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventingSourceMappingFactory"/> class
        /// </summary>
        public EventingSourceMappingFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(SourceMapping instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }
            // Both arguments are required even when instance is null, because these checks come
            // before the null-instance return.
            if (options == null) { throw new ArgumentNullException(nameof(options)); }

            if (instance == null) { return; }

            // Without IncludeReferences, Generate adds nothing for a mapping.
            if (options.Contains(GetOptionFlags.IncludeReferences))
            {
                if (instance.SourceType == MappingSourceType.Environment)
                {
                    // For environment sources SourceID must be GUID text, or Guid.Parse throws
                    // FormatException; the lookup may build a placeholder, and a null result is
                    // skipped.
                    PropertyRef espRef = _findReference.FindReferenceEnvironmentField(Guid.Parse(instance.SourceID), options, FindOptionFlags.ConstructDummyIfNotFound);
                    if (espRef != null) { itemResult.AddReference(espRef); }
                }

                //GUID specific item
                var valid = Guid.TryParse(instance.SourceID, out var guid);
                // Entity mappings use the GUID from SourceID; Reference mappings re-parse into
                // guid from SourcePath, overwriting any SourceID value. For example, a Reference
                // whose SourceID is not a GUID but whose SourcePath is one still qualifies, and
                // guid holds the SourcePath GUID.
                if ((valid && instance.SourceType == MappingSourceType.Entity) || ((instance.SourceType == MappingSourceType.Reference) && Guid.TryParse(instance.SourcePath, out guid)))
                {
                    // Item1 of the returned pair is passed on as the owner for the control lookup,
                    // and Item2 selects whether that owner is a view or a form.
                    var form = this._findReference.FindSourceArtifactTypeAndGuid(instance, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid);

                    string sourceName;
                    string sourceDisplayName;
                    // The names must match the GUID chosen above: SourceID pairs with SourceName,
                    // SourcePath with SourcePathName.
                    if (instance.SourceType == MappingSourceType.Entity)
                    {
                        sourceName = instance.SourceName;
                        sourceDisplayName = instance.SourceDisplayName;
                    }
                    else
                    {
                        sourceName = instance.SourcePathName;
                        sourceDisplayName = instance.SourcePathDisplayName;
                    }

                    // Only View and Form artifact types assign this; any other type leaves it
                    // null.
                    PropertyRef refObject = null;
                    if (form.Item2 == FormsArtifactType.View)
                    {
                        refObject = this._findReference.FindReferenceViewControl(form.Item1, guid, options, FindOptionFlags.ConstructDummyIfNotFound, sourceName, sourceDisplayName);
                    }
                    else if (form.Item2 == FormsArtifactType.Form)
                    {
                        refObject = this._findReference.FindReferenceFormControl(form.Item1, guid, options, FindOptionFlags.ConstructDummyIfNotFound, sourceName, sourceDisplayName);
                    }

                    itemResult.AddReference(refObject);
                }
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, SourceMapping instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // Unlike the collection factory, this method requires the root, because every lookup
            // reads its References.
            if (rootComplexType == null) { throw new ArgumentNullException(nameof(rootComplexType)); }
            if (instance == null) { return; }

            //Fix up Reference
            var isSubEvent = instance.FindContainerOfType<global::SourceCode.Forms.Authoring.Eventing.Action>() == null && instance.FindContainerOfType<Mapping>() == null ? false : true;
            // Environment mappings are matched by the SourceID GUID, and the three setters passed
            // to TryUpdate write the found id, name and display name back onto the mapping's
            // source fields.
            if (instance.SourceType == MappingSourceType.Environment)
            {
                this._findReference.FindReferenceEnvironmentFieldByValue(rootComplexType.References, Guid.Parse(instance.SourceID)).TryUpdate(
                        (id) => { instance.SourceID = id; },
                        (n) => { instance.SourceName = n; },
                        (dn) => { instance.SourceDisplayName = dn; }
                    );
            }

            //GUID specific items
            if (instance.SourceType == MappingSourceType.Entity && Guid.TryParse(instance.SourceID, out var guidSourceId) && guidSourceId != Guid.Empty)
            {
                // Only Entity mappings whose SourceID is a non-empty GUID reach here. isSubEvent,
                // computed above, is true when the mapping sits inside an Action or inside a
                // Mapping container, and it is passed through to the lookup.
                this._findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, guidSourceId, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, isSubEvent).TryUpdate(
                        (id) => { instance.SourceID = id; },
                        (n) => { instance.SourceName = n; },
                        (dn) => { instance.SourceDisplayName = dn; }
                    );
            }

            //GUID specific items
            if (instance.SourceType == MappingSourceType.Entity || instance.SourceType == MappingSourceType.Reference)
            {
                // This runs after the SourceID update, so an Entity mapping can be updated twice:
                // once through SourceID and once through SourcePath. Each pass writes its own trio
                // of fields, and Guid.Empty is skipped.
                if (Guid.TryParse(instance.SourcePath, out var guidSource) && guidSource != Guid.Empty)
                {
                    this._findReference.FindReferenceItemByValue(rootComplexType.References, instance, FormsItemType.Control, guidSource, instance.SourceInstanceGuid, instance.SourceSubFormGuid, instance.SourceSubFormInstanceGuid, isSubEvent).TryUpdate(
                        (id) => { instance.SourcePath = id; },
                        (n) => { instance.SourcePathName = n; },
                        (dn) => { instance.SourcePathDisplayName = dn; }
                    );
                }
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The guard clears the find-reference service only once, and base.Dispose runs on
            // every call.
            if (!disposed)
            {
                this._findReference = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
