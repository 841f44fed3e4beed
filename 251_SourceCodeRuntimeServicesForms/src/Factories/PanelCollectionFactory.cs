/*
 * Passes each panel in a form's panel collection to the imported IPanelFactory, in both
 * directions: Generate hands on the shared itemResult, and ApplyChanges the root ComplexType. It
 * keeps no state beyond that import and its disposal flag.
 */
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IPanelCollectionFactory))]
    public class PanelCollectionFactory : BaseFactory<PanelCollection>, IPanelCollectionFactory
    {
        #region Imports

        [Import(typeof(IPanelFactory))]
        private IPanelFactory _panelFactory;

        #endregion

        private bool disposed;

        /// <summary>
        /// Creates a new PanelCollectionFactory
        /// </summary>
        public PanelCollectionFactory()
        {
        }

        public override void Generate(PanelCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // A null itemResult is rejected, because panels add to a result built by a parent
            // factory; a null collection is a no-op.
            if (itemResult == null) throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                foreach (var panel in instance.EnumerateSafely())
                {
                    _panelFactory.Generate(panel, options, ref itemResult);
                }
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, PanelCollection instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var panel in instance.EnumerateSafely())
                {
                    _panelFactory.ApplyChanges(rootComplexType, panel);
                }
            }
        }

        /// <summary>
        /// Releases the panel factory import before the base dispose runs; after this, Generate and
        /// ApplyChanges throw ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _panelFactory = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
