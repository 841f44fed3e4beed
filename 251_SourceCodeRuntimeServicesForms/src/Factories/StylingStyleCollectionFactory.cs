/*
 * Fans a style collection out to the single style factory. Generation gives every style the same
 * options and shared result, and applying changes gives every style the same root type. The style
 * factory arrives through MEF import and is released on Dispose, after which both methods throw
 * ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.Forms.Authoring.Styling;
using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IStylingStyleCollectionFactory))]
    public class StylingStyleCollectionFactory : BaseFactory<StyleCollection>, IStylingStyleCollectionFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition fills this field, so it stays null until imports are satisfied.
        /// </summary>
        [Import(typeof(IStylingStyleFactory))]
        private IStylingStyleFactory _styleFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public StylingStyleCollectionFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(StyleCollection instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Only the result is required here. A null options value is left for the style
            // factory, which rejects it.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Every style appends to the same itemResult, so references build up in collection
                // order.
                foreach (var x in instance.EnumerateSafely())
                {
                    _styleFactory.Generate(x, options, ref itemResult);
                }
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, StyleCollection instance)
        {
            // A null collection is a no-op, and the root type is passed through unchecked.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var x in instance.EnumerateSafely())
                {
                    _styleFactory.ApplyChanges(rootComplexType, x);
                }
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// The import is released once, but base.Dispose runs every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _styleFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
