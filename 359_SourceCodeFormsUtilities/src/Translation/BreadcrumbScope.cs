/*
 * Ties one breadcrumb item to a disposable scope: Push on construction and Pop on the first
 * Dispose, so a using block keeps each push paired with one pop.
 */
using System;

namespace SourceCode.Forms.Utilities.Translation
{
    public class BreadcrumbScope : IDisposable
    {
        private readonly Breadcrumbs _breadcrumbs;
        /// <summary>
        /// Makes repeated Dispose calls pop only once.
        /// </summary>
        private bool _disposed;


        public BreadcrumbScope(Breadcrumbs breadcrumbs, object item)
        {
            _breadcrumbs = breadcrumbs;
            _breadcrumbs.Push(item);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _breadcrumbs.Pop();
                _disposed = true;
            }
        }
    }
}
