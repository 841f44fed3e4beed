using System;
using System.Collections.Generic;
using System.Threading;

namespace SourceCode.Caching
{
  /// <summary>
  /// Thread safe generic cache.
  /// </summary>
  /// <typeparam name="TKey">The type of values used to uniquely identify the items in the cache.</typeparam>
  /// <typeparam name="TValue">The type of the items stored in the cache.</typeparam>
  public class Cache<TKey, TValue> : IDisposable
  {
    private ICacheSettings _configuration;
    private IEqualityComparer<TKey> _comparer;
    private IDictionary<TKey, CacheEntry> _items;
    /// <summary>
    /// Head is the most recently used entry and tail the least; the tail is evicted first when over
    /// capacity.
    /// </summary>
    private CacheEntry _head;
    private CacheEntry _tail;
    /// <summary>
    /// 1 while a timer check is running; it stops overlapping timer callbacks from queuing up on
    /// the lock.
    /// </summary>
    private int _isChecking;
    private Timer _checkExpiredTimer;
    private Func<TKey, TValue, bool> _isExpiredFunction;
    private bool _disposed;

    /// <summary>
    /// Initializes static members of the <see cref="Cache{TKey, TValue}"/> class.
    /// </summary>
    static Cache()
    {
      TraceCategory = typeof(Cache<TKey, TValue>).FullName;
      // Replaces the generic arity suffix with readable type names, so a Cache of int and string
      // gives a name ending in Cache<Int32, String>.
      TraceCategory = TraceCategory.Substring(0, TraceCategory.IndexOf('`')) + string.Format("<{0}, {1}>", typeof(TKey).Name, typeof(TValue).Name);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
    /// </summary>
    /// <param name="capacity">The capacity.</param>
    public Cache(int capacity)
      : this(capacity, null, TimeSpan.Zero, null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
    /// </summary>
    /// <param name="capacity">The capacity.</param>
    /// <param name="comparer">The comparer.</param>
    /// <param name="checkExpiredInterval">The check expired interval.</param>
    /// <param name="isExpiredFunction">The is expired function.</param>
    public Cache(int capacity, IEqualityComparer<TKey> comparer, TimeSpan checkExpiredInterval, Func<TKey, TValue, bool> isExpiredFunction)
    {
      CacheSettings configuration = new CacheSettings() { Capacity = capacity, CheckExpiredInterval = checkExpiredInterval };
      Initialize(configuration, comparer, isExpiredFunction);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
    /// </summary>
    /// <param name="configurationName">Name of the configuration from the config file.</param>
    /// <param name="capacity">The capacity, use 0 to allow any number of items.</param>
    /// <param name="checkExpiredInterval">The check expired interval in seconds, use 0 to never check.</param>
    /// <param name="initialDuration">The initial available time that the cache will hold each value for, use 0 for to default to the sliding duration.</param>
    /// <param name="slidingDuration">The maximum time each item will be hold without being accessed, use 0 for the initial to be the max duration not sliding.</param>
    /// <param name="comparer">The comparer used to determine equality between key values.</param>
    /// <param name="isExpiredFunction">Optional function to plugin to determine if an item is expired.</param>
    public Cache(string configurationName, int capacity = 0, int checkExpiredInterval = 0, int initialDuration = 0, int slidingDuration = 0, IEqualityComparer<TKey> comparer = null, Func<TKey, TValue, bool> isExpiredFunction = null)
      : this(new CacheSettings(configurationName, true, capacity, TimeSpan.FromSeconds(checkExpiredInterval), TimeSpan.FromSeconds(initialDuration), TimeSpan.FromSeconds(slidingDuration), false), comparer, isExpiredFunction)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Cache{TKey, TValue}"/> class.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="comparer">The comparer.</param>
    /// <param name="isExpiredFunction">The is expired function.</param>
    public Cache(ICacheSettings configuration, IEqualityComparer<TKey> comparer = null, Func<TKey, TValue, bool> isExpiredFunction = null)
    {
      this.Initialize(configuration, comparer, isExpiredFunction);
    }

    /// <summary>
    /// Initializes the specified configuration.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    /// <param name="comparer">The comparer.</param>
    /// <param name="isExpiredFunction">The is expired function.</param>
    protected void Initialize(ICacheSettings configuration, IEqualityComparer<TKey> comparer, Func<TKey, TValue, bool> isExpiredFunction)
    {
      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      if (configuration.Capacity < 0)
      {
        throw new ArgumentOutOfRangeException("configuration.Capacity");
      }

      if (configuration.CheckExpiredInterval < TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException("configuration.CheckExpiredInterval");
      }

      if (configuration.InitialDuration < TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException("configuration.InitialDuration");
      }

      if (configuration.SlidingDuration < TimeSpan.Zero)
      {
        throw new ArgumentOutOfRangeException("configuration.SlidingDuration");
      }

      // A periodic check needs an expiry function, so a positive interval without one is rejected.
      if (configuration.CheckExpiredInterval > TimeSpan.Zero && isExpiredFunction == null)
      {
        throw new ArgumentNullException("isExpiredFunction");
      }

      // The lock object is created even when the cache is disabled, because Clear and Dispose lock
      // on it.
      _sync = new object();
      _configuration = configuration;

      // When disabled, no dictionary is created and every operation does nothing, so gets always
      // miss.
      if (_configuration.Enabled == true)
      {
        if (comparer == null)
        {
          _comparer = EqualityComparer<TKey>.Default;
        }
        else
        {
          _comparer = comparer;
        }

        _items = new Dictionary<TKey, CacheEntry>(_comparer);
        _isExpiredFunction = isExpiredFunction;

        if (configuration.CheckExpiredInterval > TimeSpan.Zero && isExpiredFunction != null)
        {
          if (_checkExpiredTimer != null)
          {
            _checkExpiredTimer.Dispose();
          }

          // The timer first fires after one interval and then repeats at that interval.
          _checkExpiredTimer = new Timer(OnCheckExpiredTimer, null, configuration.CheckExpiredInterval, configuration.CheckExpiredInterval);
        }
      }
    }

    /// <summary>
    /// Gets the name of the trace category.
    /// </summary>
    /// <value>
    /// The name of the trace category.
    /// </value>
    protected static string TraceCategory { get; private set; }

    /// <summary>
    /// Gets the configuration.
    /// </summary>
    /// <value>The configuration.</value>
    public ICacheSettings Configuration
    {
      get { return _configuration; }
    }

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <value>The count.</value>
    public int Count
    {
      // Reads the dictionary without taking the lock.
      get { return _items == null ? 0 : _items.Count; }
    }

    /// <summary>
    /// The synchronization object.
    /// </summary>
    protected object _sync;

    /// <summary>
    /// Gets or sets the <typeparamref name="TValue"/> with the specified key.
    /// </summary>
    public TValue this[TKey key]
    {
      get
      {
        TValue result;
        // A missing or expired key yields the default value with no exception.
        this.TryGetValue(key, out result);
        return result;
      }

      set
      {
        this.SetValue(key, value);
      }
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public void Clear()
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      lock (_sync)
      {
        if (_configuration.Enabled == true)
        {
          _items.Clear();
          _head = null;
          _tail = null;
        }
      }
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns><c>true</c> if the key was found and removed, otherwise <c>false</c>.</returns>
    public bool Remove(TKey key)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      CacheEntry entry = null;
      bool contains = false;

      lock (_sync)
      {
        if (_configuration.Enabled == true)
        {
          contains = _items.TryGetValue(key, out entry);

          if (contains == true)
          {
            this.Remove(entry);
          }
        }
      }

      return contains;
    }

    /// <summary>
    /// Sets the specified key and value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public void SetValue(TKey key, TValue value)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      lock (_sync)
      {
        if (_configuration.Enabled == true)
        {
          CacheEntry entry = null;
          bool isHead = false;

          // A head hit skips the dictionary lookup; the head needs no move and no trim.
          if (_head != null && _comparer.Equals(_head.Key, key) == true)
          {
            isHead = true;
            entry = _head;
          }
          else
          {
            _items.TryGetValue(key, out entry);
          }

          if (entry == null)
          {
            // A new entry always gets the initial expiration, never a sliding one.
            entry = new CacheEntry(key) { Value = value, ExpireAt = this.CalculateInitialExpiration() };

            _items[key] = entry;
          }
          else
          {
            entry.Value = value;
            // Replacing a value restarts its expiration from the initial duration.
            entry.ExpireAt = this.CalculateInitialExpiration();
          }

          if (isHead == false)
          {
            this.SetMostRecentUsed(entry);

            // Runs after the move to the front, so the entry just set is never the one evicted.
            this.Trim(false);
          }
        }
      }
    }

    /// <summary>
    /// Tries the get value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns><c>true</c> if contains key, else <c>false</c>.</returns>
    public bool TryGetValue(TKey key, out TValue value)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      bool contains = false;
      CacheEntry entry = null;
      value = default(TValue);

      lock (_sync)
      {
        if (_configuration.Enabled == true)
        {
          // A head hit needs no move in the recency list.
          if (_head != null && _comparer.Equals(_head.Key, key) == true)
          {
            contains = true;
            entry = _head;
          }
          else
          {
            contains = _items.TryGetValue(key, out entry);

            if (contains == true)
            {
              this.SetMostRecentUsed(entry);
            }
          }

          if (contains == true)
          {
            // Expired entries are removed when read, so a read can shrink the cache.
            if (this.IsExpired(entry) == true)
            {
              contains = false;

              lock (_sync)
              {
                this.Remove(entry);
              }
            }
            else
            {
              value = entry.Value;
              // Sliding only pushes the expiry later; it never brings it forward.
              entry.ExpireAt = this.CalculateSlidingExpiration(entry.ExpireAt);
            }
          }
        }
      }

      return contains;
    }

    /// <summary>
    /// Calculates the initial expiration.
    /// </summary>
    /// <returns>The <see cref="System.DateTime"/>.</returns>
    protected DateTime CalculateInitialExpiration()
    {
      // Zero initial duration falls back to the sliding duration; both zero means the entry never
      // expires by time.
      if (_configuration.InitialDuration.Ticks <= 0)
      {
        if (_configuration.SlidingDuration.Ticks <= 0)
        {
          return DateTime.MaxValue;
        }
        else
        {
          // For example, a sliding duration of 30 seconds makes a new entry expire 30 seconds from
          // now.
          return DateTime.Now.Add(_configuration.SlidingDuration);
        }
      }
      else
      {
        return DateTime.Now.Add(_configuration.InitialDuration);
      }
    }

    /// <summary>
    /// Calculates the sliding expiration.
    /// </summary>
    /// <param name="currentExpireAt">The current expire at.</param>
    /// <returns>The <see cref="System.DateTime"/>.</returns>
    protected DateTime CalculateSlidingExpiration(DateTime currentExpireAt)
    {
      if (_configuration.SlidingDuration.Ticks > 0)
      {
        // For example, with 60 seconds sliding, an entry read now expires 60 seconds from now
        // unless it already expired later.
        DateTime sliding = DateTime.Now.Add(_configuration.SlidingDuration);

        if (sliding > currentExpireAt)
        {
          return sliding;
        }
      }

      return currentExpireAt;
    }

    /// <summary>
    /// Determines whether the specified entry is expired.
    /// </summary>
    /// <param name="entry">The entry.</param>
    /// <returns>
    ///   <c>true</c> if the specified entry is expired; otherwise, <c>false</c>.
    /// </returns>
    protected bool IsExpired(CacheEntry entry)
    {
      // Time is checked first, so the custom function is called only for entries not yet due by
      // time.
      return DateTime.Now > entry.ExpireAt || (_isExpiredFunction != null && _isExpiredFunction(entry.Key, entry.Value));
    }

    /// <summary>
    /// Sets the most recent used.
    /// </summary>
    /// <param name="entry">The entry.</param>
    protected void SetMostRecentUsed(CacheEntry entry)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (entry == null)
      {
        throw new ArgumentNullException("entry");
      }

      // The head is already most recent, so nothing moves.
      if (ReferenceEquals(entry, _head))
      {
        return;
      }

      // An empty list takes this entry as both ends.
      if (_head == null && _tail == null)
      {
        _head = entry;
        _tail = entry;
        return;
      }

      // Moving the tail to the front makes its predecessor the new tail.
      if (ReferenceEquals(entry, _tail))
      {
        _tail = entry.Previous;
      }

      if (entry.Previous != null)
      {
        entry.Previous.Next = entry.Next;
      }

      if (entry.Next != null)
      {
        entry.Next.Previous = entry.Previous;
      }

      // The old head now sits behind the new head in the list.
      if (_head != null)
      {
        _head.Previous = entry;
      }

      entry.Next = _head;

      _head = entry;
    }

