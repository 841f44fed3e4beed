/*
 * Holds one item's comparison outcome on top of ContextBase. Dispose also clears the item and the
 * result.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Deployment.Runtime
{
    class ComparisonContext : ContextBase, IComparisonContext
    {
        private ComparisonResult _result;

        internal ComparisonContext(IServiceProvider provider, ITypedItem item)
            : base(provider, item)
        {
        }

        public ComparisonResult Result
        {
            get { return _result; }
            set { _result = value; }
        }
        protected override void Dispose(bool disposing)
        {
            // Item is cleared here because the base Dispose clears only Model and QueryContext.
            Item = null;
            Result = null;
            base.Dispose(disposing);
        }
    }
}
