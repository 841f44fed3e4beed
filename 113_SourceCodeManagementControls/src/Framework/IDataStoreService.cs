/*
 * Keyed object store that is also a service provider; HasValue takes both a key and a value.
 */
using System;

namespace SourceCode.Management.Controls.Framework
{
    public interface IDataStoreService : IServiceProvider
    {
        void SetValue(Object key, Object value);
        Object GetValue(Object key);
        bool HasValue(Object key, object value);
    }
}
