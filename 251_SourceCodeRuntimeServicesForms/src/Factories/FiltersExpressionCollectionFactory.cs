/*
 * Two composition-exported collection factories, one for ExpressionCollection and one for
 * LogicalExpressionCollection, forward every Expression to the same imported
 * IFiltersExpressionFactory in both Generate and ApplyChanges. Neither does any work per item.
 * Each keeps only the imported factory and a disposed flag, and throws ObjectDisposedException
 * from Generate and ApplyChanges after Dispose.
 */
namespace SourceCode.Runtime.Services.Forms.Factories
{
    using System;
    using System.ComponentModel.Composition;
    using SourceCode.ComponentModel;
    using SourceCode.Forms.Authoring.Filters;

    [Export(typeof(IFiltersExpressionCollectionFactory))]
    public class FiltersExpressionCollectionFactory : BaseFactory<ExpressionCollection>, IFiltersExpressionCollectionFactory
    {
        /// <summary>
        /// Supplied by composition and used for every expression in both directions; set to null by
        /// Dispose.
        /// </summary>
        [Import]
        private IFiltersExpressionFactory _filtersExpressionFactory;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FiltersExpressionCollectionFactory"/> class.
        /// </summary>
        public FiltersExpressionCollectionFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(ExpressionCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // itemResult is checked before the null-instance return, so a null result throws even
            // for a null collection; options is passed through unchecked.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance == null) { return; }

            // All expressions write into the same itemResult, so their references accumulate in
            // one result.
            foreach (Expression efm in instance.EnumerateSafely())
            {
                this._filtersExpressionFactory.Generate(efm, options, ref itemResult);
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, ExpressionCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // rootComplexType is not checked here and goes unchanged to every expression.
            if (instance == null) { return; }

            foreach (Expression efm in instance.EnumerateSafely())
            {
                this._filtersExpressionFactory.ApplyChanges(rootComplexType, efm);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The guard clears the imported factory only once, and base.Dispose runs on every
            // call.
            if (!disposed)
            {
                _filtersExpressionFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Mirrors the plain expression collection factory, but for logical expression collections; its
    /// members are still handed over as Expression.
    /// </summary>
    [Export(typeof(IFiltersLogicalExpressionCollectionFactory))]
    public class FiltersLogicalExpressionCollectionFactory : BaseFactory<LogicalExpressionCollection>, IFiltersLogicalExpressionCollectionFactory
    {
        /// <summary>
        /// The same expression factory interface as the plain collection factory, so both kinds of
        /// collection share the per-expression handling.
        /// </summary>
        [Import]
        private IFiltersExpressionFactory _filtersExpressionFactory;

        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="FiltersLogicalExpressionCollectionFactory"/> class.
        /// </summary>
        public FiltersLogicalExpressionCollectionFactory()
        {
        }

        /// <inheritdoc/>
        public override void Generate(LogicalExpressionCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // As in the plain collection factory, itemResult must be non-null even when the
            // collection is null.
            if (itemResult == null) { throw new ArgumentNullException(nameof(itemResult)); }

            if (instance == null) { return; }

            // Each member is enumerated as Expression and handled exactly as a member of a plain
            // expression collection.
            foreach (Expression efm in instance.EnumerateSafely())
            {
                this._filtersExpressionFactory.Generate(efm, options, ref itemResult);
            }
        }

        /// <inheritdoc/>
        public override void ApplyChanges(ComplexType rootComplexType, LogicalExpressionCollection instance)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }

            // A null collection is ignored, and rootComplexType passes through unchecked.
            if (instance == null) { return; }

            foreach (Expression efm in instance.EnumerateSafely())
            {
                this._filtersExpressionFactory.ApplyChanges(rootComplexType, efm);
            }
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _filtersExpressionFactory = null;
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
