/*
 * Validation context for one item that starts with a new results collection bound to the session.
 * Results is settable, so another collection can replace it. Dispose nulls Item and Results before
 * the base disposal.
 */
namespace SourceCode.Deployment.Runtime
{
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;

    internal class ValidationContext : ContextBase, IValidationContext
    {
        private IValidationResults _results;

        internal ValidationContext(Session session, ITypedItem item) : base(session, item)
        {
            _results = new ValidationResults(session);
        }

        public IValidationResults Results
        {
            get
            {
                return _results;
            }

            set
            {
                _results = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Item = null;
            Results = null;
            base.Dispose(disposing);
        }
    }
}
