/*
 * Abstract context that resolves the model and query context once from a service provider and
 * carries the item being processed. Dispose drops these references so subclasses can release their
 * own.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Deployment.Runtime
{
    abstract class ContextBase : IContext, IDisposable
    {
        private IServiceProvider _provider;

        internal ContextBase(IServiceProvider provider, ITypedItem item)
        {
            _provider = provider;

            // Both services are resolved at construction, so the provider must be non-null and
            // able to supply them.
            Model = _provider.GetRequiredService<IModel>();
            QueryContext = _provider.GetRequiredService<IQueryContext>();
            Item = item;
        }

        public ITypedItem Item { get; set; }
        public IModel Model { get; private set; }
        public IQueryContext QueryContext { get; private set; }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Item is left to subclasses, such as ComparisonContext, to clear.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Model = null;
            QueryContext = null;
        }
    }
}
