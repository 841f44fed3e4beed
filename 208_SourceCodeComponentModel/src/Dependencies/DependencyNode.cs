/*
 * Represents one graph entry: a key plus a mutable list of the keys it points to, with enumeration
 * yielding those keys directly. Index and LowLink are scratch fields for cycle detection, and
 * every constructor and Reset set them back to -1. Equals and GetHashCode compare keys with the
 * default comparer, while DependencyNodeEqualityComparer compares keys with a supplied comparer.
 */
namespace SourceCode.ComponentModel.Dependencies
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class DependencyNode<TKey> : IEnumerable<TKey>
  {
    public TKey Key { get; private set; }
    public IList<TKey> Dependencies { get; private set; }

    /// <summary>
    /// -1 marks a node as not yet visited; FindCycles calls Reset on every node before each search,
    /// so values left from an earlier run are never reused.
    /// </summary>
    internal int Index = -1;
    internal int LowLink = -1;

    internal DependencyNode(TKey key)
    {
      this.Key = key;
      this.Dependencies = new List<TKey>();
      this.Reset();
    }

    internal DependencyNode(TKey key, params TKey[] dependencies)
    {
      this.Key = key;
      this.Dependencies = new List<TKey>(dependencies);
      this.Reset();
    }

    internal DependencyNode(TKey key, IEnumerable<TKey> dependencies)
    {
      this.Key = key;
      this.Dependencies = new List<TKey>(dependencies);
      this.Reset();
    }

    internal void Reset()
    {
      this.Index = -1;
      this.LowLink = -1;
    }

    public override string ToString()
    {
      return string.Format("{0} {{{1}}}", this.Key, string.Join(", ", this.Dependencies.Select(x => x == null ? "<null>" : x.ToString()).ToArray()));
    }

    /// <summary>
    /// This override ignores any custom key comparer the graph was built with; code that needs that
    /// comparer uses DependencyNodeEqualityComparer instead.
    /// </summary>
    public override bool Equals(object obj)
    {
      var other = obj as DependencyNode<TKey>;
      return other != null && EqualityComparer<TKey>.Default.Equals(this.Key, other.Key);
    }

    public override int GetHashCode()
    {
      return EqualityComparer<TKey>.Default.GetHashCode(this.Key);
    }


    public IEnumerator<TKey> GetEnumerator()
    {
      return this.Dependencies.GetEnumerator();
    }

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Lets a node be passed where a key is expected; a null node throws instead of converting to a
    /// default key.
    /// </summary>
    public static implicit operator TKey(DependencyNode<TKey> value)
    {
      if (value == null)
      {
        throw new ArgumentNullException("value");
      }

      return value.Key;
    }
  }

  internal sealed class DependencyNodeEqualityComparer<TKey> : IEqualityComparer<DependencyNode<TKey>>
  {
    IEqualityComparer<TKey> _comparer;

    public DependencyNodeEqualityComparer(IEqualityComparer<TKey> comparer)
    {
      _comparer = comparer;
    }

    public bool Equals(DependencyNode<TKey> x, DependencyNode<TKey> y)
    {
      if (x == null && y == null)
      {
        return true;
      }
      else if (x == null || y == null)
      {
        return false;
      }

      return _comparer.Equals(x.Key, y.Key);
    }

    /// <summary>
    /// Null nodes all hash to -1, which fits Equals treating two nulls as equal.
    /// </summary>
    public int GetHashCode(DependencyNode<TKey> obj)
    {
      if (obj == null)
      {
        return -1;
      }

      return _comparer.GetHashCode(obj.Key);
    }
  }
}
