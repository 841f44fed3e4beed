/*
 * Provides base64 encoding and decoding as lazy bit-by-bit sequences over a 64-character alphabet,
 * plus small helpers for sequences, arrays, equality, string builders, enum resource text and
 * events. The static constructor builds the Reverse table once, mapping ASCII characters back to
 * 6-bit values. DecodeBase64 reads that table, and TryDecodeBase64 wraps it with a length check
 * sized from the padding. Both IndexOf overloads use GenericEquals so null elements compare
 * without throwing.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace SourceCode
{
    internal static class UtilityExtensions
    {
        /// <summary>
        /// A character's position here is its 6-bit value, which EncodeBase64 indexes directly.
        /// </summary>
        private const string Into = @"ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        /// <summary>
        /// Covers ASCII only; -1 marks characters outside the alphabet.
        /// </summary>
        private static readonly short[] Reverse;

        static UtilityExtensions()
        {
            Reverse = new short[128];

            // Filled with -1 first so that any character not in the alphabet, including '=', reads
            // as invalid.
            for (int i = 0; i < Reverse.Length; i++) { Reverse[i] = -1; }

            {
                int i = 0;
                foreach (var c in Into)
                {
                    // For example 'A' maps to 0, 'a' to 26 and '/' to 63.
                    Reverse[c] = (byte) i++;
                }
            }
        }

        /// <summary>
        /// Attempt to decode the specified string as a base64 value.
        /// </summary>
        /// <param name="data">
        /// <c>OUT</c>: If the input is a base64 value, this is set
        /// to the decoded value.  If not set to <b>null</b>.
        /// </param>
        /// <returns>
        /// True iff the input was a base64 string, in which case <paramref name="data"/> is set.
        /// </returns>
        public static bool TryDecodeBase64(string base64, out byte[] data)
        {
            data = null;
            // Null input reports success and leaves data null.
            if (base64 == null) { return true; }
            if (base64 == string.Empty)
            {
                data = new byte[0];
                return true;
            }

            // Input must come in whole 4-character groups; other lengths return false with data
            // null.
            if (base64.Length % 4 != 0) { return false; }

            // figure out how many
            int size = base64.Length / 4 * 3;

            // strip end characters
            for (int i = base64.Length - 1; i > 0 && base64[i] == '='; i--)
            {
                // Each trailing '=' removes one byte, so "QUI=" gives 4/4*3 = 3, minus 1 = 2.
                size--;
            }

            data = new byte[size];

            // decode values
            int count = 0;
            // Decoding stops early at an invalid character, so count falls short and the result is
            // false, with data left partly filled.
            foreach (byte b in DecodeBase64(base64)) { data[count++] = b; }

            return count == size;
        }

        public static IEnumerable<byte> DecodeBase64(this IEnumerable<char> data)
        {
            // index collects the bits of the current output byte, and strip is the position (7
            // down to 0) where the next input bit lands.
            int index = 0;
            short value;
            int strip = 7;

            foreach (char c in data)
            {
                // '=' or any character outside the alphabet ends the sequence silently.
                if (c == '=') { break; }

                // handle invalid character
                if (c >= 128) { break; }
                value = Reverse[c];
                if (value == -1) { break; }

                // Moves the 6 bits of value one at a time, most significant first, and emits a
                // byte after every 8. Trailing bits that don't fill a byte are dropped; in "QQ==",
                // 'Q' (16) twice gives 01000001 = 65, and 4 bits are discarded.
                for (int mask = 0x20, i = 0; i < 6; mask >>= 1, i++)
                {
                    index |= (value & mask) / mask << strip--;
                    if (strip == -1)
                    {
                        yield return (byte) index;
                        strip = 7;
                        index = 0;
                    }
                }
            }
        }

        public static IEnumerable<char> EncodeBase64(this IEnumerable<byte> data)
        {
            // offset counts the bits already placed in the current 6-bit group (0 to 5), and index
            // accumulates that group.
            int offset = 0, index = 0;

            foreach (byte current in data)
            {
                for (int mask = 0x80, end = 7; end >= 0; mask >>= 1, end--)
                {
                    // Shifting 0x20 right by offset puts the bit at position 5 - offset, most
                    // significant first.
                    index |= ((current & mask) / mask) * 0x20 >> offset;
                    if ((offset = (1 + offset) % 6) == 0)
                    {
                        yield return Into[index];
                        index = 0;
                    }
                }
            }

            // Leftover bits, zero-filled below, form one final character.
            if (offset != 0) { yield return Into[index]; }

            // One input byte leaves offset 8 % 6 = 2 and two '='; two bytes leave 4 and one '=';
            // three leave 0 and none. Byte 65 encodes to "QQ==".
            switch (offset)
            {
                case 2: yield return '=';
                    goto case 4;

                case 4: yield return '=';
                    break;
            }
        }

        /// <summary>
        /// The first matching item ends the sequence and is not yielded.
        /// </summary>
        public static IEnumerable<T> Until<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
        {
            foreach (var item in enumerable)
            {
                if (predicate(item)) { yield break; }

                yield return item;
            }
        }

        public static bool CAS<T>(ref T location, T comparand, T newValue) where T : class
        {
            // True only when location held comparand by reference and was swapped for newValue.
            return comparand == Interlocked.CompareExchange(ref location, newValue, comparand);
        }

        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int i = 0;
            foreach (var element in source)
            {
                if (element.GenericEquals(value)) { return i; }
                i++;
            }

            return -1;
        }

        public static int IndexOf<T>(this IEnumerable<T> source, T value, int start)
        {
            int i = 0;
            foreach (var element in source)
            {
                // Matches before start are skipped, but the returned index still counts from the
                // start of source.
                if (element.GenericEquals(value) && i >= start) { return i; }
                i++;
            }

            return -1;
        }

        public static T[] SubArray<T>(this T[] data, int start, int length)
        {
            // handle negative start
            if (start < 0) { start = 0; }

            // trim at end
            int end = start + length;
            // A length running past the end is clamped; a start beyond the array gives an empty
            // result.
            if (end >= data.Length) { end = data.Length; }
            length = end - start;
            if (length <= 0) { return new T[0]; }

            // figure out the size of each element
            T[] sample = new T[length];
            // Bytes per element come from Buffer.ByteLength, which accepts only arrays of
            // primitive types.
            int size = Buffer.ByteLength(sample) / sample.Length;

            // blit into new array
            Buffer.BlockCopy(data, start * size, sample, 0, length * size);
            return sample;
        }

        public static bool GenericEquals(this object left, object right)
        {
            if (left == null && right == null) { return true; }
            if (left == null || right == null) { return false; }

            return left.Equals(right);
        }

        public static string FormatEnumValue(this object enumValue, ResourceManager resManager)
        {
            if (enumValue == null) { return null; }

            // format the enum value
            string key = enumValue.GetType().Name + "_" + enumValue;
            // The key has the form TypeName_Value, such as DayOfWeek_Monday; ToString is the
            // fallback when no resource matches.
            return resManager.GetString(key) ?? enumValue.ToString();
        }

        public static bool EndsWith(this StringBuilder builder, string data)
        {
            if (builder == null) { return false; }
            if (data == null) { return false; }

            if (builder.Length < data.Length) { return false; }

            for (int i = 0; i < data.Length; i++)
            {
                // Lines data[i] up against the builder's last data.Length characters.
                int check = builder.Length - data.Length + i;

                char left = data[i], right = builder[check];
                if (left != right) { return false; }
            }

            return true;
        }

        public static void Fire<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
        {
            if (handler != null) { handler(sender, args); }
        }
    }
}
