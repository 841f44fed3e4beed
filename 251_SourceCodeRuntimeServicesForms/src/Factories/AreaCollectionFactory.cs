/*
 * Walks every Area in an AreaCollection and hands each one to the imported IAreaFactory, so
 * reference generation and change application pass down the authoring tree one level at a time.
 * Generate passes the same GetItemResult to every child call, so their references collect in one
 * result. ApplyChanges gives each child the same root type. MEF must fill the import before either
 * method runs, and neither works after Dispose.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using ComponentModel = System.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [System.ComponentModel.Composition.Export(typeof(IAreaCollectionFactory))]
    public class AreaCollectionFactory : BaseFactory<AreaCollection>, IAreaCollectionFactory
    {
        #region Imports

        [System.ComponentModel.Composition.Import(typeof(IAreaFactory))]
        IAreaFactory _areaFactory;

        #endregion Imports

        bool disposed;

        #region Class Methods

        public override void Generate(AreaCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (itemResult == null)
                throw new ArgumentNullException("itemResult");

            // A null collection does nothing, and an empty one makes no child calls.
            if (instance != null)
            {
                foreach (Area i in instance.EnumerateSafely())
                    _areaFactory.Generate(i, options, ref itemResult);
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, AreaCollection instance)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (Area i in instance.EnumerateSafely())
                    _areaFactory.ApplyChanges(rootComplexType, i);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _areaFactory = null;

                disposed = true;
            }

            // Base disposal runs on every call, including repeated ones, even though the flag is
            // set only once.
            base.Dispose(disposing);
        }

        #endregion Class Methods
    }
}
