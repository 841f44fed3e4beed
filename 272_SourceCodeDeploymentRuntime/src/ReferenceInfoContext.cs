/*
 * Context for reference-info checks. Its item is the source of the query result in the given
 * options, and results collect in a new collection bound to the same session.
 */
namespace SourceCode.Deployment.Runtime
{
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;

    internal class ReferenceInfoContext : ContextBase, IReferenceInfoContext
    {
        private QueryValidationOptions _options;
        private ValidationResults _results;

        /// <summary>
        /// options and options.QueryResult must be non-null, because Source is read for the base
        /// constructor before this body runs.
        /// </summary>
        internal ReferenceInfoContext(Session session, QueryValidationOptions options) : base(session, options.QueryResult.Source)
        {
            _options = options;
            _results = new ValidationResults(session);
        }

        public IValidationResults Results
        {
            get
            {
                return _results;
            }
        }

        public QueryValidationOptions Options
        {
            get
            {
                return _options;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // When disposing is false the results are not cleared; the reference is only dropped.
            if (disposing)
            {
                _results.Clear();
            }
            _options = null;
            _results = null;
            base.Dispose(disposing);
        }
    }
}
