namespace SourceCode.ComponentModel.Dependencies
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class DependencyGraph<TKey>
  {
    volatile Dictionary<TKey, DependencyNode<TKey>> _lookup;

    volatile Dictionary<TKey, DependencyNode<TKey>> _reverseLookup;

    IEqualityComparer<TKey> _keyComparer;
    IEqualityComparer<DependencyNode<TKey>> _nodeComparer;
    List<DependencyAggregateNode<TKey>> _results;

    internal List<DependencyAggregateNode<TKey>> Results
    {
      get
      {
        return _results;
      }
    }

    /// <summary>
    /// Dependents ie. Input -> Output
    /// </summary>
    internal Dictionary<TKey, DependencyNode<TKey>> Lookup
    {
      get
      {
        return _lookup;
      }
    }

    /// <summary>
    /// Reverse Dependents ie. Output -> Input
    /// </summary>
    internal Dictionary<TKey, DependencyNode<TKey>> ReverseLookup
    {
      get
      {
        return _reverseLookup;
      }
    }

    public IEnumerable<DependencyNode<TKey>> DependencyNodes
    {
      get
      {
        return _lookup.Values;
      }
    }

    public DependencyGraph() : this(null)
    {
    }

    public DependencyGraph(IEqualityComparer<TKey> equalityComparer)
    {
      _keyComparer = equalityComparer ?? EqualityComparer<TKey>.Default;
      _nodeComparer = new DependencyNodeEqualityComparer<TKey>(_keyComparer);
      _lookup = new Dictionary<TKey, DependencyNode<TKey>>(_keyComparer);
      _reverseLookup = new Dictionary<TKey, DependencyNode<TKey>>(_keyComparer);
      _results = new List<DependencyAggregateNode<TKey>>();

      Dirty = false;
    }

    public bool Dirty { get; private set; }

    public void Add(TKey key, IEnumerable<TKey> dependencies)
    {
      Add(new DependencyNode<TKey>(key, dependencies));
    }

    public void Add(TKey key, params TKey[] dependencies)
    {
      Add(new DependencyNode<TKey>(key, dependencies));
    }

    public void Add(DependencyNode<TKey> node)
    {
      DependencyNode<TKey> n;

      lock (_lookup)
      {
        if (_lookup.TryGetValue(node.Key, out n))
        {
          // append new dependencies
          foreach (TKey dependency in node.Dependencies)
          {
            if (!n.Dependencies.Contains(dependency))
            {
              n.Dependencies.Add(dependency);
              Dirty = true;
            }

            UpdateReverseLookup(dependency, node.Key);
          }
        }
        else
        {
          _lookup.Add(node.Key, node);
          Dirty = true;

          foreach (TKey dependency in node.Dependencies)
          {
            UpdateReverseLookup(dependency, node.Key);
          }
        }
      }
    }

    void UpdateReverseLookup(TKey dependencyKey, TKey nodeKey)
    {
      DependencyNode<TKey> rn;

      if (!_reverseLookup.TryGetValue(dependencyKey, out rn))
      {
        _reverseLookup.Add(dependencyKey, new DependencyNode<TKey>(dependencyKey, nodeKey));
        Dirty = true;
      }
      else if (!rn.Dependencies.Contains(nodeKey))
      {
        rn.Dependencies.Add(nodeKey);
        Dirty = true;
      }
    }

    public void Remove(params TKey[] key)
    {
      foreach (var k in key)
      {
        Remove(k);
      }
    }

    public void Remove(TKey key)
    {
      DependencyNode<TKey> n;
      
      lock (_lookup)
      {
        if (_reverseLookup.TryGetValue(key, out n))
        {
          // remove incoming dependency
          foreach (var d in n)
          {
            if (_lookup[d].Dependencies.Remove(key))
            {
              Dirty = true;
            }
          }
        }

        if (_lookup.TryGetValue(key, out n))
        {
          // remove outgoing dependency
          foreach (var d in n)
          {
            if (_reverseLookup[d].Dependencies.Remove(key))
            {
              Dirty = true;
            }
          }
        }

        if (_lookup.Remove(key))
        {
          Dirty = true;
        }

        if (_reverseLookup.Remove(key))
        {
          Dirty = true;
        }
      }
    }

    public IEnumerable<TKey> GetDependencies(TKey key, bool recursive)
    {
      return new HashSet<TKey>(GetDependenciesRecursive(key, recursive, new HashSet<TKey>()));
    }

    internal IEnumerable<TKey> GetDependents(TKey key, bool recursive, HashSet<TKey> seen)
    {
      return new HashSet<TKey>(GetDependentsRecursive(key, recursive, seen));
    }

    public IEnumerable<TKey> GetDependents(TKey key, bool recursive)
    {
      return new HashSet<TKey>(GetDependentsRecursive(key, recursive, new HashSet<TKey>()));
    }

    public IEnumerable<TKey> GetAll(TKey key, bool recursive)
    {
      HashSet<TKey> seen = new HashSet<TKey>();
      HashSet<TKey> keys = new HashSet<TKey>(GetDependenciesRecursive(key, recursive, seen));

      foreach (TKey d in GetDependentsRecursive(key, recursive, new HashSet<TKey>()))
      {
        keys.Add(d);
      }

      keys.Add(key);
      return keys;
    }

    IEnumerable<TKey> GetDependenciesRecursive(TKey key, bool recursive, HashSet<TKey> seen)
    {
      lock (_lookup)
      {
        DependencyNode<TKey> value;

        if (seen.Add(key) && _lookup.TryGetValue(key, out value))
        {
          yield return value.Key;

          foreach (TKey child in value.Dependencies)
          {
            if (!seen.Contains(child))
            {
              yield return child;
            }

            if (recursive)
            {
              foreach (TKey d in GetDependenciesRecursive(child, recursive, seen))
              {
                yield return d;
              }
            }
          }
        }
      }
    }

    IEnumerable<TKey> GetDependentsRecursive(TKey key, bool recursive, HashSet<TKey> seen)
    {
      lock (_lookup)
      {
        DependencyNode<TKey> value;

        if (seen.Add(key) && _reverseLookup.TryGetValue(key, out value))
        {
          yield return value.Key;

          foreach (TKey child in value.Dependencies)
          {
            if (!seen.Contains(child))
            {
              yield return child;
            }

            if (recursive)
            {
              foreach (TKey d in GetDependentsRecursive(child, recursive, seen))
              {
                yield return d;
              }
            }
          }
        }
      }
    }

    public IEnumerable<DependencyAggregateNode<TKey>> Resolve()
    {
      lock (_lookup)
      {
        if (!this.Dirty)
        {
          return _results.ToList();
        }

        Dictionary<TKey, DependencyNode<TKey>> lookUp = _lookup;
        HashSet<HashSet<TKey>> cycles = this.FindCycles(lookUp);
        Queue<DependencyAggregateNode<TKey>> aggregates = new Queue<DependencyAggregateNode<TKey>>();
        HashSet<DependencyNode<TKey>> remnants = this.CreateCycleAggregates(lookUp, cycles, aggregates);
        cycles.Clear();

        this.CreateNonCycleAggregates(lookUp, aggregates, remnants);
        remnants.Clear();

        // DO NOT edit the results kept in the variable @aggregates and the remnant in @remnant queue as they directly reference the lookup data
        _results = aggregates.ToList();
        this.Dirty = false;

        return _results;
      }
    }

    internal HashSet<HashSet<TKey>> FindCycles(Dictionary<TKey, DependencyNode<TKey>> lookup)
    {
      HashSet<HashSet<TKey>> buckets = new HashSet<HashSet<TKey>>();
      Stack<DependencyNode<TKey>> stack = new Stack<DependencyNode<TKey>>();
      int index = 0;

      foreach (DependencyNode<TKey> n in lookup.Values)
      {
        n.Reset();
      }

      foreach (DependencyNode<TKey> n in lookup.Values)
      {
        if (n.Index < 0)
        {
          this.StrongConnect(lookup, buckets, stack, ref index, n);
        }
      }

      return buckets;
    }

    internal void StrongConnect(Dictionary<TKey, DependencyNode<TKey>> lookup, HashSet<HashSet<TKey>> buckets, Stack<DependencyNode<TKey>> stack, ref int index, DependencyNode<TKey> v)
    {
      v.LowLink = v.Index = index;
      index++;
      stack.Push(v);

      foreach (TKey child in v.Dependencies.Where(x => lookup.ContainsKey(x)))
      {
        var c = lookup[child];
        if (c.Index < 0)
        {
          StrongConnect(lookup, buckets, stack, ref index, c);
          v.LowLink = Math.Min(v.LowLink, c.LowLink);
        }
        else if (stack.Contains(c, _nodeComparer))
        {
          v.LowLink = Math.Min(v.LowLink, c.Index);
        }
      }

      // aggregate into a bucket if we have found a 'root' node
      if (v.LowLink == v.Index)
      {
        HashSet<TKey> keys = new HashSet<TKey>(_keyComparer);
        DependencyNode<TKey> d;

        do
        {
          keys.Add((d = stack.Pop()).Key);
        }
        while (!_nodeComparer.Equals(v, d));

        if (keys.Count > 0)
        {
          buckets.Add(keys);
        }
      }
    }

    internal HashSet<DependencyNode<TKey>> CreateCycleAggregates(Dictionary<TKey, DependencyNode<TKey>> lookup, HashSet<HashSet<TKey>> buckets, Queue<DependencyAggregateNode<TKey>> aggregates)
    {
      // remove any cycle aggregation to identify remaining independent packages
      HashSet<DependencyNode<TKey>> remnants = new HashSet<DependencyNode<TKey>>(lookup.Values, _nodeComparer);

      foreach (HashSet<TKey> bucket in buckets)
      {
        DependencyAggregateNode<TKey> aggregate = new DependencyAggregateNode<TKey>(bucket.Count > 1, _keyComparer, _nodeComparer);
        aggregates.Enqueue(aggregate);

        foreach (TKey b in bucket.Where(x => lookup.ContainsKey(x)))
        {
          DependencyNode<TKey> node = lookup[b];
          remnants.Remove(node);

          aggregate.Items.Add(node);

          foreach (TKey d in node.Dependencies)
          {
            aggregate.InternalDependencies.Add(d);
          }
        }
      }

      return remnants;
    }

    internal void CreateNonCycleAggregates(Dictionary<TKey, DependencyNode<TKey>> lookup, Queue<DependencyAggregateNode<TKey>> aggregates, HashSet<DependencyNode<TKey>> remnants)
    {
      foreach (var remnant in remnants)
      {
        DependencyAggregateNode<TKey> aggregate = new DependencyAggregateNode<TKey>(false, _keyComparer, _nodeComparer);
        aggregates.Enqueue(aggregate);
        aggregate.Items.Add(remnant);

        foreach (TKey r in remnant.Dependencies)
        {
          aggregate.InternalDependencies.Add(r);
        }
      }
    }
  }
}