    /// <summary>
    /// Trims the specified remove expired.
    /// </summary>
    /// <param name="removeExpired">if set to <c>true</c> [remove expired].</param>
    protected void Trim(bool removeExpired)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      int capacity;

      if (removeExpired == true)
      {
        // Expired entries are collected first and removed afterwards, because removal rewrites the
        // links the walk follows.
        Queue<CacheEntry> expiredItems = new Queue<CacheEntry>();
        CacheEntry item = _head;

        while (item != null)
        {
          if (this.IsExpired(item))
          {
            expiredItems.Enqueue(item);
          }

          item = item.Next;
        }

        while (expiredItems.Count > 0)
        {
          item = expiredItems.Dequeue();
          this.Remove(item);
        }
      }

      capacity = _configuration.Capacity;

      // Capacity 0 means unlimited, so no eviction happens.
      if (capacity > 0)
      {
        while (_items.Count > capacity)
        {
          // Removes least recently used entries until the count is back at capacity.
          this.Remove(_tail);
        }
      }
    }

    /// <summary>
    /// Removes the specified entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    protected void Remove(CacheEntry entry)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (entry == null)
      {
        throw new ArgumentNullException("entry");
      }

      // The key is removed from the dictionary before the list is unlinked; both must change
      // together under the lock.
      _items.Remove(entry.Key);

