/*
 * Groups dependency nodes into one unit marked as either a cycle or a parallel set, and records
 * the keys that the group's members depend on. The membership and dependency sets are internal, so
 * only code in the same assembly can fill them. Dependencies reports only the dependency keys that
 * lie outside the group. Both sets use the comparers supplied at construction, so all membership
 * tests follow those comparers.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.ComponentModel.Dependencies
{
	public class DependencyAggregateNode<TKey> : IEnumerable<DependencyNode<TKey>>
	{
		IEqualityComparer<TKey> _keyComparer;
		IEqualityComparer<DependencyNode<TKey>> _nodeComparer;
		internal HashSet<DependencyNode<TKey>> Items { get; private set; }
		internal HashSet<TKey> InternalDependencies { get; private set; }

		public bool IsCyclic { get; private set; }

		public IEnumerable<TKey> Keys
		{
			get { return this.Items.Select(x => x.Key); }
		}

		public IEnumerable<TKey> Dependencies
		{
			get
			{
				// A new set is built with the key comparer, so ExceptWith drops the group's own
				// keys under the same equality. For example, members {A, B} with internal
				// dependencies {B, C} yield {C}. Because a fresh set is returned on each call,
				// callers cannot change InternalDependencies through it.
				var ret = new HashSet<TKey>(InternalDependencies, _keyComparer);
				ret.ExceptWith(this.Items.Select(x => x.Key));
				return ret;
			}
		}

		internal DependencyAggregateNode(bool isCyclic, IEqualityComparer<TKey> keyComparer, IEqualityComparer<DependencyNode<TKey>> nodeComparer)
		{
			this.IsCyclic = isCyclic;
			this._keyComparer = keyComparer;
			this._nodeComparer = nodeComparer;
			this.Items = new HashSet<DependencyNode<TKey>>(nodeComparer);
			this.InternalDependencies = new HashSet<TKey>(keyComparer);
		}

		internal DependencyAggregateNode<TKey> Clone()
		{
			// The copy gets new sets with the same comparers but holds the same node objects, so
			// changes to a node are visible through both copies.
			var ret = new DependencyAggregateNode<TKey>(this.IsCyclic, this._keyComparer, this._nodeComparer);
			foreach (var item in this.Items) ret.Items.Add(item);
			foreach (var key in this.InternalDependencies) ret.InternalDependencies.Add(key);
			return ret;
		}

		public override string ToString()
		{
			// Doubled braces are literal braces in the format string, giving output such as
			// "Cycle({A, B} depends on {C})". Null nodes, null keys and null dependencies print as
			// "<null>".
			return string.Format(@"{0}({{{1}}} depends on {{{2}}})",
				this.IsCyclic ? @"Cycle" : @"Parallel",
				string.Join(@", ", this.Items.Select(x => x != null && x.Key != null ? x.Key.ToString() : @"<null>").ToArray()),
				string.Join(@", ", this.Dependencies.Select(x => x == null ? @"<null>" : x.ToString()).ToArray()));
		}

		public IEnumerator<DependencyNode<TKey>> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
