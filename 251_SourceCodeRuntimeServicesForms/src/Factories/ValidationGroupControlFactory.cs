/*
 * Handles one validation group control by passing its condition collection to the logical
 * expression collection factory. Generate sends the conditions with the options and shared result,
 * and ApplyChanges sends them with the root type. The collection factory is imported through MEF
 * and released on Dispose.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IValidationGroupControlFactory))]
    public class ValidationGroupControlFactory : BaseFactory<ValidationGroupControl>, IValidationGroupControlFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition sets this import, not the constructor, and Dispose clears it.
        /// </summary>
        [Import(typeof(IFiltersLogicalExpressionCollectionFactory))]
        private IFiltersLogicalExpressionCollectionFactory _conditionsFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public ValidationGroupControlFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(ValidationGroupControl instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // The result must not be null. Options are left for the conditions factory to handle,
            // and a null control does nothing.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Condition output goes into the same result the caller passed by reference.
                _conditionsFactory.Generate(instance.Conditions, options, ref itemResult);
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ValidationGroupControl instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                // The root type is passed on unchecked, so any validation of it happens in the
                // conditions factory.
                _conditionsFactory.ApplyChanges(rootComplexType, instance.Conditions);
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Clears the import on the first call only, then always runs base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _conditionsFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
