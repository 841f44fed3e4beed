using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// Scope that can be used to guard against infinite recursion caused
  /// by visiting the same node multiple times.
  /// </summary>
  public sealed class ExecuteScope
  {
    private readonly Dictionary<INamedItem, Dictionary<RuntimeTypeHandle, object>> _visited = new Dictionary<INamedItem, Dictionary<RuntimeTypeHandle, object>>();
    
    /// <summary>
    /// Thread static, so every nested call on a thread shares one scope and one cache; other
    /// threads only see it through Propogate.
    /// </summary>
    [ThreadStatic]
    private static ExecuteScope _current;

    /// <summary>
    /// Gets or sets if the current scope if any. The scope is 
    /// thread static which means that recursive algorithms use the 
    /// same scope and share the same results cache.
    /// </summary>
    public static ExecuteScope Current
    {
      get { return _current; }
      set { _current = value; }
    }

    /// <summary>
    /// Opens a new scope if there is no current scope.
    /// The scope should then be disposed.
    /// </summary>
    public static IDisposable Open()
    {
      // Only the outermost caller gets a disposable; nested callers get null. Disposing it clears
      // the scope for the whole thread.
      if(_current == null)
      {
        _current = new ExecuteScope();
        return new CloseDisposable();
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Propogates the current active scope to the worker thread
    /// if and only iff the <c>ExecuteScope.Current</c> is set
    /// </summary>
    /// <param name="worker"></param>
    /// <returns></returns>
    public static Action Propogate(Action worker)
    {
      if (_current == null) return worker;

      ExecuteScope current = _current;
      // Installs the captured scope on whichever thread runs the worker and restores that thread's
      // prior scope afterwards, even when the worker throws.
      return () =>
      {
        ExecuteScope prev = _current;
        _current = current;

        try
        {
          worker();
        }
        finally
        {
          _current = prev;
        }
      };
    }

    /// <summary>
    /// Executes the supplied function within the context of the
    /// supplied item if and only if <c>ExecuteScope</c> is current.
    /// This method will prevent recursive calls to the supplied
    /// funtion and return a cached value INSTEAD of calling visit
    /// method.
    /// </summary>
    /// <typeparam name="TItem">The INamedItem being visited</typeparam>
    /// <typeparam name="TValue">The Value that should be returned</typeparam>
    /// <param name="item">Item being visited</param>
    /// <param name="visit">Method that performs the actuall visit</param>
    /// <returns></returns>
    public static TValue Execute<TItem, TValue>(TItem item, Func<TItem, TValue> visit)
      where TItem : INamedItem
    {
      if(_current == null)
      {
        // No Current execute scope. Just execute the visit method
        // this means no protection will be offered.
        return visit(item);
      }

      // A current execute scope is set. All calls to visit with item
      // for the same type of TValue will use the first visit result.
      // In effect this will prevent infinite recursion.
      return _current.ShouldVisitImpl<TItem, TValue>(item, visit);
    }

    private TValue ShouldVisitImpl<TItem, TValue>(TItem item, Func<TItem, TValue> visit)
      where TItem : INamedItem
    {
      // Results are cached per item and per result type, so visiting the same item for a different
      // TValue runs again.
      var typeHandle = typeof(TValue).TypeHandle;

      lock (_visited)
      {
        Dictionary<RuntimeTypeHandle, object> mapping;
        object mappedValue;

        if (_visited.TryGetValue(item, out mapping))
        {
          // If we have visited the mapping at least once.
          if (mapping.TryGetValue(typeHandle, out mappedValue))
          {
            // We have a mapping. Value has already been visited. Just return mapped value
            return (TValue)mappedValue;
          }
        }
        else
        {
          _visited.Add(item, mapping = new Dictionary<RuntimeTypeHandle, object>());
        }

        // Cache a placeholder so a re-entrant visit of this item returns it instead of recursing.
        mapping.Add(typeHandle, default(TValue));
      }

      // The visit runs outside the lock so a recursive or concurrent visit cannot block on it. A
      // re-entrant or concurrent visit of an item whose first visit has not yet returned gets the
      // placeholder value instead of running again.
      var returnValue = visit(item);
      lock(_visited)
      {
        // The first lock added this item's mapping with a placeholder; the result replaces it.
        _visited[item][typeHandle] = returnValue;
      }

      return (TValue)returnValue;
    }

    /// <summary>
    /// Implementation detail
    /// </summary>
    class CloseDisposable : IDisposable
    {
      /// <summary>
      /// Clears the current thread's scope; disposing on a different thread leaves the opener's
      /// scope in place.
      /// </summary>
      public void Dispose()
      {
        ExecuteScope.Current = null;
      }
    }
  }
}
