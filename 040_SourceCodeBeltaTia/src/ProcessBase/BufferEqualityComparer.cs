/*
 * Compares byte arrays by content, so they can serve as dictionary or set keys. Equals settles the
 * reference, null and length cases in managed code and passes equal-length, non-empty arrays to
 * the C runtime memcmp. GetHashCode folds the length and every byte into an unsigned accumulator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode.BeltaTia.ProcessBase
{
    [SuppressUnmanagedCodeSecurity]
    internal sealed class BufferEqualityComparer : IEqualityComparer<byte[]>
    {
        public static BufferEqualityComparer Default { get; } = new BufferEqualityComparer();

        /// <summary>
        /// Native memcmp from msvcrt; it returns zero when the first count bytes of both arrays
        /// match.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MemCompare(byte[] b1, byte[] b2, IntPtr count);

        private BufferEqualityComparer() { }

        public bool Equals(byte[] x, byte[] y)
        {
            if (x == y)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.Length != y.Length)
            {
                return false;
            }

            // Two empty arrays are equal without calling into native code.
            if (x.Length == 0)
            {
                return true;
            }

            return MemCompare(x, y, new IntPtr(x.Length)) == 0;
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null)
            {
                return -1;
            }

            if (obj.Length == 0)
            {
                return 357;
            }

            int mixinLength = Math.Min(128, obj.Length);

            uint s = 17;

            // For the array {1}: 17 ^ 1 = 16, and 16 * 21 = 336; then 336 ^ 1 = 337, and 337 * 21
            // = 7077. Overflow wraps here instead of throwing.
            unchecked
            {
                s ^= (uint)obj.Length;
                s = s * 21;

                for (int x = 0; x < obj.Length; x++)
                {
                    s ^= obj[x];
                    s = s * 21;
                }
            }

            return (int)s;
        }
    }
}
