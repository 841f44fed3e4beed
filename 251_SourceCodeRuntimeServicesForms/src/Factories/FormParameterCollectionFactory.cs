/*
 * Forwards a form's parameter collection to the imported IFormParameterFactory, one parameter at a
 * time, both when generating model parts and when applying changes back. It adds nothing of its
 * own: the per-parameter factory does all the work against the shared itemResult or root
 * ComplexType.
 */
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IFormParameterCollectionFactory))]
    public class FormParameterCollectionFactory : BaseFactory<FormParameterCollection>, IFormParameterCollectionFactory
    {
        #region Imports

        [Import(typeof(IFormParameterFactory))]
        private IFormParameterFactory _formParameterFactory;

        #endregion

        private bool disposed;

        /// <summary>
        /// Creates a new FormParameterCollectionFactory
        /// </summary>
        public FormParameterCollectionFactory()
        {
        }

        public override void Generate(FormParameterCollection instance, GetItemOptions options, ref GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Unlike the root factory, this one treats a null itemResult as an error, since
            // parameters are added to a result a parent has already built.
            if (itemResult == null) throw new ArgumentNullException("itemResult");

            if (instance != null)
            {
                // Each parameter is passed on in the order EnumerateSafely yields it; a null
                // collection skips the loop entirely.
                foreach (var parameter in instance.EnumerateSafely())
                {
                    _formParameterFactory.Generate(parameter, options, ref itemResult);
                }
            }
        }

        public override void ApplyChanges(ComplexType rootComplexType, FormParameterCollection instance)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var parameter in instance.EnumerateSafely())
                {
                    _formParameterFactory.ApplyChanges(rootComplexType, parameter);
                }
            }
        }

        /// <summary>
        /// Drops the imported parameter factory before calling the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _formParameterFactory = null;

                disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
