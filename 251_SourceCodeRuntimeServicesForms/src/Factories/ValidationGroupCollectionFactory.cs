/*
 * Fans a validation group collection out to the single validation group factory. Each group gets
 * the same options and shared result when generating, or the same root type when applying changes.
 * The child factory is imported through MEF, and Dispose releases it so that later calls throw
 * ObjectDisposedException.
 */
using System;
using System.ComponentModel.Composition;

using SourceCode.Forms.Authoring;

using CMCT = SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    [Export(typeof(IValidationGroupCollectionFactory))]
    public class ValidationGroupCollectionFactory : BaseFactory<ValidationGroupCollection>, IValidationGroupCollectionFactory
    {
        #region Fields

        /// <summary>
        /// MEF composition fills this field rather than the constructor, so it is null until
        /// imports are satisfied.
        /// </summary>
        [Import(typeof(IValidationGroupFactory))]
        private IValidationGroupFactory _validationgroupFactory;

        private bool disposed;

        #endregion

        #region Constructors

        public ValidationGroupCollectionFactory()
        { }

        #endregion

        #region Methods

        #region Generate
        
        public override void Generate(ValidationGroupCollection instance, CMCT.GetItemOptions options, ref CMCT.GetItemResult itemResult)
        {
            if (disposed) throw new ObjectDisposedException(GetType().FullName);
            // Only the result is checked here. Options pass through to each group unvalidated, and
            // a null collection does nothing.
            if (itemResult == null) throw new ArgumentNullException(nameof(itemResult));

            if (instance != null)
            {
                // All groups write into the same itemResult held by reference, so their output
                // accumulates in collection order.
                foreach (var x in instance.EnumerateSafely())
                {
                    _validationgroupFactory.Generate(x, options, ref itemResult);
                }
            }
        }

        #endregion
        #region ApplyChanges

        public override void ApplyChanges(SourceCode.ComponentModel.ComplexType rootComplexType, ValidationGroupCollection instance)
        {
            // The root type is not validated here, and a null collection is a no-op.
            if (disposed) throw new ObjectDisposedException(GetType().FullName);

            if (instance != null)
            {
                foreach (var x in instance.EnumerateSafely())
                {
                    _validationgroupFactory.ApplyChanges(rootComplexType, x);
                }
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Releases the import once, and calls base.Dispose on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                _validationgroupFactory = null;

                disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}
