/*
 * Handles one validation group by delegating its conditions and its controls to two imported
 * factories. On both paths the conditions are handled before the controls, so the group's
 * condition output comes before its control output in the shared result. Both factories come from
 * MEF composition and are released together on Dispose, after which both methods throw
 * ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IValidationGroupFactory))]
    public class ValidationGroupFactory : BaseFactory<ValidationGroup>, IValidationGroupFactory
    {
        #region Fields

        /// <summary>
        /// Both imports are filled by MEF composition rather than by the constructor, and both are
        /// cleared by Dispose.
        /// </summary>
        [Import(typeof(IFiltersLogicalExpressionCollectionFactory))]
        private IFiltersLogicalExpressionCollectionFactory _conditionsFactory;

        [Import(typeof(IValidationGroupControlCollectionFactory))]
        private IValidationGroupControlCollectionFactory _controlsFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public ValidationGroupFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(ValidationGroup instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Only the result is checked here. A null group returns without calling either
            // factory.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Conditions are generated first, then the controls' own conditions through the
                // control collection factory, all into the same result.
                _conditionsFactory.Generate(instance.Conditions, options, ref itemResult);

                _controlsFactory.Generate(instance.Controls, options, ref itemResult);
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ValidationGroup instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                // The same order holds here: group conditions are applied before the controls,
                // each against the same root type.
                _conditionsFactory.ApplyChanges(rootComplexType, instance.Conditions);

                _controlsFactory.ApplyChanges(rootComplexType, instance.Controls);
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Releases both imports on the first call only, but calls base.Dispose every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _conditionsFactory = null;

                _controlsFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
