/*
 * Read-only list of a control type's methods: Load fills it from an archive, and callers read it
 * by position, by name or by enumeration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The methods of a control type.
	/// </summary>
	[DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ControlTypeMethodCollection : IEnumerable<ControlTypeMethod>
	{
		/// <summary>
		/// Owner passed to every method that Load creates.
		/// </summary>
		private readonly ControlType _controlType;
		private readonly List<ControlTypeMethod> _items = new List<ControlTypeMethod>();

		internal ControlTypeMethodCollection(ControlType controlType)
		{
			_controlType = controlType;
		}

		public int Count { get { return _items.Count; } }

		/// <summary>
		/// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
		/// </summary>
		public ControlTypeMethod this[int index] { get { return _items[index]; } }

		/// <summary>
		/// The method with the name, compared without regard to case, or null.
		/// </summary>
		public ControlTypeMethod this[string name]
		{
			// Returns the first match in load order when names repeat.
			get { return _items.Find(method => String.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public IEnumerator<ControlTypeMethod> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Clears first, so a second load replaces rather than appends; the Int32 read next
			// sets how many methods follow.
			_items.Clear();
			for (int count = ax.GetInt32(); count > 0; count--)
			{
				var method = new ControlTypeMethod(_controlType);
				method.Load(ax);
				_items.Add(method);
			}
		}
	}
}
