/*
 * Walks every AreaItem of an AreaItemCollection and forwards each one to the imported
 * IAreaItemFactory, the level where view references are found and updated. Generate keeps one
 * shared GetItemResult across all items, so references added by earlier items stay in it while
 * later items add theirs.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using ComponentModel = System.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [System.ComponentModel.Composition.Export(typeof(IAreaItemCollectionFactory))]
    public class AreaItemCollectionFactory : BaseFactory<AreaItemCollection>, IAreaItemCollectionFactory
    {
        #region Imports

        /// <summary>
        /// MEF composition fills this field, and it is used for each item without a null check.
        /// </summary>
        [System.ComponentModel.Composition.Import(typeof(IAreaItemFactory))]
        IAreaItemFactory _areaItemFactory;

        #endregion Imports

        bool disposed;

        #region Class Methods

        public override void Generate(AreaItemCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                foreach (AreaItem i in instance.EnumerateSafely())
                    _areaItemFactory.Generate(i, options, ref itemResult);
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, AreaItemCollection instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                // rootComplexType is not checked here. The item factory rejects a null one only
                // once an item is reached, so a null or empty collection accepts it without error.
                foreach (AreaItem i in instance.EnumerateSafely())
                    _areaItemFactory.ApplyChanges(rootComplexType, i);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _areaItemFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion Class Methods
    }
}
