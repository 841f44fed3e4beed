/*
 * Compares named items with equality and hash functions given at construction. Three shared
 * instances exist: Default requires both Equals and an equal Id, TrueEquality uses only Equals and
 * GetHashCode, and Fast also treats items as equal when they share a model and the same non-zero
 * Id.
 */
namespace SourceCode.ComponentModel
{
	using System;
	using System.Collections.Generic;
	

	/// <summary>
	/// Equality comparer based on the <see cref="INamedItem"/> identifier.
	/// </summary>
	public class EqualsIdComparer : IEqualityComparer<INamedItem>
	{
        readonly static Func<INamedItem, INamedItem, bool> _defaultEquals =
            (x, y) => x.Equals(y) && x.Id == y.Id;

        readonly static Func<INamedItem, int> _defaultHashCode =
            x => AdvancedMath.CalculateHashCode(x.GetHashCode(), x.Id);

        readonly static Func<INamedItem, INamedItem, bool> _noIdEquals =
            (x, y) => x.Equals(y);

        readonly static Func<INamedItem, int> _noIdHashCode =
            x => x.GetHashCode();

        readonly static Func<INamedItem, INamedItem, bool> _shallowEquals =
            (x, y) => ReferenceEquals(x, y) ||((x.Model != null && ReferenceEquals(x.Model, y.Model))
                && x.Id == y.Id && x.Id != 0)
                || x.Equals(y);

        /// <summary>
        /// Items with no model or with Id 0 hash by their reference when they are referable, and
        /// otherwise by their own hash. Other items hash by Id XOR a constant, so two items with
        /// the same model and Id get the same hash.
        /// </summary>
        readonly static Func<INamedItem, int> _shallowHashCode =
            (x) => (x.Model == null || x.Id == 0) ? x is IReferableItem ? ( x as IReferableItem).GetReference().GetHashCode() : x.GetHashCode() : unchecked((int)x.Id) ^ 1168718212;


		public static readonly EqualsIdComparer Default = new EqualsIdComparer(_defaultEquals, _defaultHashCode);
        public static readonly EqualsIdComparer TrueEquality = new EqualsIdComparer(_noIdEquals, _noIdHashCode);
        public static readonly EqualsIdComparer Fast = new EqualsIdComparer(_shallowEquals, _shallowHashCode);

        Func<INamedItem, INamedItem, bool> _eq;
        Func<INamedItem, int> _hc;

		/// <summary>
		/// Initializes a new instance of <see cref="EqualsIdComparer"/>.
		/// </summary>
		public EqualsIdComparer( Func<INamedItem,INamedItem,bool> eq, Func<INamedItem, int> hc)
		{
            _eq = eq;
            _hc = hc;
		}

		#region IEqualityComparer<INamedItem> Members

		public bool Equals(INamedItem x, INamedItem y)
		{
			// Nulls are settled here, so the delegates never receive a null argument.
			if (x == null && y == null)
				return true;
			if (x == null || y == null)
				return false;

            return _eq( x, y );
		}

		public int GetHashCode(INamedItem obj)
		{
			if (obj == null)
                return 1162167621; 

            return _hc( obj );
		}
		#endregion
	}
}
