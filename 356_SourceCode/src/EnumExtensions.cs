using System;

namespace SourceCode
{
	/// <summary>
	/// Extension methods for various enum functions.
	/// </summary>
	public static class EnumExtensions
	{
		/// <summary>
		/// Checks to see whether a flag enum has the flag set depending on whether other opperation shave been performed on it.
		/// </summary>
		/// <param name="originalValue">The original value.</param>
		/// <param name="checkValue">The value to see if it's been set.</param>
		/// <returns>True if the value is set, otherwise false.</returns>
		public static bool Contains(this Enum originalValue, Enum checkValue)
		{
			// Both values are widened to ulong, so enums with different underlying types can be
			// mixed.
			ulong original = Convert.ToUInt64(originalValue);
			ulong compare = Convert.ToUInt64(checkValue);

			// Every bit of checkValue must be set; a checkValue of zero always returns true.
			return (original & compare) == compare;
		}
	}
}
