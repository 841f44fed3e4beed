/*
 * Carries per-item deployment state. It holds the comparison results given at construction and a
 * settable deployment result that is stamped with the item's id when it is assigned.
 */
namespace SourceCode.Deployment.Runtime
{
    using System;
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.Deployment.Management;

    internal class DeploymentContext : ContextBase, IDeploymentContext
    {
        private DeploymentResult _result;
        private IComparisonResults _comparisonResults;

        internal DeploymentContext(IServiceProvider provider, ITypedItem item, IComparisonResults comparisonResults) : base(provider, item)
        {
            _comparisonResults = comparisonResults;
        }

        public DeploymentResult Result
        {
            get
            {
                return _result;
            }

            set
            {
                // A non-null result gets its SourceId set to Item.Id, which ties it back to the
                // item being deployed. Assigning null skips that read, so Dispose can clear Result
                // after Item is already null.
                _result = value;
                if (_result != null)
                {
                    _result.SourceId = Item.Id;
                }
            }
        }

        public IComparisonResults ComparisonResults
        {
            get
            {
                return _comparisonResults;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Item = null;
            Result = null;
            base.Dispose(disposing);
        }
    }
}
