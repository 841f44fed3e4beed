namespace SourceCode.Web.Api.Common.Caching
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using Logging;

  /// <summary>
  /// Manages a dictionary of variables that can be bound or retrieved from
  /// anywhere within an AppDomain (ie single host process).
  /// </summary>
  public class ApplicationCache : IApplicationCache
  {
    /// <summary>
    /// Every accessor shares this dictionary. It is not copied, so the caller that passed it in
    /// sees every change.
    /// </summary>
    private ConcurrentDictionary<object, object> _properties;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationCache"/> class.
    /// </summary>
    public ApplicationCache()
      : this(new ConcurrentDictionary<object, object>())
    {
      // This should never happen outside of a unit testing context, but
      // there's no point having a bunch of checks for ConcurrentDictionary<> 
      // being null in lots of places when it's already done here.
      DevLog.Warn("Cache initialized with explicit ConcurrentDictionary instance. This should only be done by tests.");
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationCache"/> class.
    /// </summary>
    /// <param name="configProperties">A wrapper for the application collection of key/value pairs.</param>
    public ApplicationCache(ConcurrentDictionary<object, object> configProperties)
    {
      // The dictionary must not be null. Later null checks on it only guard against this invariant
      // being broken elsewhere.
      Requires.NotNull(configProperties, nameof(configProperties));

      _properties = configProperties;
    }

    /// <summary>
    /// Adds the specified value onto the cache if it doesn't exist, and modifies the existing value.
    /// </summary>
    /// <param name="key">The key value to use while searching for an instance of <see cref="object"/>.</param>
    /// <param name="value">The value of the object instance to add or modify in the <see cref="ApplicationCache"/>.</param>
    public void AddOrUpdate(string key, bool value)
    {
      DevLog.WarnIfNull(_properties, "Cache dictionary is null. Ignoring AddOrUpdate('{0}', {1})", key, value);

      try
      {
        // The add factory's return value, the result of TryAdd, is what gets stored. When TryAdd
        // succeeds, the key ends up holding true instead of the value, because the outer call then
        // overwrites it. The update path stores the value itself.
        _properties?.AddOrUpdate(key, k => _properties.TryAdd(key, value), (k, currentValue) => _properties[key] = value);
      }
      catch (OverflowException ex)
      {
        // Supressing/discarding exceptions known to occur with an older version of .NET (4.0).
        // Ref: https://msdn.microsoft.com/en-us/library/ee378619.aspx
        DevLog.Warn(ex, "Ignoring AddOrUpdate('{0}', {1})", key, value);
      }
    }

    /// <summary>
    /// Adds the specified value onto the cache if it doesn't exist, and modifies the existing value.
    /// </summary>
    /// <param name="key">The key value to use while searching for an instance of <see cref="object"/>.</param>
    /// <param name="value">The value of the object instance to add or modify in the <see cref="ApplicationCache"/>.</param>
    public void AddOrUpdate(string key, object value)
    {
      DevLog.WarnIfNull(_properties, "Cache dictionary is null. Ignoring AddOrUpdate('{0}', {1})", key, value);

      try
      {
        // The same add path applies here. On a new key the cached entry may be the boolean from
        // TryAdd rather than the value, so a later Get<T> cast would fail and return null.
        _properties?.AddOrUpdate(key, k => _properties.TryAdd(key, value), (k, currentValue) => _properties[key] = value);
      }
      catch (OverflowException ex)
      {
        // Supressing/discarding exceptions known to occur with an older version of .NET (4.0).
        // Ref: https://msdn.microsoft.com/en-us/library/ee378619.aspx
        DevLog.Warn(ex, "Ignoring AddOrUpdate('{0}', {1})", key, value);
      }
    }

    /// <summary>
    /// Adds the specified value onto the cache if it doesn't exist, and modifies the existing value.
    /// </summary>
    /// <param name="key">The key value to use while searching for an instance of <see cref="T"/>.</param>
    /// <param name="value">The value of the object instance to add or modify in the <see cref="ApplicationCache"/>.</param>
    /// <typeparam name="T">A reference type.</typeparam>
    public void AddOrUpdate<T>(string key, T value)
      where T : class
    {
      DevLog.WarnIfNull(_properties, "Cache dictionary is null. Ignoring AddOrUpdate('{0}', {1})", key, value);

      try
      {
        // Same add and update pattern as the other overloads.
        _properties?.AddOrUpdate(key, k => _properties.TryAdd(key, value), (k, currentValue) => _properties[key] = value);
      }
      catch (OverflowException ex)
      {
        // Supressing/discarding exceptions known to occur with an older version of .NET (4.0).
        // Ref: https://msdn.microsoft.com/en-us/library/ee378619.aspx
        DevLog.Warn(ex, "Ignoring AddOrUpdate('{0}', {1})", key, value);
      }
    }

    /// <summary>
    /// Adds the specified object into the cache using the key.
    /// The key must be a string and must not be empty, the value can be any type.
    /// If the key already exists in the cache, then it will merge the two cache values together.
    /// </summary>
    /// <typeparam name="T">The structure type of the value to add to the cache.</typeparam>
    /// <param name="value">The value to add to the cache.</param>
    /// <param name="key">The key for the cache item. This can't be empty.</param>
    public void AddOrUpdateStruct<T>(string key, T value)
      where T : struct
    {
      // Unlike the reference-type overloads, this one rejects blank keys and a null dictionary
      // before writing anything.
      if (_properties == null)
      {
        DevLog.Warn("Cache dictionary is null. Ignoring AddOrUpdate('{0}', {1})", key, value);
        return;
      }

      if (string.IsNullOrWhiteSpace(key))
      {
        DevLog.Warn("Blank key was provided. Ignoring AddOrUpdateStruct('{0}', {1})", key, value);
        return;
      }

      try
      {
        // For new keys, GetStruct may then find a boxed bool and hit the InvalidCastException
        // branch, which returns default(T).
        _properties?.AddOrUpdate(key, k => _properties.TryAdd(key, value), (k, currentValue) => _properties[key] = value);
      }
      catch (OverflowException ex)
      {
        // Supressing/discarding exceptions known to occur with an older version of .NET (4.0).
        // Ref: https://msdn.microsoft.com/en-us/library/ee378619.aspx
        DevLog.Warn(ex, "Ignoring AddOrUpdate('{0}', {1})", key, value);
      }
    }

    /// <summary>
    /// Retrieves an instance of <see cref="object"/> from the <see cref="ApplicationCache"/>.
    /// </summary>
    /// <param name="key">The key value to use while searching for an instance of <see cref="object"/>.</param>
    /// <param name="defaultValue">Default value to return if key doesn't exist in cache.</param>
    /// <returns>Returns an instance of <see cref="object"/> from the cache, if it exists; otherwise <code>null</code>.</returns>
    public T Get<T>(string key, T defaultValue)
      where T : class
    {
      // A missing key or a stored null gives defaultValue. A value of the wrong type gives null
      // instead, not defaultValue.
      if (!_properties.TryGetValue(key, out object value) || value == null)
      {
        return defaultValue;
      }

      return value as T ?? default(T);
    }

    /// <summary>
    /// Retrieves a value from the cache if it exists or returns <paramref name="defaultValue"/> if no match is found.
    /// The value in the cache must be of the same type T otherwise an InvalidCastException will be thrown.
    /// </summary>
    /// <typeparam name="T">The structure type of the value to get from the cache.</typeparam>
    /// <param name="key">The key for the cache item.</param>
    /// <param name="defaultValue">The value to be returned if the cache does not contain the key.</param>
    /// <returns>The value from the cache that corresponds to the key, otherwise the default value.</returns>
    public T GetStruct<T>(string key, T defaultValue)
      where T : struct
    {
      if (string.IsNullOrWhiteSpace(key))
      {
        DevLog.Warn("Empty key was provided to cache lookup; returning default value.");
        return defaultValue;
      }

      object obj = null;
      if (_properties?.TryGetValue(key, out obj) != true || obj == null)
      {
        return defaultValue;
      }

#pragma warning disable HAA0502 // Explicit new reference type allocation
      try
      {
        // Unboxing needs the exact stored type. For example, an int stored under a key and read as
        // a long throws, and the catch then returns default(T), not defaultValue.
        return (T)obj;
      }
      catch (InvalidCastException ex)
      {
        DevLog.Warn(ex, "Failed to retrieve '{0}' from cache.", key);
        return default(T);
      }
#pragma warning restore HAA0502 // Explicit new reference type allocation
    }

    /// <summary>
    /// Retrieves a primitive value from the cache, converting a stored value of another primitive
    /// type; a missing key or a value that does not convert gives <paramref name="defaultValue"/>.
    /// </summary>
    public T GetPrimitive<T>(string key, T defaultValue)
      where T : struct
    {
      return GetPrimitive(key, (T?)defaultValue) ?? defaultValue;
    }

    /// <summary>
    /// Retrieves a nullable primitive value from the cache, as <see cref="GetPrimitive{T}(string, T)"/> does.
    /// </summary>
    public T? GetPrimitive<T>(string key, T? defaultValue)
      where T : struct
    {
      object obj = null;
      if (string.IsNullOrWhiteSpace(key) || _properties?.TryGetValue(key, out obj) != true || obj == null)
      {
        return defaultValue;
      }

      if (obj is T value)
      {
        return value;
      }

      try
      {
        return (T)Convert.ChangeType(obj, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
      }
      catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
      {
        DevLog.Warn(ex, "Failed to retrieve '{0}' from cache.", key);
        return defaultValue;
      }
    }

    /// <summary>
    /// Takes a snapshot of this cache and copies it to a destination cache.
    /// </summary>
    /// <param name="destinationCache">An instance of <see cref="IApplicationCache"/>, by ref.</param>
    /// <returns>Returns <code>true</code> if copy operation succeeded; <code>false</code> otherwise.</returns>
    public bool TryCopyTo(ref IApplicationCache destinationCache)
    {
      if (destinationCache == null)
      {
        DevLog.Warn("Cannot copy to destination cache because it is null.");
        return false;
      }

      if (_properties == null)
      {
        DevLog.Warn("Cannot copy to destination cache because property dictionary is null.");
        return false;
      }

      try
      {
        // Enumerating a ConcurrentDictionary does not lock it, so writes made during the copy may
        // or may not be included.
        foreach (KeyValuePair<object, object> pair in _properties)
        {
          // Non-string keys throw InvalidCastException. Entries copied before that point stay in
          // the destination, and the method returns false.
          destinationCache.AddOrUpdate((string)pair.Key, pair.Value);
        }

        return true;
      }
      catch (Exception ex)
      {
        DevLog.Warn(ex, "Failed to copy cache.");
        return false;
      }
    }
  }
}