      // A single remaining entry is both head and tail, so both are cleared.
      if (ReferenceEquals(entry, _tail))
      {
        if (ReferenceEquals(entry, _head))
        {
          _head = null;
          _tail = null;
        }
        else
        {
          _tail = _tail.Previous;
          _tail.Next = null;
        }
      }
      else if (ReferenceEquals(entry, _head))
      {
        _head = entry.Next;
        _head.Previous = null;
      }
      else
      {
        entry.Previous.Next = entry.Next;
        entry.Next.Previous = entry.Previous;
        entry.Previous = null;
        entry.Next = null;
      }
    }

    /// <summary>
    /// Handles the CheckExpiredTimer event of the cache control.
    /// </summary>
    /// <param name="state">The state.</param>
    protected void OnCheckExpiredTimer(object state)
    {
      // If a previous check is still running, this tick is skipped rather than queued.
      if (Interlocked.CompareExchange(ref _isChecking, 1, 0) == 0)
      {
        try
        {
          lock (_sync)
          {
            // The timer can fire after Dispose has started, so the disposed flag is checked under
            // the lock.
            if (_disposed)
            {
              return;
            }

            this.Trim(true);
          }
        }
        finally
        {
          // Cleared in finally so an exception in a check does not stop all later checks.
          Interlocked.Exchange(ref _isChecking, 0);
        }
      }
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      lock (_sync)
      {
        // Only the first Dispose call does any work.
        if (_disposed == false)
        {
          _disposed = true;

          if (_checkExpiredTimer != null)
          {
            _checkExpiredTimer.Dispose();
            _checkExpiredTimer = null;
          }

          if (disposing == true)
          {
            _isExpiredFunction = null;

            if (_items != null)
            {
              _items.Clear();
            }

            _tail = null;
            _head = null;
          }
        }
      }
    }

    /// <summary>
    /// An entry held by the cache.
    /// </summary>
    public class CacheEntry
    {
      /// <summary>
      /// Gets the key.
      /// </summary>
      /// <value>The key.</value>
      public TKey Key { get; private set; }

      /// <summary>
      /// Gets or sets the value.
      /// </summary>
      /// <value>The value.</value>
      public TValue Value { get; set; }

      /// <summary>
      /// Gets or sets the entry for the less recently used element.
      /// </summary>
      /// <value>The previous.</value>
      internal CacheEntry Previous { get; set; }

      /// <summary>
      /// Gets or sets the entry for the more recently used element.
      /// </summary>
      /// <value>The next.</value>
      internal CacheEntry Next { get; set; }

      /// <summary>
      /// Gets or sets the expire at.
      /// </summary>
      /// <value>The expire at.</value>
      public DateTime ExpireAt { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="CacheEntry"/> class.
      /// </summary>
      /// <param name="key">The key.</param>
      public CacheEntry(TKey key)
      {
        this.Key = key;
      }
    }
  }
}
