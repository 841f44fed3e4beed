/*
 * Holds a single cached value as one CacheEntry with an expiry time, shared across threads through
 * the _sync lock. The entry is set to expire at the configured absolute time on creation and on
 * every write. Reading it pushes the expiry forward to the configured sliding time, and a timer
 * drops the entry once it has expired. An empty cache reports Expires as DateTime.MinValue, so it
 * counts as expired.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace SourceCode.Forms.Management.Caching
{
    class Cache<TValue> : IDisposable
    {
        static Cache()
        {
            TraceCategory = typeof(Cache<TValue>).FullName;
            // Keeps the namespace and type name and appends the short argument name, so
            // Cache<String> logs under "SourceCode.Forms.Management.Caching.Cache<String>".
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + String.Format("<{0}>", typeof(TValue).Name);
        }

        #region Constructors

        public Cache(CacheConfiguration configuration)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            Initialize(configuration, null);
        }
        public Cache(CacheConfiguration configuration, TValue value)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            ThrowHelper.CheckNull("value", value);
            Initialize(configuration, new CacheEntry<TValue>() { Item = value });
        }
        /// <summary>
        /// With a null entry the cache starts empty. The lock is created first because the timer
        /// callback takes it, and the timer first fires after Cache.RemoveExpiredDuration.
        /// </summary>
        private void Initialize(CacheConfiguration configuration, CacheEntry<TValue> entry)
        {
            _sync = new object();
            Configuration = configuration;
            _entry = entry;
            if (entry != null)
                entry.Expires = configuration.AbsoluteExpiration;
            Timer = new Timer(OnTimer, null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }

        #endregion // Constructors

        #region Properties

        private static String TraceCategory { get; set; }

        public CacheConfiguration Configuration { get; private set; }

        public DateTime Expires
        {
            get
            {
                if (_entry != null)
                    return _entry.Expires;
                // No entry reports the earliest possible time, which makes IsExpired true for an
                // empty cache.
                return DateTime.MinValue;
            }
            set
            {
                if (_entry != null)
                    _entry.Expires = DateTime.MinValue;
            }
        }

        public Boolean IsExpired
        {
            get { return DateTime.Now > Expires; }
        }

        #endregion // Properties

        #region Dictionary Members

        /// <summary>
        /// Returns default(TValue) when the cache is empty or expired, and leaves an expired entry
        /// in place for the timer to drop. The sliding step runs before the expiry check. So an
        /// entry due at 10:00, read at 10:02 with a sliding time of 10:05, is still returned and
        /// now expires at 10:05.
        /// </summary>
        public TValue Item
        {
            get
            {
                lock (_sync)
                {
                    if (_entry != null)
                    {
                        DateTime slidingExpiration = Configuration.SlidingExpiration;
                        if (slidingExpiration > _entry.Expires)
                            _entry.Expires = slidingExpiration;

                        if (!_entry.IsExpired)
                            return _entry.Item;
                    }
                }
                return default(TValue);
            }
            set
            {
                // Assigning null empties the cache; any other value creates the entry if needed
                // and replaces its item.
                if (value == null)
                {
                    _entry = null;
                }
                else
                {
                    lock (_sync)
                    {
                        if (_entry == null)
                            _entry = new CacheEntry<TValue>();

                        _entry.Item = value;
                    }
                }

                // Each non-null write restarts the absolute expiry.
                lock (_sync)
                {
                    if (_entry != null)
                        _entry.Expires = Configuration.AbsoluteExpiration;
                }
            }
        }

        public void Clear()
        {
            if (Configuration.TraceEnabled)
                Log.Message(Log.Level.Debug, true, TraceCategory, "Clear");
            
            lock (_sync)
            {
                _entry = null;
                Expires = DateTime.Now;
            }
        }

        #endregion // Dictionary<TKey, TValue> Members

        #region Internal Members

        private Timer Timer { get; set; }

        /// <summary>
        /// Returns at once if a previous sweep is still running; otherwise drops the entry under
        /// the lock if its expiry has passed.
        /// </summary>
        private void OnTimer(Object state)
        {
            if (System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
                return;

            try
            {
                lock (_sync)
                {
                    if (_entry != null)
                    {
                        if (_entry.IsExpired)
                        {
                            _entry = null;
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        private object _sync;
        /// <summary>
        /// 0 or 1, and set to 1 while OnTimer runs.
        /// </summary>
        private int _isRemovingExpired;
        private CacheEntry<TValue> _entry;

        #endregion // Internal Members

        #region Destructor / Dispose

        ~Cache()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            GC.SuppressFinalize(this);

            Dispose(true);
        }
        /// <summary>
        /// Only the Dispose() path disposes the timer. Both paths drop the configuration, timer and
        /// entry, and repeat calls do nothing.
        /// </summary>
        protected void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Timer != null)
                        Timer.Dispose();
                }

                Configuration = null;
                Timer = null;
                _entry = null;

                _disposed = true;
            }
        }
        private Boolean _disposed;

        #endregion // Destructor / Dispose
    }
}
