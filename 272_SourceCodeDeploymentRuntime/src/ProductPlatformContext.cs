/*
 * Context for a product-platform step that holds a ProductPlatformResult and can report the host
 * version through the item's model.
 */
namespace SourceCode.Deployment.Runtime
{
    using SourceCode.ComponentModel;
    using SourceCode.ComponentModel.Services;
    using SourceCode.ComponentModel.Support;
    using SourceCode.Deployment.Management;
    using System;

    internal class ProductPlatformContext : ContextBase, IProductPlatformContext
    {
        internal ProductPlatformContext(IServiceProvider provider, ITypedItem item) : base(provider, item)
        {
        }

        public ProductPlatformResult Result { get; set; }

        protected override void Dispose(bool disposing)
        {
            Item = null;
            Result = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Walks Item, then its Model, then the model's ServerSession service. A null at any step
        /// returns null rather than throwing, so callers must handle an unknown version.
        /// </summary>
        public Version GetHostVersion()
        {
            var item = Item;
            if (item == null)
                return null;

            var model = item.Model;
            if (model == null)
                return null;

            var ss = model.GetService<ServerSession>();
            return ss?.GetHostVersion();
        }
    }
}
