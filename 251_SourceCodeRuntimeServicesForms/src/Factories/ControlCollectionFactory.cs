/*
 * Fans out generation and change-application over every control in a collection, handing each
 * control to the imported control factory; the collection adds nothing to the result beyond its
 * members.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring;

    /// <summary>
    /// Defines the factory used to create ControlCollection objects.
    /// </summary>
    [Export(typeof(IControlCollectionFactory))]
    public class ControlCollectionFactory : BaseFactory<ControlCollection>, IControlCollectionFactory
    {
        /// <summary>
        /// Set once by Dispose; Generate and ApplyChanges throw ObjectDisposedException afterward.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The control factory
        /// </summary>
        [Import(typeof(IControlFactory))]
        private IControlFactory _controlFactory = null;

        public override void Generate(ControlCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }
            // A null itemResult is rejected rather than created, so callers must supply one; each
            // child call writes into this same object by reference.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            // A null collection is a no-op that leaves itemResult unchanged.
            if (instance != null)
            {
                foreach (Control control in instance.EnumerateSafely())
                {
                    _controlFactory.Generate(control, options, ref itemResult);
                }
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, ControlCollection instance)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            if (instance != null)
            {
                foreach (Control control in instance.EnumerateSafely())
                {
                    _controlFactory.ApplyChanges(rootComplexType, control);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Drops the imported factory reference without disposing it.
                _controlFactory = null;

                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
