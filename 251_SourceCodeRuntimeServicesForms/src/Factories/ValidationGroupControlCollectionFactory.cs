/*
 * Fans the controls of a validation group out to the single validation group control factory.
 * Generation passes each control the same options and shared result, and applying changes passes
 * each control the same root type. The control factory is an MEF import that Dispose clears, after
 * which both methods throw ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;


using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;


namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IValidationGroupControlCollectionFactory))]
    public class ValidationGroupControlCollectionFactory : BaseFactory<ValidationGroupControlCollection>, IValidationGroupControlCollectionFactory
    {
        #region Fields

        /// <summary>
        /// Assigned by MEF composition after construction, and null again once Dispose has run.
        /// </summary>
        [Import(typeof(IValidationGroupControlFactory))]
        private IValidationGroupControlFactory _validationgroupcontrolFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public ValidationGroupControlCollectionFactory()
        { }

        #endregion

        #region Methods

        #region Generate

        public override void Generate(ValidationGroupControlCollection instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // A null result is rejected immediately. Options are handed on unchecked, and a null
            // collection returns without work.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // Each control adds to the one itemResult passed by reference, so output follows
                // collection order.
                foreach (var x in instance.EnumerateSafely())
                {
                    _validationgroupcontrolFactory.Generate(x, options, ref itemResult);
                }
            }
        }

        #endregion 
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ValidationGroupControlCollection instance)
        {
            // Only the disposed state is checked. The root type goes to each control unvalidated.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var x in instance.EnumerateSafely())
                {
                    _validationgroupcontrolFactory.ApplyChanges(rootComplexType, x);
                }
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// The flag limits release of the import to the first call, while base.Dispose still runs
        /// every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _validationgroupcontrolFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
