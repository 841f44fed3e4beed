// Stand-in for the CityHash package of the Data.HashFunction libraries (not served here): see the project file.
using System.Collections.Generic;
using System.Data.HashFunction.Core.Utilities;
using System.IO;
using System.Threading;

namespace System.Data.HashFunction.CityHash
{
    /// <summary>
    /// The 64-bit CityHash of a byte sequence, written little-endian into the hash value.
    /// </summary>
    internal sealed class CityHash64 : ICityHash
    {
        private const ulong K0 = 0xc3a5c85c97cb3127UL;
        private const ulong K1 = 0xb492b66fbe98f273UL;
        private const ulong K2 = 0x9ae16a3b2f90404fUL;
        private const ulong KMul = 0x9ddfea08eb382d69UL;

        public int HashSizeInBits { get; }

        public CityHash64(int hashSizeInBits)
        {
            // Only the 64-bit size is accepted here, although the library's CityHash also computes
            // 32-bit and 128-bit values.
            if (hashSizeInBits != 64)
            {
                throw new ArgumentOutOfRangeException(nameof(hashSizeInBits));
            }

            HashSizeInBits = hashSizeInBits;
        }

        public IHashValue ComputeHash(byte[] data) => ComputeHash(data, CancellationToken.None);

        public IHashValue ComputeHash(byte[] data, CancellationToken cancellationToken)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            cancellationToken.ThrowIfCancellationRequested();
            return new HashValue(BitConverter.GetBytes(Hash(data, 0, data.Length)), 64);
        }

        public IHashValue ComputeHash(Stream data) => ComputeHash(data, CancellationToken.None);

        public IHashValue ComputeHash(Stream data, CancellationToken cancellationToken)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            using (var buffer = new MemoryStream())
            {
                data.CopyTo(buffer);
                return ComputeHash(buffer.ToArray(), cancellationToken);
            }
        }

        private static ulong Fetch64(byte[] s, int i) => BitConverter.ToUInt64(s, i);

        private static uint Fetch32(byte[] s, int i) => BitConverter.ToUInt32(s, i);

        private static ulong Rotate(ulong v, int shift) => shift == 0 ? v : (v >> shift) | (v << (64 - shift));

        private static ulong ShiftMix(ulong v) => v ^ (v >> 47);

        private static ulong Swap(ulong v)
        {
            var bytes = BitConverter.GetBytes(v);
            Array.Reverse(bytes);
            return BitConverter.ToUInt64(bytes, 0);
        }

        private static ulong HashLen16(ulong u, ulong v, ulong mul)
        {
            ulong a = (u ^ v) * mul;
            a ^= a >> 47;
            ulong b = (v ^ a) * mul;
            b ^= b >> 47;
            return b * mul;
        }

        private static ulong HashLen16(ulong u, ulong v) => HashLen16(u, v, KMul);

        private static ulong HashLen0To16(byte[] s, int o, int len)
        {
            if (len >= 8)
            {
                ulong mul = K2 + (ulong)len * 2;
                ulong a = Fetch64(s, o) + K2;
                ulong b = Fetch64(s, o + len - 8);
                ulong c = Rotate(b, 37) * mul + a;
                ulong d = (Rotate(a, 25) + b) * mul;
                return HashLen16(c, d, mul);
            }

            if (len >= 4)
            {
                ulong mul = K2 + (ulong)len * 2;
                ulong a = Fetch32(s, o);
                return HashLen16((ulong)len + (a << 3), Fetch32(s, o + len - 4), mul);
            }

            if (len > 0)
            {
                uint y = s[o] + ((uint)s[o + (len >> 1)] << 8);
                uint z = (uint)len + ((uint)s[o + len - 1] << 2);
                return ShiftMix(y * K2 ^ z * K0) * K2;
            }

            return K2;
        }

        private static ulong HashLen17To32(byte[] s, int o, int len)
        {
            ulong mul = K2 + (ulong)len * 2;
            ulong a = Fetch64(s, o) * K1;
            ulong b = Fetch64(s, o + 8);
            ulong c = Fetch64(s, o + len - 8) * mul;
            ulong d = Fetch64(s, o + len - 16) * K2;
            return HashLen16(Rotate(a + b, 43) + Rotate(c, 30) + d, a + Rotate(b + K2, 18) + c, mul);
        }

        private static ulong HashLen33To64(byte[] s, int o, int len)
        {
            ulong mul = K2 + (ulong)len * 2;
            ulong a = Fetch64(s, o) * K2;
            ulong b = Fetch64(s, o + 8);
            ulong c = Fetch64(s, o + len - 24);
            ulong d = Fetch64(s, o + len - 32);
            ulong e = Fetch64(s, o + 16) * K2;
            ulong f = Fetch64(s, o + 24) * 9;
            ulong g = Fetch64(s, o + len - 8);
            ulong h = Fetch64(s, o + len - 16) * mul;
            ulong u = Rotate(a + g, 43) + (Rotate(b, 30) + c) * 9;
            ulong v = ((a + g) ^ d) + f + 1;
            ulong w = Swap((u + v) * mul) + h;
            ulong x = Rotate(e + f, 42) + c;
            ulong y = (Swap((v + w) * mul) + g) * mul;
            ulong z = e + f + c;
            a = Swap((x + z) * mul + y) + b;
            b = ShiftMix((z + a) * mul + d + h) * mul;
            return b + x;
        }

        private static KeyValuePair<ulong, ulong> WeakHashLen32WithSeeds(byte[] s, int o, ulong a, ulong b)
        {
            ulong w = Fetch64(s, o);
            ulong x = Fetch64(s, o + 8);
            ulong y = Fetch64(s, o + 16);
            ulong z = Fetch64(s, o + 24);
            a += w;
            b = Rotate(b + a + z, 21);
            ulong c = a;
            a += x;
            a += y;
            b += Rotate(a, 44);
            return new KeyValuePair<ulong, ulong>(a + z, b + c);
        }

        internal static ulong Hash(byte[] s, int o, int len)
        {
            if (len <= 32)
            {
                return len <= 16 ? HashLen0To16(s, o, len) : HashLen17To32(s, o, len);
            }

            if (len <= 64)
            {
                return HashLen33To64(s, o, len);
            }

            ulong x = Fetch64(s, o + len - 40);
            ulong y = Fetch64(s, o + len - 16) + Fetch64(s, o + len - 56);
            ulong z = HashLen16(Fetch64(s, o + len - 48) + (ulong)len, Fetch64(s, o + len - 24));
            var v = WeakHashLen32WithSeeds(s, o + len - 64, (ulong)len, z);
            var w = WeakHashLen32WithSeeds(s, o + len - 32, y + K1, x);
            x = x * K1 + Fetch64(s, o);

            int left = (len - 1) & ~63;
            do
            {
                x = Rotate(x + y + v.Key + Fetch64(s, o + 8), 37) * K1;
                y = Rotate(y + v.Value + Fetch64(s, o + 48), 42) * K1;
                x ^= w.Value;
                y += v.Key + Fetch64(s, o + 40);
                z = Rotate(z + w.Key, 33) * K1;
                v = WeakHashLen32WithSeeds(s, o, v.Value * K1, x + w.Key);
                w = WeakHashLen32WithSeeds(s, o + 32, z + w.Value, y + Fetch64(s, o + 16));
                ulong t = z;
                z = x;
                x = t;
                o += 64;
                left -= 64;
            }
            while (left != 0);

            return HashLen16(HashLen16(v.Key, w.Key) + ShiftMix(y) * K1 + z, HashLen16(v.Value, w.Value) + x);
        }
    }
}
