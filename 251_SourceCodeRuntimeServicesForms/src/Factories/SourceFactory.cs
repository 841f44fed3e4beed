/*
 * Turns one form source into model output and writes resolved reference data back into it.
 * Generate can add a typed entry for the source under a "Sources" nested type. For SmartObject
 * sources it also records a reference found through the find-reference service, then hands the
 * source's fields to the field collection factory. ApplyChanges resolves the SmartObject reference
 * from the root type's references and refreshes the source ID, names and context ID. It then lets
 * the field factory apply its own changes. Both methods finish with the fields, so field work
 * always follows the source's own entries.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(ISourceFactory))]
    public class SourceFactory : BaseFactory<Source>, ISourceFactory
    {
        #region Fields

        /// <summary>
        /// Both imports are set by MEF composition rather than by the constructor. Dispose clears
        /// both of them.
        /// </summary>
        [Import(typeof(IFormsFindReference))]
        private IFormsFindReference _findReference;

        [Import(typeof(IFieldCollectionFactory))]
        private IFieldCollectionFactory _fieldsFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public SourceFactory()
        { }

        #endregion
        #region Methods

        #region Generate

        public override void Generate(Source instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Options are read directly here rather than only passed on, so a null is rejected
            // before any work starts.
            if (options == null) throw new ArgumentNullException(nameof(options));
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                if (options.Contains(CMCT.GetOptionFlags.View))
                {
                    // The result is read as a ComplexType, so the caller must already have placed
                    // one there. The "Sources" container is created on first use with local scope,
                    // and later sources reuse it.
                    var v = itemResult.Result<CMCT.ComplexType>().GetNestedComplexType("Sources", addIfNotFound: true, scope: CMCT.MemberScope.Local);

                    // The namespace comes from the container, so each source type sits beneath
                    // "Sources" and takes its name from GetSourceName.
                    var t = new CMCT.ComplexType(instance.GetSourceName(), v.CreateChildNamespace(), Constants.BaseTypes.SourceBaseType);

                    if (options.Contains(CMCT.GetOptionFlags.BaseType))
                    {
                        // Only with the BaseType flag does the source type carry a read-only Guid
                        // property holding the source's own Guid.
                        t.AddMember(new CMCT.Property
                        (
                            "Guid", 
                            t.CreateChildNamespace(), 
                            new CMCT.TypeRef(CMCT.DataType.Guid), 
                            CMCT.AssignableModifiers.ReadOnly, 
                            new CMCT.ValueRef(instance.Guid),
                            true
                        ));
                    }

                    v.AddMember(t);
                }

                switch(instance.SourceType)
                {
                    case ViewSourceType.SmartObject:
                        if (options.Contains(CMCT.GetOptionFlags.Value|CMCT.GetOptionFlags.Schema|CMCT.GetOptionFlags.Description|CMCT.GetOptionFlags.DescriptionEx))
                        {
                            // SourceID is parsed as a Guid, so a string that is not a GUID makes
                            // Guid.Parse throw FormatException. ConstructDummyIfNotFound is passed
                            // for unknown SmartObjects, and the null check still guards the add.
                            var x = _findReference.FindReferenceSmartObject(Guid.Parse(instance.SourceID), options, FindOptionFlags.ConstructDummyIfNotFound);

                            if (x != null)
                            {
                                itemResult.AddReference(x);
                            }
                        }
                        break;
                    case ViewSourceType.StaticData:
                    case ViewSourceType.Data:
                    default: throw new NotImplementedException();
                }

                // Runs after the switch and shares the same result, so field output lands after
                // the source's own entries.
                _fieldsFactory.Generate(instance.Fields, options, ref itemResult);
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, Source instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (rootComplexType == null) throw new ArgumentNullException(nameof(rootComplexType));

            if (instance != null)
            {
                switch (instance.SourceType)
                {
                    case SourceCode.Forms.Authoring.ViewSourceType.SmartObject:
                        // This is captured before TryUpdate because the update may change
                        // SourceID. If the source was its own context, the context moves to the
                        // new ID afterwards so the two stay equal.
                        var Setter = instance.SourceID == instance.ContextID;

                        // The three callbacks write a resolved ID, name and display name back into
                        // the source. TryUpdate decides which of them are invoked.
                        _findReference.FindReferenceSmartObjectByValue(rootComplexType.References, Guid.Parse(instance.SourceID)).TryUpdate
                        (
                            (id) =>
                            {
                                instance.SourceID = id;
                            },
                            (n) =>
                            {
                                instance.SourceName = n;
                            },
                            (dn) =>
                            {
                                instance.SourceDisplayName = dn;
                            },
                            false
                        );

                        if (Setter)
                        {
                            instance.ContextID = instance.SourceID;
                        }

                        // SourceID is parsed again after the update, so this lookup uses the
                        // refreshed ID.
                        var N = _findReference.FindReferenceSmartObjectNameValue(rootComplexType.References, Guid.Parse(instance.SourceID));

                        if (!string.IsNullOrEmpty(N))
                        {
                            // The name is replaced only when it matches neither the reference name
                            // nor its display name. Example: with N "Order_SO" and display name
                            // "Orders", a Name of "Orders" or "Order_SO" is kept, while "Old"
                            // becomes "Order_SO". A null or empty N leaves the name untouched.
                            if (instance.Name == null || !instance.Name.Equals(N))
                            {
                                var DN = _findReference.FindReferenceSmartObjectDisplayNameValue(rootComplexType.References, Guid.Parse(instance.SourceID));

                                if (instance.Name == null || !instance.Name.Equals(DN))
                                {
                                    instance.Name = N;
                                }
                            }
                        }
                        break;
                    case SourceCode.Forms.Authoring.ViewSourceType.StaticData:
                    case SourceCode.Forms.Authoring.ViewSourceType.Data:
                    default: throw new NotImplementedException();
                }

                // Fields are updated last, after the source ID and names have been refreshed.
                _fieldsFactory.ApplyChanges(rootComplexType, instance.Fields);
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Clears both imports only once, but always calls base.Dispose. After this, Generate and
        /// ApplyChanges throw ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _findReference = null;

                _fieldsFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
