/*
 * A panel adds nothing of its own to the model: Generate and ApplyChanges each hand the panel's
 * Areas collection to the imported IAreaCollectionFactory, along with the same itemResult or root
 * ComplexType.
 */
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IPanelFactory))]
    public class PanelFactory : BaseFactory<Panel>, IPanelFactory
    {
        #region Imports

        [Import(typeof(IAreaCollectionFactory))]
        private IAreaCollectionFactory _areasFactory;

        #endregion

        private bool disposed;

        /// <summary>
        /// Creates a new PanelFactory
        /// </summary>
        public PanelFactory()
        {
        }

        public override void Generate(Panel instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // A null itemResult is rejected, while a null panel is skipped without error.
            if (itemResult == null) throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                _areasFactory.Generate(instance.Areas, options, ref itemResult);
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, Panel instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                // Areas receive the form's root ComplexType as given, since this factory creates
                // no panel-level type of its own.
                _areasFactory.ApplyChanges(rootComplexType, instance.Areas);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Clears the area factory import, then calls the base dispose.
                _areasFactory = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
