/*
 * Disposable string-keyed store of T values, readable and writable by index, with add, remove,
 * clear and key-value enumeration.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ICache<T> : IDisposable, IEnumerable<KeyValuePair<string, T>>
    {
        T this[string key] { set; get; }

        void Add(string key, T value);
        void Remove(string key);
        void Clear();
    }
}
