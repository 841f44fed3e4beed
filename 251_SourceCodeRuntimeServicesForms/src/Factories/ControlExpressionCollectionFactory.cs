namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring;

    /// <summary>
    /// Defines the factory used to create ControlExpressionCollection objects.
    /// </summary>
    [Export(typeof(IControlExpressionCollectionFactory))]
    public class ControlExpressionCollectionFactory : BaseFactory<ControlExpressionCollection>, IControlExpressionCollectionFactory
    {
        /// <summary>
        /// The control expression factory
        /// </summary>
        [Import(typeof(IControlExpressionFactory))]
        private IControlExpressionFactory _controlExpressionFactory = null;

        /// <summary>
        /// Determines whether the factory has been disposed
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Generates the items of a control expression collection
        /// </summary>
        /// <param name="instance">The control expression collection object</param>
        /// <param name="options">The options to use while creating the object</param>
        /// <param name="itemResult">The resulting generation object</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        /// <exception cref="System.ArgumentNullException">If the itemResult is null</exception>
        public override void Generate(ControlExpressionCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            // A null instance is accepted and adds nothing, but itemResult must exist because each
            // expression adds to it.
            if (this.disposed) { throw new ObjectDisposedException(GetType().FullName); }
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance != null)
            {
                // EnumerateSafely is used for the walk, as the nested factory may change the
                // expressions during Generate or ApplyChanges.
                foreach (ControlExpression expression in instance.EnumerateSafely())
                {
                    // All expressions accumulate into the same itemResult, so their references end
                    // up in one result.
                    _controlExpressionFactory.Generate(expression, options, ref itemResult);
                }
            }
        }

        /// <summary>
        /// Applies the changes from an IComplexItem to a control expression collection
        /// </summary>
        /// <param name="rootComplexType">The item from which to apply the changes</param>
        /// <param name="instance">The control expression collection object to apply the changes to</param>
        /// <exception cref="System.ObjectDisposedException">If the factory is disposed</exception>
        public override void ApplyChanges(ComplexType rootComplexType, ControlExpressionCollection instance)
        {
            // No null check on rootComplexType here; it is passed straight to the expression
            // factory, which decides how to handle it.
            if (this.disposed) { throw new ObjectDisposedException(GetType().FullName); }

            if (instance != null)
            {
                foreach (ControlExpression expression in instance.EnumerateSafely())
                {
                    _controlExpressionFactory.ApplyChanges(rootComplexType, expression);
                }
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
                // Dropping the imported factory means any later call fails on the disposed check
                // rather than using a released dependency.
                _controlExpressionFactory = null;

                this.disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
