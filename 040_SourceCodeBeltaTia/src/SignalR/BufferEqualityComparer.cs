/*
 * Compares byte arrays by content, using the C runtime memcmp once both arrays are non-null,
 * equally long and non-empty. Hashes come from an xor-then-multiply pass over the length and every
 * byte, so equal contents give equal hashes. One shared instance is exposed through Default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace SourceCode.BeltaTia.SignalR
{
    [SuppressUnmanagedCodeSecurity]
    internal sealed class BufferEqualityComparer : IEqualityComparer<byte[]>
    {
        public static BufferEqualityComparer Default
        {
            get;
        } = new BufferEqualityComparer();

        [DllImport("msvcrt", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]

        private static extern int MemCompare(byte[] b1, byte[] b2, IntPtr count);

        private BufferEqualityComparer()
        {
        }

        public bool Equals(byte[] x, byte[] y)
        {
            // The same reference, including two nulls, counts as equal before any null check.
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

            // Zero-length arrays are equal without a native call.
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

            // Seeding with the length gives arrays of different lengths different starting states;
            // the uint multiplication wraps in the default unchecked context.
            uint hash = 17;

            hash = hash ^ (uint)obj.Length;
            hash = hash * 21;

            for (int i = 0; i < obj.Length; i++)
            {
                hash = hash ^ obj[i];
                hash = hash * 21;
            }

            return (int)hash;
        }
    }
}
