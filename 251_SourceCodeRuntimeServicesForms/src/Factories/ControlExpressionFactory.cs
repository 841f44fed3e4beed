namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Authoring.Filters;

    /// <summary>
    /// Defines the factory used to create ControlExpression objects.
    /// </summary>
    [Export(typeof(IControlExpressionFactory))]
    public class ControlExpressionFactory : BaseFactory<ControlExpression>, IControlExpressionFactory
    {
        /// <summary>
        /// The filter expression factory
        /// </summary>
        [Import(typeof(IFiltersExpressionFactory))]
        private IFiltersExpressionFactory _filtersExpressionFactory = null;

        /// <summary>
        /// Determines whether the factory has been disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Generates the items of a control expression
        /// </summary>
        /// <param name="instance">The control expression object</param>
        /// <param name="options">The options to use while creating the object</param>
        /// <param name="itemResult">The resulting generation object</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        /// <exception cref="System.ArgumentNullException">If the itemResult is null</exception>
        public override void Generate(ControlExpression instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (this.disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance != null)
            {
                // The container is passed so the filter factory can resolve expression items
                // relative to the owning control.
                _filtersExpressionFactory.Generate(instance.Expression, options, ref itemResult, instance.Container);
            }
        }

        /// <summary>
        /// Applies the changes from an IComplexItem to a control expression
        /// </summary>
        /// <param name="rootComplexType">The item from which to apply the changes</param>
        /// <param name="instance">The control expression object to apply the changes to</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        public override void ApplyChanges(ComplexType rootComplexType, ControlExpression instance)
        {
            if (this.disposed) { throw new ObjectDisposedException(GetType().FullName); }

            // The cast selects the base-factory ApplyChanges overload for Expression on the
            // filters factory.
            if (instance != null)
            {
                ((IBaseFactory<Expression>)_filtersExpressionFactory).ApplyChanges(rootComplexType, instance.Expression);
            }
        }

        /// <summary>
        ///  Performs cleanup
        /// </summary>
        /// <param name="disposing">A value representing whether to perform explicit cleanup</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Only the reference is dropped; the imported filters factory's lifetime belongs
                // to the composition container.
                _filtersExpressionFactory = null;

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
