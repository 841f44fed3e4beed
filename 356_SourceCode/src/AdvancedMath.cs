using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Collections.Hashing;
using System.Collections;

namespace SourceCode
{
	/// <summary>
	/// Provides some advanced math functions.
	/// </summary>
	/// <remarks>
	/// These methods are especially usefull for building effective hash functions.
	/// </remarks>
	public static class AdvancedMath
	{
		/// <summary>
		/// Combines the raw HashCode value of each object within a params set using bit
		/// shifting to form a reasonable hash code value.
		/// </summary>
		/// <param name="hashCodes">A list of objects to combine hash codes together.</param>
		public static int CombineHashCodes(params int[] hashCodes)
		{
			// Rotating before each XOR makes the result depend on order, so (1,2) and (2,1) hash
			// differently.
			int hashCode = 0;

			foreach (int hc in hashCodes)
				hashCode = RotateLeft(hashCode, 3) ^ hc;

			return hashCode;
		}

		/// <summary>
		/// Takes all objects in a list and builds a hashcode using RotateLeft with all of
		/// objects in the list.
		/// </summary>
		/// <param name="objects">A list of objects to calculate a hashcode for.</param>
		/// <returns>An int representing the combined hashcode value of all the objects passed in either via an IEnumerable or params.</returns>
		public static int CalculateHashCode(IEnumerable objects)
		{
			// Null gets a fixed nonzero value so that it differs from an empty sequence, which
			// hashes to 0.
			if (objects == null) return 1162167621;

			// A string is hashed as a whole and not as a sequence of chars.
			if (objects is string) return GetHashCode(objects);

			return objects.Cast<object>().Aggregate(0, (cur, item) => RotateLeft(cur, 3) ^ GetHashCode(item));
		}

		/// <summary>
		/// Takes a single object and gets the hashcode from it.
		/// </summary>
		/// <param name="obj">An object to calculate a hash code from.</param>
		/// <returns>An int representing the hash code of the object, or 1162167621 if the object is null.</returns>
		private static int GetHashCode(object obj)
		{
			if (obj == null) return 1162167621;

			// An int is used as it is, so CalculateHashCode(1, 2) equals CombineHashCodes(1, 2).
			if (obj is int) return ((int)obj);

			// Ordinal hashing does not depend on the current culture.
			if (obj is string) return StringComparer.Ordinal.GetHashCode(obj);

			if (obj is byte[]) return SBoxHashCodeGenerator.Default.GetHashCode(0, (byte[])obj);

			// Nested sequences are hashed recursively, so a sequence that contains itself does not
			// terminate.
			if (obj is IEnumerable) return CalculateHashCode((IEnumerable)obj);

			return obj.GetHashCode();
		}

		/// <summary>
		/// Takes all objects in a list and builds a hashcode using RotateLeft with all of
		/// objects in the list.
		/// </summary>
		/// <param name="objects">A list of objects to calculate a hashcode for.</param>
		/// <returns>An int representing the combined hashcode value of all the objects passed in either via an IEnumerable or params.</returns>
		public static int CalculateHashCode(params object[] objects)
		{
			return CalculateHashCode((IEnumerable)objects);
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the left the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An unsigned integer that has had its bits rotated left.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted left by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateRight.
		/// </remarks>
		public static uint RotateLeft(this uint value, int bits)
		{
			// Without this check, 32 - 0 would shift by 32, which C# masks to 0, giving value |
			// value; the result is the same, but only because of that.
			if (bits == 0) return value;

			if (bits < 0) return value.RotateRight(-bits);

			// After the modulo, multiples of 32 reach the shift with bits at 0, and the masked
			// shift by 32 still returns value unchanged.
			bits %= 32;
			// Example: rotating 0x80000001 left by 1 gives 0x00000003.
			return (((uint)value) << bits) | (((uint)value) >> (32 - bits));
		}


		/// <summary>
		/// Rotates the binary digits of an integer to the right the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An unsigned integer that has had its bits rotated right.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted right by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateLeft.
		/// </remarks>
		public static uint RotateRight(this uint value, int bits)
		{
			if (bits == 0) return value;

			if (bits < 0) return value.RotateLeft(-bits);

			bits %= 32;
			return (((uint)value) >> bits) | (((uint)value) << (32 - bits));
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the left the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An unsigned integer that has had its bits rotated left.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted left by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateRight.
		/// </remarks>
		public static ulong RotateLeft(this ulong value, int bits)
		{
			if (bits == 0) return value;

			if (bits < 0) return value.RotateRight(-bits);

			bits %= 64;
			return (((ulong)value) << bits) | (((ulong)value) >> (64 - bits));
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the right the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An unsigned integer that has had its bits rotated right.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted right by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateLeft.
		/// </remarks>
		public static ulong RotateRight(this ulong value, int bits)
		{
			if (bits == 0) return value;

			if (bits < 0) return value.RotateLeft(-bits);

			bits %= 64;
			return (((ulong)value) >> bits) | (((ulong)value) << (64 - bits));
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the left the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An integer that has had its bits rotated left.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted left by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateRight.
		/// </remarks>
		public static int RotateLeft(this int value, int bits)
		{
			// The rotation is done on the unsigned form so that the sign bit wraps around instead
			// of being smeared by an arithmetic shift.
			return (int)((uint)value).RotateLeft(bits);
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the right the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An integer that has had its bits rotated right.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted right by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateLeft.
		/// </remarks>
		public static int RotateRight(this int value, int bits)
		{
			return (int)((uint)value).RotateRight(bits);
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the left the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An integer that has had its bits rotated left.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted left by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateRight.
		/// </remarks>
		public static long RotateLeft(this long value, int bits)
		{
			return (long)((ulong)value).RotateLeft(bits);
		}

		/// <summary>
		/// Rotates the binary digits of an integer to the right the specifies amount of bits.
		/// </summary>
		/// <param name="value">The value to rotate.</param>
		/// <param name="bits">The number of bits to shift by.</param>
		/// <returns>An integer that has had its bits rotated right.</returns>
		/// <remarks>
		/// This method does not shift in any other values, for example a float with digits, 0101
		/// shifted right by 1 will equal 1010.
		/// <para/>
		/// A negative value of bits will produce the same result as a corresponding RotateLeft.
		/// </remarks>
		public static long RotateRight(this long value, int bits)
		{
			return (long)((ulong)value).RotateRight(bits);
		}
	}
}
