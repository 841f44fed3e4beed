using System;
using System.Diagnostics;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Represents a single atom in a formal namespace, where the atom is either a property or a property and item within another
	/// property.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay}")]
	public sealed class FormalNamespaceAtom
	{
		private String DebuggerDisplay
		{
			get { return ToString(); }
		}


		/// <summary>
		/// Gets the name of the property This is never null.
		/// </summary>
		public String PropertyName { get; private set; }

		/// <summary>
		/// Gets the name of the item within the property by the name of <see cref="PropertyName"/>.
		/// </summary>
		public String ItemName { get; private set; }


		/// <summary>
		/// Initializes a new instance of the <see cref="FormalNamespaceAtom"/> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <exception cref="ArgumentNullException"><paramref name="propertyName"/> is <b>null</b> or an empty string.</exception>
		public FormalNamespaceAtom(String propertyName)
		{
			// ArgumentNullException is thrown for an empty string too, not only for null.
			if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
			PropertyName = propertyName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FormalNamespaceAtom"/> class.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="itemName">Name of the item within the property.</param>
		/// <exception cref="ArgumentNullException"><paramref name="propertyName"/> is <b>null</b> or an empty string.</exception>
		public FormalNamespaceAtom(String propertyName, String itemName)
		{
			if (String.IsNullOrEmpty(propertyName)) throw new ArgumentNullException("propertyName");
			PropertyName = propertyName;
			// ItemName may be null or empty. FormalNamespace treats both as "no item", but Equals
			// and ToString tell them apart.
			ItemName = itemName;
		}
		

		/// <summary>
		/// Gets the hash code of the object.
		/// </summary>
		public override Int32 GetHashCode()
		{
			// A null item hashes as 0. An empty item gets the ordinal hash of "", which can differ
			// from a null item's, in line with Equals.
			Int32[] hashCodes =
			{
				StringComparer.Ordinal.GetHashCode(PropertyName),
				ItemName == null ? 0 : StringComparer.Ordinal.GetHashCode(ItemName),
			};
			return AdvancedMath.CombineHashCodes(hashCodes);
		}

		/// <summary>
		/// Determines whether a given object is equal to this one.
		/// </summary>
		/// <param name="obj">The object to compare this one with.</param>
		/// <returns><b>true</b> if the specified object is equal to this one.</returns>
		public override Boolean Equals(Object obj)
		{
			var other = obj as FormalNamespaceAtom;
			// The comparison is ordinal and case-sensitive, unlike FormalNamespace's own
			// case-insensitive check on root and object.
			return other != null
				&& String.Equals(other.PropertyName, PropertyName, StringComparison.Ordinal)
				&& String.Equals(other.ItemName, ItemName, StringComparison.Ordinal);
		}


		/// <summary>
		/// Gets the string representation of the atom.
		/// </summary>
		public override String ToString()
		{
			if (ItemName == null) return PropertyName;
			// The output is not escaped, so names that contain '.' cannot be told apart in this
			// output.
			return PropertyName + "." + ItemName;
		}
	}
}
