/*
 * Adds a reference for the view an AreaItem points to when references are generated. When changes
 * are applied, it writes that view's guid, name and display name back to the item. The item's
 * ViewGuid is the key in both cases: an empty guid makes both methods skip the item.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using ComponentModel = System.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [System.ComponentModel.Composition.Export(typeof(IAreaItemFactory))]
    public class AreaItemFactory : BaseFactory<AreaItem>, IAreaItemFactory
    {
        /// <summary>
        /// Flag mask tested against the request options; view references are gathered only when
        /// options contains it.
        /// </summary>
        const GetOptionFlags ViewReferenceOptions = (GetOptionFlags)0xF00;

        #region Imports

        [System.ComponentModel.Composition.Import(typeof(IFormsFindReference))]
        IFormsFindReference _findReference;

        #endregion Imports

        bool disposed;

        #region Class Methods

        public override void Generate(AreaItem instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if (options == null)
                throw new ArgumentNullException("options");

            // The checks stop at the first one that fails, so ExcludeFromFind is called only for a
            // non-null item with a non-empty guid, and options is tested last.
            if (instance != null && instance.ViewGuid != Guid.Empty && !_findReference.ExcludeFromFind<View>(instance, instance.ViewGuid) && options.Contains(ViewReferenceOptions))
            {
                PropertyRef view = _findReference.FindReferenceView(instance.ViewGuid, options, FindOptionFlags.ConstructDummyIfNotFound);
                // Only a view the lookup actually returns is added to the result.
                if (view != null)
                    itemResult.AddReference(view);
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, AreaItem instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            // This check comes before the instance check, so a null root throws even for a null
            // item.
            if (rootComplexType == null)
                throw new ArgumentNullException("rootComplexType");

            if (instance != null && instance.ViewGuid != Guid.Empty)
            {
                // Looks up the item's current guid among the root's references, and gives
                // TryUpdate setters for the item's three view fields.
                _findReference.FindReferenceViewByValue(rootComplexType.References, instance.ViewGuid).TryUpdate(g => instance.ViewGuid = g, n => instance.ViewName = n, ds => instance.ViewDisplayName = ds);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _findReference = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion Class Methods
    }
}
