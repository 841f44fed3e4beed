/*
 * Handles one conditional style by handing its condition to the filter expression factory.
 * Generate also passes the style's container along with the condition, while ApplyChanges passes
 * only the root type and the condition. The expression factory is imported through MEF and
 * released on Dispose.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring.Styling;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IStylingConditionalStyleFactory))]
    public class StylingConditionalStyleFactory : BaseFactory<ConditionalStyle>, IStylingConditionalStyleFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition assigns this import, not the constructor. It is cleared by Dispose.
        /// </summary>
        [Import(typeof(IFiltersExpressionFactory))]
        private IFiltersExpressionFactory _conditionFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public StylingConditionalStyleFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(ConditionalStyle instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // The container goes with the condition so the expression factory has the style's
                // context. The generation output lands in the shared result passed by reference.
                _conditionFactory.Generate(instance.Condition, options, ref itemResult, instance.Container);
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ConditionalStyle instance)
        {
            // A null style returns without work, and the root type is passed on unchecked.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                _conditionFactory.ApplyChanges(rootComplexType, instance.Condition);
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Releases the import once, then always defers to base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _conditionFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
