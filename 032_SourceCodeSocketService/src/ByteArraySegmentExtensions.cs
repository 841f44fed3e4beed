/*
 * Extension helpers that read and write bytes and integers at offsets counted from an
 * ArraySegment's start, and flatten segments into plain arrays. Integers use BitConverter and thus
 * the machine's byte order. Offsets are checked only against the underlying array, not the
 * segment's Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SocketService
{
    internal static class ByteArraySegmentExtensions
    {
        public static byte GetByte(this ArraySegment<byte> seg, int offset)
        {
            // E.g. a segment starting at 10 with offset 2 reads array index 12.
            var index = seg.Offset + offset;
            return seg.Array[index];
        }

        public static uint GetUInt32(this ArraySegment<byte> seg, int offset)
        {
            var index = seg.Offset + offset;
            return BitConverter.ToUInt32(seg.Array, index);
        }

        public static ushort GetUInt16(this ArraySegment<byte> seg, int offset)
        {
            var index = seg.Offset + offset;
            return BitConverter.ToUInt16(seg.Array, index);
        }

        public static void Set(this ArraySegment<byte> seg, uint value, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, seg.Array, seg.Offset + offset, 4);
        }

        public static void Set(this ArraySegment<byte> seg, ushort value, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, seg.Array, seg.Offset + offset, 2);
        }

        public static void Set(this ArraySegment<byte> seg, byte value, int offset)
        {
            seg.Array[seg.Offset + offset] = value;
        }

        public static byte[] ToByteArray(this ArraySegment<byte> seg)
        {
            // A segment covering its whole array returns that same array without copying, so later
            // writes to either are shared.
            if (seg.Offset == 0 && seg.Count == seg.Array.Length)
                return seg.Array;

            var array = new byte[seg.Count];
            Buffer.BlockCopy(seg.Array, seg.Offset, array, 0, seg.Count);
            return array;
        }

        /// <summary>
        /// Copies segments in order into a new array of exactly length bytes, e.g. segments of 3
        /// and 5 bytes with length 6 give 3 then 3; if the segments hold fewer bytes, the tail
        /// stays zero.
        /// </summary>
        public static byte[] ToByteArray(this IEnumerable<ArraySegment<byte>> segments, int length)
        {
            if (length <= 0)
                return new byte[0];

            var array = new byte[length];
            var i = 0;

            foreach (var seg in segments)
            {
                var amount = Math.Min(length - i, seg.Count);
                // Stops once length bytes have been copied.
                if (amount <= 0)
                    return array;

                Buffer.BlockCopy(seg.Array, seg.Offset, array, i, amount);
                i += amount;
            }
            return array;
        }
    }
}
