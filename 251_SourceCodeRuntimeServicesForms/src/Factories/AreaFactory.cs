/*
 * Forwards an Area's Items to the imported IAreaItemCollectionFactory. The Area adds no references
 * of its own; it only links the area level to the item collection level. It uses the same disposed
 * guard and null handling as the collection factories.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using ComponentModel = System.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [System.ComponentModel.Composition.Export(typeof(IAreaFactory))]
    public class AreaFactory : BaseFactory<Area>, IAreaFactory
    {
        #region Imports

        [System.ComponentModel.Composition.Import(typeof(IAreaItemCollectionFactory))]
        IAreaItemCollectionFactory _areaItemsFactory;

        #endregion Imports

        bool disposed;

        #region Class Methods

        public override void Generate(Area instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            // Only a null instance is skipped here. options is not checked at this level and is
            // left to the item factory.
            if (instance != null)
                _areaItemsFactory.Generate(instance.Items, options, ref itemResult);
        }

        public override void ApplyChanges(ComplexType rootComplexType, Area instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
                _areaItemsFactory.ApplyChanges(rootComplexType, instance.Items);
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // After disposal, calls fail on the disposed flag before the import, now null, is
                // ever reached.
                _areaItemsFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion Class Methods
    }
}
