/*
 * Keeps arbitrary key/value pairs in an in-memory map for the designer dictionary service:
 * SetValue adds or overwrites, GetValue reads, and Dispose empties the map and drops it.
 */
namespace SourceCode.Management.SnapIns.CalraRia
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Windows.Forms;

    public class MMCDictionaryService : IDictionaryService, IDisposable
    {
        private Dictionary<object, object> _services;

        public MMCDictionaryService()
        {
            _services = new Dictionary<object, object>();
        }

        public object GetKey(object value)
        {
            // Reverse lookup from value to key is not offered; every call throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        public object GetValue(object key)
        {
            // Returns null for an unknown key.
            object value;
            return _services.TryGetValue(key, out value) ? value : null;
        }

        public void SetValue(object key, object value)
        {
            // A key that is already present is overwritten in place, so storing the same key twice
            // keeps only the last value.
            if (_services.ContainsKey(key))
                _services[key] = value;
            else
                _services.Add(key, value);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // The null check lets Dispose run more than once without throwing.
            if (_services != null)
                _services.Clear();

            _services = null;
        }

        #endregion
    }
}
