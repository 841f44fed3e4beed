/*
 * Fans a conditional style collection out to the single conditional style factory. Each element is
 * passed the same options and shared result on generation, or the same root type when changes are
 * applied. The child factory is imported by MEF composition and released on Dispose, after which
 * both methods throw ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.Forms.Authoring.Styling;
using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IStylingConditionalStyleCollectionFactory))]
    public class StylingConditionalStyleCollectionFactory : BaseFactory<ConditionalStyleCollection>, IStylingConditionalStyleCollectionFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition sets this field after construction. It is null until then and null again
        /// after Dispose.
        /// </summary>
        [Import(typeof(IStylingConditionalStyleFactory))]
        private IStylingConditionalStyleFactory _conditionalstyleFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public StylingConditionalStyleCollectionFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(ConditionalStyleCollection instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // A null result is rejected, but options are not checked here and go straight to each
            // child. A null collection does nothing.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // All conditional styles add to the one itemResult held by reference, so their
                // output follows collection order.
                foreach (var x in instance.EnumerateSafely())
                {
                    _conditionalstyleFactory.Generate(x, options, ref itemResult);
                }
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ConditionalStyleCollection instance)
        {
            // rootComplexType is not validated here, so checking it is left to the child factory.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var x in instance.EnumerateSafely())
                {
                    _conditionalstyleFactory.ApplyChanges(rootComplexType, x);
                }
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// The flag means the import is released only once, while base.Dispose runs on each call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _conditionalstyleFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
