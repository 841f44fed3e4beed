/*
 * Holds one value with a time limit, read and written through Item under a private lock. Writing a
 * value stamps it with the configuration's absolute expiry. Reading an unexpired value can push
 * that expiry out to the sliding limit, while an expired or missing value reads as the type's
 * default. A timer started in Initialize fires every Cache.RemoveExpiredDuration and drops the
 * entry once it has expired. Dispose() stops that timer and releases the configuration, so members
 * that use Configuration only work before disposal.
 */
using System;
using System.Threading;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.Caching
{
    internal class Cache<TValue> : IDisposable
    {
        /// <summary>
        /// Set to 1 through Interlocked while OnTimer runs, so a tick that overlaps a slow one
        /// skips its sweep instead of running alongside it.
        /// </summary>
        private int _isRemovingExpired;
        /// <summary>
        /// Lock object that Item and the timer sweep share around _entry; Initialize creates it.
        /// </summary>
        private object _sync;
        /// <summary>
        /// The single cached entry, or null when nothing is held; a null entry makes Expires read
        /// DateTime.MinValue.
        /// </summary>
        private CacheEntry<TValue> _entry;

        private bool _disposed = false;

        static Cache()
        {
            TraceCategory = typeof(Cache<TValue>).FullName;
            // Cuts the arity suffix from the full name and appends the value type's short name,
            // e.g. "SourceCode.Forms.Caching.Cache`1[[...]]" with TValue string becomes
            // "SourceCode.Forms.Caching.Cache<String>".
            TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + String.Format("<{0}>", typeof(TValue).Name);
        }

        public Cache(CacheConfiguration configuration)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            Initialize(configuration, null);
        }

        public Cache(CacheConfiguration configuration, TValue value)
        {
            ThrowHelper.CheckNull("configuration", configuration);
            ThrowHelper.CheckNull("value", value);
            Initialize(configuration, new CacheEntry<TValue> { Item = value });
        }

        /// <summary>
        /// Shared by both constructors. A seeded entry gets the absolute expiry straight away,
        /// because it has not been written through Item.
        /// </summary>
        private void Initialize(CacheConfiguration configuration, CacheEntry<TValue> entry)
        {
            _sync = new object();

            Configuration = configuration;
            _entry = entry;
            if (entry != null)
            {
                entry.Expires = configuration.AbsoluteExpiration;
            }

            // Timer callbacks run on thread-pool threads, so OnTimer can run at the same time as
            // Item; that is why both take _sync.
            Timer = new Timer(OnTimer, null, Cache.RemoveExpiredDuration, Cache.RemoveExpiredDuration);
        }

        private static string TraceCategory
        {
            get;
            set;
        }

        public CacheConfiguration Configuration
        {
            get;
            private set;
        }

        /// <summary>
        /// When the cache is empty this returns DateTime.MinValue, which makes IsExpired true.
        /// </summary>
        public DateTime Expires
        {
            get
            {
                if (_entry != null)
                {
                    return _entry.Expires;
                }

                return DateTime.MinValue;
            }
            set
            {
                if (_entry != null)
                {
                    _entry.Expires = DateTime.MinValue;
                }
            }
        }
        /// <summary>
        /// Compares against local time. An empty cache always reports expired, because DateTime.Now
        /// is later than MinValue.
        /// </summary>
        public bool IsExpired
        {
            get { return DateTime.Now > Expires; }
        }

        /// <summary>
        /// The check, the extension and the return all run under one lock, so the timer cannot null
        /// the entry partway through a read. An expired entry is not removed here; the next timer
        /// tick drops it.
        /// </summary>
        public TValue Item
        {
            get
            {
                lock (_sync)
                {
                    if (_entry != null && !_entry.IsExpired)
                    {
                        // Reading an unexpired item pushes its expiry out to the sliding limit and
                        // never pulls it in.
                        var now = Configuration.SlidingExpiration;
                        // E.g. a write at 10:00 set expiry to 10:30; a read at 10:05 whose sliding
                        // limit is 10:20 leaves 10:30, and a read at 10:25 with limit 10:40 moves
                        // it to 10:40.
                        if (now > _entry.Expires)
                        {
                            _entry.Expires = now;
                        }

                        return _entry.Item;
                    }
                }

                return default(TValue);
            }

            // A null value discards the entry. A non-null value reuses or creates the entry and
            // replaces its item. Either way a surviving entry then has its expiry reset to
            // AbsoluteExpiration, which discards any sliding extension earned by reads.
            set
            {
                if (value == null)
                {
                    _entry = null;
                }
                else
                {
                    lock (_sync)
                    {
                        if (_entry == null)
                        {
                            _entry = new CacheEntry<TValue>();
                        }

                        _entry.Item = value;
                    }
                }

                lock (_sync)
                {
                    if (_entry != null)
                    {
                        _entry.Expires = Configuration.AbsoluteExpiration;
                    }
                }
            }
        }

        private Timer Timer
        {
            get;
            set;
        }

        /// <summary>
        /// After this, reads return default until Item is set again.
        /// </summary>
        public void Clear()
        {
            if (Configuration.TraceEnabled)
            {
                Logging.Instance.WriteToLog(LoggingCategoryType.Forms, String.Format("{0}.Clear", TraceCategory), LogType.Debug);
            }

            lock (_sync)
            {
                _entry = null;
                Expires = DateTime.Now;
            }
        }

        /// <summary>
        /// Removes the entry only if it has already expired. An unexpired entry waits for a later
        /// tick.
        /// </summary>
        private void OnTimer(object state)
        {
            // Exchange returns the previous flag value. A non-zero result means another callback
            // still owns the sweep, so this one leaves without touching the flag.
            if (Interlocked.Exchange(ref _isRemovingExpired, 1) != 0)
            {
                return;
            }

            try
            {
                lock (_sync)
                {
                    if (_entry != null && _entry.IsExpired)
                    {
                        _entry = null;
                    }
                }
            }
            finally
            {
                // Resetting in finally keeps an exception in the sweep from leaving the flag at 1,
                // which would make every later tick return early.
                Interlocked.Exchange(ref _isRemovingExpired, 0);
            }
        }

        /// <summary>
        /// Passing false skips Timer.Dispose and only drops the references.
        /// </summary>
        ~Cache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Suppressing finalization first means the finalizer will not run Dispose(false) again
            // later.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Later Dispose calls find _disposed set and do nothing.
            if (!_disposed)
            {
                if (disposing && (Timer != null))
                {
                    Timer.Dispose();
                }

                Configuration = null;
                Timer = null;
                _entry = null;
                _disposed = true;
            }
        }
    }
}
