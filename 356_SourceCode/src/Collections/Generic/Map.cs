using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Collections.Generic
{
  /// <summary>
  /// A generic map class with support M:M relationships between source and target items.
  /// </summary>
  public class Map<TSource, TTarget>
  {
    /// <summary>
    /// Each association is stored in both dictionaries so it can be looked up from either side.
    /// Every mutator updates both.
    /// </summary>
    int _count;
    IEqualityComparer<TSource> _sourceComparer;
    IEqualityComparer<TTarget> _targetComparer;
    IDictionary<TSource, HashSet<TTarget>> _sourceMappings;
    IDictionary<TTarget, HashSet<TSource>> _targetMappings;

    public Map() : this(null, null) { }
    public Map(IEqualityComparer<TSource> sourceComparer, IEqualityComparer<TTarget> targetComparer)
    {
      // Null comparers fall back to the defaults. Both dictionaries and every inner set then use
      // the same equality rules for their type.
      if (sourceComparer == null)
        sourceComparer = EqualityComparer<TSource>.Default;
      if (targetComparer == null)
        targetComparer = EqualityComparer<TTarget>.Default;

      _sourceComparer = sourceComparer;
      _targetComparer = targetComparer;
      _sourceMappings = new Dictionary<TSource, HashSet<TTarget>>(_sourceComparer);
      _targetMappings = new Dictionary<TTarget, HashSet<TSource>>(_targetComparer);
    }

    /// <summary>
    /// Gets the number of associations in the Map.
    /// </summary>
    public int Count { get { return _count; } }

    /// <summary>
    /// Adds an association between a source and target.
    /// </summary>
    public bool Add(TSource source, TTarget target)
    {
      bool ret = false;
      HashSet<TTarget> sourceTargets = null;
      HashSet<TSource> targetSources = null;

      if (!_sourceMappings.TryGetValue(source, out sourceTargets))
      {
        // Inner sets hold the other side's values, so they take that side's comparer.
        sourceTargets = new HashSet<TTarget>(_targetComparer);
        _sourceMappings[source] = sourceTargets;
      }
      // Adding a pair that already exists returns false and leaves Count unchanged.
      if (!sourceTargets.Contains(target))
      {
        sourceTargets.Add(target);
        ret = true;
      }

      if (!_targetMappings.TryGetValue(target, out targetSources))
      {
        targetSources = new HashSet<TSource>(_sourceComparer);
        _targetMappings[target] = targetSources;
      }
      if (!targetSources.Contains(source))
      {
        targetSources.Add(source);
        ret = true;
      }
      if (ret)
        _count++;

      return ret;
    }

    /// <summary>
    /// Removes an association between a source and target.
    /// </summary>
    public bool Remove(TSource source, TTarget target)
    {
      bool ret = false;
      HashSet<TTarget> targets = null;
      HashSet<TSource> sources = null;

      // The assignment inside the condition leaves ret false when the source is unknown or does
      // not hold the target. Emptied inner sets stay in place; the lookup methods treat them as
      // absent by checking Count.
      if (_sourceMappings.TryGetValue(source, out targets) && (ret = targets.Contains(target)))
      {
        if ((ret = targets.Remove(target)))
        {
          if (_targetMappings.TryGetValue(target, out sources) && sources.Contains(source))
          {
            sources.Remove(source);
          }
        }
      }

      if (ret)
        _count--;

      return ret;
    }

    /// <summary>
    /// Removes all the associations with the specified source.
    /// </summary>
    public bool RemoveSource(TSource source)
    {
      HashSet<TTarget> targets = null;
      HashSet<TSource> sources = null;
      if (_sourceMappings.TryGetValue(source, out targets) && targets.Count > 0)
      {
        // Reverse sets that become empty are dropped, so the target no longer appears in either
        // dictionary.
        foreach (var target in targets)
        {
          if (_targetMappings.TryGetValue(target, out sources))
          {
            sources.Remove(source);
            if (sources.Count == 0)
            {
              _targetMappings.Remove(target); //cleanup
            }
          }
        }
        // Each target in the set was one association, so Count falls by the size of the set.
        _count -= targets.Count;
        _sourceMappings.Remove(source);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Removes all the associations with the specified target.
    /// </summary>
    public bool RemoveTarget(TTarget target)
    {
      HashSet<TSource> sources = null;
      HashSet<TTarget> targets = null;
      if (_targetMappings.TryGetValue(target, out sources) && sources.Count > 0)
      {
        foreach (var source in sources)
        {
          if (_sourceMappings.TryGetValue(source, out targets))
          {
            targets.Remove(target);
            if (targets.Count == 0)
            {
              _sourceMappings.Remove(source); //cleanup
            }
          }
        }
        _count -= sources.Count;
        _targetMappings.Remove(target);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Clears all the associations in the Map.
    /// </summary>
    public void Clear()
    {
      _count = 0;
      _targetMappings.Clear();
      _sourceMappings.Clear();
    }

    /// <summary>
    /// Determines whether the specified source target association exists in the Map.
    /// </summary>
    public bool Contains(TSource source, TTarget target)
    {
      // Only the source side is consulted, since both sides hold the same pairs.
      HashSet<TTarget> targets = null;
      if (_sourceMappings.TryGetValue(source, out targets) && targets.Contains(target))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gets the targets associated with the specified source.
    /// </summary>
    public bool TryGetTargets(TSource source, out ICollection<TTarget> targets)
    {
      HashSet<TTarget> sourceTargets = null;
      if (_sourceMappings.TryGetValue(source, out sourceTargets) && sourceTargets.Count > 0)
      {
        // Returns a snapshot, so later changes to the map do not show in it. Because it is an
        // array, calling Add on it throws NotSupportedException.
        targets = sourceTargets.ToArray(); //make a copy
        return true;
      }
      // On a miss the out value is an empty list, never null.
      targets = new List<TTarget>();
      return false;
    }

    /// <summary>
    /// Gets the sources associated with the specified target.
    /// </summary>
    public bool TryGetSources(TTarget target, out ICollection<TSource> sources)
    {
      HashSet<TSource> targetSources = null;
      if (_targetMappings.TryGetValue(target, out targetSources) && targetSources.Count > 0)
      {
        sources = targetSources.ToArray(); //make a copy
        return true;
      }
      sources = new List<TSource>();
      return false;
    }
  }
}
