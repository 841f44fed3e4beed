using System;
using SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Cache
{
    internal partial class Cache<T> : ICache<T>
    {
        /// <summary>
        /// Adds or replaces the entry under this instance's policy.
        /// </summary>
        public void Add(string key, T value)
        {
            if (disposed)
                throw new ObjectDisposedException(GetType().FullName);

            _cache.Set(key, value, _policy);
        }
    }
}
