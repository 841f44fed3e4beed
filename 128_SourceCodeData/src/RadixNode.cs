/*
 * Stores values under sequences of key parts as a compressed prefix tree. Each node keeps a run of
 * key parts in _key, an optional value marked by _isLeaf, and children in a small hash table of
 * buckets, each child filed under the first part of its own run. Add walks down from a child of
 * the called node, splitting a run wherever a new key diverges or ends inside it. TryGetValue
 * follows the same path, using _bloom to skip bucket scans that cannot match.
 */
namespace SourceCode.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class RadixNode<TKeyPart, TValue>
    {
        /// <summary>
        /// Three parallel arrays: entry i of Keys, Values and HashCodes describes the same child,
        /// and null arrays mean the bucket is empty.
        /// </summary>
        private struct Bucket
        {
            public TKeyPart[] Keys;
            public RadixNode<TKeyPart, TValue>[] Values;
            public uint[] HashCodes;
        }

        /// <summary>
        /// Clears the sign bit so every stored hash is non-negative and the modulo yields a valid
        /// bucket index.
        /// </summary>
        private const int RemoveSignMask = 0x7FFFFFFF;
        private const int DefaultSize = 2;

        private List<TKeyPart> _key;
        private TValue _value;
        private bool _isLeaf;
        private Bucket[] _children;
        /// <summary>
        /// OR of the hash codes of every child added here; a hash with any bit outside it cannot
        /// belong to a child.
        /// </summary>
        private uint _bloom;
        private readonly IEqualityComparer<TKeyPart> _comparer;

        public int MaxKeysPerBucket
        {
            get { return _children.Max(x => x.HashCodes != null ? x.HashCodes.Length : 0); }
        }

        public RadixNode()
            : this(null)
        {
        }

        public RadixNode(IEqualityComparer<TKeyPart> equalityComparer)
        {
            _comparer = equalityComparer ?? EqualityComparer<TKeyPart>.Default;
            _children = new Bucket[DefaultSize];
        }

        private RadixNode(IEqualityComparer<TKeyPart> equalityComparer, Bucket[] children)
        {
            _comparer = equalityComparer ?? EqualityComparer<TKeyPart>.Default;
            _children = children;
        }

        /// <summary>
        /// Returns the child filed under key, or files a new empty one; each caller then passes
        /// that node to Add, which gives it a run.
        /// </summary>
        private RadixNode<TKeyPart, TValue> GetChildNode(TKeyPart key)
        {
            var keyPartHashCode = (uint)(_comparer.GetHashCode(key) & RemoveSignMask);

            var childIndex = (uint)((long)(ulong)keyPartHashCode % _children.Length);

            var children = _children[childIndex];
            if (children.Keys != null)
            {
                for (var i = 0; i < children.Keys.Length; i++)
                {
                    if (_comparer.Equals(children.Keys[i], key))
                    {
                        return children.Values[i];
                    }
                }
            }

            var result = new RadixNode<TKeyPart, TValue>(_comparer);

            AddChild(key, result, keyPartHashCode);

            return result;
        }

        private void AddChild(TKeyPart key, RadixNode<TKeyPart, TValue> value)
        {
            AddChild(key, value, (uint)(_comparer.GetHashCode(key) & RemoveSignMask));
        }

        /// <summary>
        /// A bucket already holding three or more keys triggers Grow first, and the index is
        /// recomputed because the bucket count changed.
        /// </summary>
        private void AddChild(TKeyPart key, RadixNode<TKeyPart, TValue> value, uint hashCode)
        {
            var childIndex = (uint)((long)(ulong)hashCode % _children.Length);

            var children = _children[childIndex];
            if (children.Keys != null && children.Keys.Length > DefaultSize)
            {
                Grow();
                childIndex = (uint)((long)(ulong)hashCode % _children.Length);
            }

            AddToEntry(ref _children[childIndex], key, value, hashCode);
        }

        /// <summary>
        /// Rebuilds at one and a half times the larger of the bucket count and the distinct hash
        /// count, then refiles every child; two buckets with three distinct hashes become three
        /// times three over two, four buckets.
        /// </summary>
        private void Grow()
        {
            var childHashCodes = new HashSet<uint>(_children.Where(x => x.Keys != null).SelectMany(x => x.HashCodes));
            var newChildren = new Bucket[Math.Max(_children.Length, childHashCodes.Count) * 3 / 2];

            for (var i = 0; i < _children.Length; i++)
            {
                var entry = _children[i];
                if (entry.Keys != null)
                {
                    for (var j = 0; j < entry.Keys.Length; j++)
                    {
                        var newEntryIndex = ((long)(ulong)entry.HashCodes[j] % newChildren.Length);
                        AddToEntry(ref newChildren[newEntryIndex], entry.Keys[j], entry.Values[j], entry.HashCodes[j]);
                    }
                }
            }

            _children = newChildren;
        }

        /// <summary>
        /// Grows all three arrays by one together so they stay parallel; ORing the hash again when
        /// Grow refiles a child leaves _bloom unchanged.
        /// </summary>
        private void AddToEntry(ref Bucket entry, TKeyPart key, RadixNode<TKeyPart, TValue> value, uint hashCode)
        {
            _bloom |= hashCode;

            if (entry.HashCodes == null)
            {
                entry.Keys = new[] { key };
                entry.HashCodes = new[] { hashCode };
                entry.Values = new[] { value };
            }
            else
            {
                var length = entry.Keys.Length;
                {
                    System.Array.Resize(ref entry.Keys, length + 1);
                    System.Array.Resize(ref entry.HashCodes, length + 1);
                    System.Array.Resize(ref entry.Values, length + 1);
                }

                entry.Keys[length] = key;
                entry.HashCodes[length] = hashCode;
                entry.Values[length] = value;
            }
        }

        /// <summary>
        /// An empty key is rejected like a null one; the first part only selects a child, so the
        /// called node itself never takes a run or value here.
        /// </summary>
        public void Add(IEnumerable<TKeyPart> key, TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            using (var keyEnumerator = key.GetEnumerator())
            {
                if (!keyEnumerator.MoveNext())
                {
                    throw new ArgumentNullException("key");
                }

                var nextNode = GetChildNode(keyEnumerator.Current);

                nextNode.Add(keyEnumerator, value);
            }
        }

        private void Add(IEnumerator<TKeyPart> keyEnumerator, TValue value)
        {
            if (_key == null)
            {
                AddFirst(keyEnumerator, value);
            }
            else
            {
                AddAnother(keyEnumerator, value);
            }
        }

        /// <summary>
        /// Uses do-while because Current already holds the routing part, which becomes the run's
        /// first element; key a,b,c arriving under a gives run a,b,c and a leaf.
        /// </summary>
        private void AddFirst(IEnumerator<TKeyPart> keyEnumerator, TValue value)
        {
            var keyParts = new List<TKeyPart>();

            do
            {
                var key = keyEnumerator.Current;

                keyParts.Add(key);
            }
            while (keyEnumerator.MoveNext());

            _key = keyParts;
            _value = value;
            _isLeaf = true;
        }

        /// <summary>
        /// Example: run a,b,c holding v1 and key a,b with v2; both parts match, the key ends at
        /// index 2, SplitAt(2) moves c and v1 to a child, and this node keeps a,b with v2.
        /// </summary>
        private void AddAnother(IEnumerator<TKeyPart> keyEnumerator, TValue value)
        {
            for (var index = 0; index < _key.Count; index++)
            {
                // On divergence the run keeps its matched prefix, the old tail moves to one child
                // and the new key's rest goes to another.
                if (!_comparer.Equals(_key[index], keyEnumerator.Current))
                {
                    SplitAt(index);

                    // We can be sure that the key part slice for the added key here
                    // will not exist in the sequence as we have just split the node
                    var newChildNode = GetChildNode(keyEnumerator.Current);

                    newChildNode.Add(keyEnumerator, value);

                    return;
                }

                if (!keyEnumerator.MoveNext())
                {
                    // The keys ran out on a matching key part. We need to split
                    // after the match position and set this as a leaf
                    index++;

                    // A key ending exactly at the run's end either duplicates a leaf, which
                    // throws, or turns an inner node into a leaf.
                    if (index == _key.Count)
                    {
                        // Raise an exception if this is a duplicate
                        if (_isLeaf)
                        {
                            throw new InvalidOperationException("Key already exists.");
                        }
                    }
                    else
                    {
                        SplitAt(index);
                    }

                    _value = value;
                    _isLeaf = true;

                    return;
                }
            }

            // We found a matching piece of the key, but we have not reached the end
            // of all possibilities yet. Recurse that this needs to work its way
            // down the tree
            var nextNode = GetChildNode(keyEnumerator.Current);

            nextNode.Add(keyEnumerator, value);
        }

        /// <summary>
        /// Moves the tail from index on, with value, leaf flag, children and bloom, into a new
        /// child filed under _key[index], leaving this node an inner node holding the prefix.
        /// </summary>
        private void SplitAt(int index)
        {
            var keyPart = _key[index];

            var newChildNode = new RadixNode<TKeyPart, TValue>(_comparer);

            newChildNode._isLeaf = _isLeaf;
            newChildNode._value = _value;
            newChildNode._children = _children;
            // The tail is copied here, before RemoveRange truncates the run below.
            newChildNode._key = new List<TKeyPart>(_key.Skip(index));
            newChildNode._bloom = _bloom;

            // Reset before AddChild so the new table and bloom hold only the moved child.
            _bloom = 0;
            _children = new Bucket[DefaultSize];

            AddChild(keyPart, newChildNode);

            _value = default(TValue);
            _isLeaf = false;

            _key.RemoveRange(index, _key.Count - index);
            _key.TrimExcess();
        }

        /// <summary>
        /// Unlike Add, an empty key is not an error and just reports no value.
        /// </summary>
        public bool TryGetValue(IEnumerable<TKeyPart> key, out TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            using (var keyEnumerator = key.GetEnumerator())
            {
                if (!keyEnumerator.MoveNext())
                {
                    value = default(TValue);
                    return false;
                }

                return TryGetValue(keyEnumerator, out value);
            }
        }

        /// <summary>
        /// Compares the run part by part, advancing the key after each match. Run a,b with key a,b
        /// ends with hasMore false and i at 2, so a leaf returns its value; key a,b,c ends with
        /// hasMore true on c, which is sought among the children; key a alone stops with i at 1 and
        /// fails.
        /// </summary>
        private bool TryGetValue(IEnumerator<TKeyPart> key, out TValue value)
        {
            RadixNode<TKeyPart, TValue> childNode;

            var hasMore = true;

            var i = 0;
            // A node without a run skips matching and goes straight to its children.
            if (_key != null)
            {
                for (; i < _key.Count & hasMore; hasMore = hasMore && key.MoveNext(), i++)
                {
                    if (!_comparer.Equals(_key[i], key.Current))
                    {
                        value = default(TValue);
                        return false;
                    }
                }
            }

            if (hasMore)
            {
                if (TryGetEntry(key.Current, out childNode))
                {
                    return childNode.TryGetValue(key, out value);
                }
            }
            else if (_isLeaf && i == _key.Count)
            {
                value = _value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        private bool TryGetEntry(TKeyPart key, out RadixNode<TKeyPart, TValue> result)
        {
            var hashCode = (uint)(_comparer.GetHashCode(key) & RemoveSignMask);

            // Example: with _bloom 0110 in binary, hash 0011 masks to 0010, which differs, so no
            // child has that hash.
            if ((_bloom & hashCode) != hashCode)
            {
                // Definitely not in set.
                result = null;
                return false;
            }

            var childIndex = (uint)((long)(ulong)hashCode % _children.Length);

            var children = _children[childIndex];
            if (children.Keys != null)
            {
                for (var i = 0; i < children.Keys.Length; i++)
                {
                    if (_comparer.Equals(children.Keys[i], key))
                    {
                        result = children.Values[i];
                        return true;
                    }
                }
            }

            result = null;
            return false;
        }
    }
}
