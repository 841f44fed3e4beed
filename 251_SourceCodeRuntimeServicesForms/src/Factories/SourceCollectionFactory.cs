/*
 * Fans a source collection out to the single-source factory. Generate forwards each element with
 * the same options and the shared result, and ApplyChanges forwards each element with the same
 * root type. The child factory comes from MEF composition through the import. Dispose drops it, so
 * later calls throw ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(ISourceCollectionFactory))]
    public class SourceCollectionFactory : BaseFactory<SourceCollection>, ISourceCollectionFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition fills this field, not the constructor, so it stays null until the
        /// container has satisfied this part's imports.
        /// </summary>
        [Import(typeof(ISourceFactory))]
        private ISourceFactory _sourceFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public SourceCollectionFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(SourceCollection instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Options are passed through unchecked. A null result is rejected up front, while a
            // null collection returns without calling the child factory.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Every element writes into the same itemResult passed by reference, so the child
                // output builds up in collection order.
                foreach (var x in instance.EnumerateSafely())
                {
                    _sourceFactory.Generate(x, options, ref itemResult);
                }
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, SourceCollection instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var x in instance.EnumerateSafely())
                {
                    _sourceFactory.ApplyChanges(rootComplexType, x);
                }
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// The flag makes sure the import is cleared only once, but base.Dispose still runs on
        /// every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _sourceFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
