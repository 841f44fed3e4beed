/*
 * Walks a collection of eventing actions and passes each action to the imported single-action
 * factory. Generate uses each action to build the model, and ApplyChanges writes model edits back
 * into each action. Keeping the per-action work in that factory means this class only loops and
 * checks state. Once disposed, both entry points throw ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IEventingActionCollectionFactory))]
    public class EventingActionCollectionFactory : BaseFactory<ActionCollection>, IEventingActionCollectionFactory
    {
        /// <inheritdoc cref="IEventingActionFactory" />
        [Import(typeof(IEventingActionFactory))]
        private IEventingActionFactory _actionFactory;
        /// <summary>
        /// Set once by Dispose and checked first by both public methods.
        /// </summary>
        private bool disposed;

        public EventingActionCollectionFactory()
        {
        }

        public override void Generate(ActionCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (itemResult == null)
            {
                throw new ArgumentNullException("itemResult");
            }

            if (instance != null)
            {
                // A null collection is a no-op. itemResult is passed by ref, so if one action's
                // factory replaces the result object, the next action receives the replacement.
                foreach (var item in instance.EnumerateSafely())
                {
                    _actionFactory.Generate(item, options, ref itemResult);
                }
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, ActionCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (instance != null)
            {
                foreach (var item in instance.EnumerateSafely())
                {
                    _actionFactory.ApplyChanges(rootComplexType, item);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The imported factory is released only on the first Dispose call; base disposal
                // still runs on every call.
                _actionFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
