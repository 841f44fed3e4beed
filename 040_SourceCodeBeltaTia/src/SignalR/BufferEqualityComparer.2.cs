/*
 * Compares byte arrays by content so they can serve as keys in hashed collections. Equals settles
 * the reference, null and length cases in managed code and passes only equal-length, non-empty
 * arrays to the C runtime memcmp. GetHashCode mixes the length and every byte into the hash. One
 * shared instance is exposed through Default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode.BeltaTia.signalR
{
    [SuppressUnmanagedCodeSecurity]
    internal sealed class BufferEqualityComparer : IEqualityComparer<byte[]>
    {
        private BufferEqualityComparer()
        {
        }

        #region IEqualityComparer<byte[]> Members

        public bool Equals(byte[] x, byte[] y)
        {
            // The same reference, including both being null, counts as equal without reading any
            // bytes.
            if (x == y)
            {
                return true;
            }
            if (x == null)
            {
                return false;
            }
            if (y == null)
            {
                return false;
            }


            if (x.Length != y.Length)
            {
                return false;
            }
            // Two empty arrays are equal, and returning here keeps zero-length buffers away from
            // the native call.
            if (x.Length == 0)
            {
                return true;
            }

            return MemCompare(x, y, new IntPtr(x.Length)) == 0;
        }

        /// <summary>
        /// Null hashes to -1 and empty to 357. Example for {5}: 17 ^ 1 = 16, ×21 = 336, ^ 5 = 341,
        /// ×21 = 7161.
        /// </summary>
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

            unchecked
            {
                int size = Math.Min(128, obj.Length);
                uint hash = 17;

                hash ^= (uint)obj.Length;
                hash *= 21;
                for (int iter = 0; iter < obj.Length; iter++)
                {
                    hash ^= obj[iter];
                    hash *= 21;
                }

                return (int)hash;
            }
        }

        #endregion

        public static BufferEqualityComparer Default { get; } = new BufferEqualityComparer();

        /// <summary>
        /// memcmp is loaded from msvcrt, so Equals needs a Windows runtime that provides that
        /// library.
        /// </summary>
        [DllImport("msvcrt", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        static extern int MemCompare(byte[] b1, byte[] b2, IntPtr count);
    }
}
