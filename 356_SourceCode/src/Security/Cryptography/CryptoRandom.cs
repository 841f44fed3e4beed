namespace SourceCode.Security.Cryptography
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Implements a random number generator using RNGCryptoServiceProvider.</summary>
    public sealed class CryptoRandom : Random
    {
        static readonly object _lock = new object();
        static readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();
        const int BufferSize = 4096;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly byte[] _buffer = new byte[BufferSize];

        /// <summary>
        /// Starting at BufferSize forces the first read to fill the buffer from the RNG.
        /// </summary>
        int _bufferPosition = BufferSize;

        /// <summary>Pre-built pseudo-random number generator.</summary>
        public static readonly CryptoRandom Default = new CryptoRandom();

        /// <summary>Gets a random non-negative 64-bit integer.</summary>
        /// <returns>A random number between 0 and Int64.MaxValue</returns>
        public long NextLong()
        {
            return (long)GetRandomULong() & long.MaxValue;
        }

        /// <summary>Returns a random long between 0 and <paramref name="max" />.</summary>
        /// <param name="max">Exclusive upper bound of random number.</param>
        /// <returns>Random long between 0 and upperBound.</returns>
        public long NextLong(long max)
        {
            return NextLong(0, max);
        }

        /// <summary>Returns a random long between <paramref name="min" /> and <paramref name="max" />.</summary>
        /// <param name="min">Inclusive lower bound of random number.</param>
        /// <param name="max">Exclusive upper bound of random number.</param>
        /// <returns>Random long between lowerBound and upperBound.</returns>
        public long NextLong(long min, long max)
        {
            // An empty or inverted range returns min instead of throwing, unlike System.Random.
            if (min >= max)
                return min;

            // Decimal arithmetic keeps max - min from overflowing. For min = long.MinValue and max
            // = long.MaxValue the range is 2^64 - 1, which still fits a ulong.
            var range = (ulong)decimal.ToUInt64(max - (decimal)min);

            var randomNumber = GetRandomULong();

            return decimal.ToInt64((decimal)min + (randomNumber % range));
        }

        /// <summary>Gets a random non-negative integer.</summary>
        /// <returns>A value between 0 and Int32.MaxValue</returns>
        public override int Next()
        {
            // Clearing the sign bit after the cast gives 0 to int.MaxValue inclusive.
            return (int)GetRandomUInt() & int.MaxValue;
        }

        /// <summary>Gets a random integer between 0 and the specified upper bound.</summary>
        /// <param name="max">Exclusive upper bound of random number.</param>
        /// <returns>Random integer between 0 and upper bound.</returns>
        public override int Next(int max)
        {
            return Next(0, max);
        }

        /// <summary>Returns a random integer that is within a specified range.</summary>
        /// <param name="min">Inclusive lower bound of random number.</param>
        /// <param name="max">Exclusive upper bound of random number.</param>
        /// <returns>Random integer between lowerBound and upperBound.</returns>
        public override int Next(int min, int max)
        {
            if (min >= max)
                return min;

            // The range is computed in long, so it can reach uint.MaxValue. For example, min = -5
            // and max = 5 gives range 10 and results from -5 to 4.
            var range = (long)(max - (long)min);

            var randomNumber = GetRandomUInt();

            return (int)(min + (randomNumber % range));
        }

        /// <summary>Gets a random number between 0.0 and 1.0.</summary>
        /// <returns>Uniformly distributed random double between 0.0 and 1.0.</returns>
        public override double NextDouble()
        {
            // Dividing by 2^32 rather than uint.MaxValue keeps the result in [0, 1). The largest
            // value is about 0.99999999977, never 1.0.
            var scale = uint.MaxValue + 1.0;
            return GetRandomUInt() / scale;
        }

        /// <summary>Fills the byte array with cryptographically random bytes.</summary>
        /// <param name="buffer">Byte array to fill.</param>
        public override void NextBytes(byte[] buffer)
        {
            _rng.GetBytes(buffer);
        }

        /// <summary>Return cryptographically strong random bytes.</summary>
        /// <param name="length">Number of bytes to return.</param>
        /// <returns>Byte array of length bytes.</returns>
        public byte[] NextBytes(int length)
        {
            var bytes = new byte[length];
            _rng.GetBytes(bytes);
            return bytes;
        }

        /// <summary>Returns a random character from domain.</summary>
        /// <param name="domain">All possible characters to select from.</param>
        /// <returns>Random character from domain.</returns>
        public char NextChar(string domain)
        {
            // An empty domain makes Next return 0, and domain[0] then throws
            // IndexOutOfRangeException.
            var r = Next(0, domain.Length);
            return domain[r];
        }

        /// <summary>Returns an array a random characters from domain.</summary>
        /// <param name="domain">All possible characters to select from.</param>
        /// <param name="length">Number of characters to return.</param>
        /// <returns>Random array of characters from domain of length length.</returns>
        public char[] NextChar(string domain, int length)
        {
            var chars = new char[length];
            for (var idx = 0; idx < length; idx++)
            {
                var r = Next(0, domain.Length);
                chars[idx] = domain[r];
            }

            return chars;
        }

        /// <summary>Return an array of random characters using each domain at least once (depending on length).</summary>
        /// <param name="length">Number of characters to return.</param>
        /// <param name="domains">Domains to draw from.</param>
        /// <returns>Random array of characters from domain of length length.</returns>
        public char[] NextChar(int length, params string[] domains)
        {
            var domainList = domains.Where(n => !string.IsNullOrEmpty(n));

            // Returns null only when every domain is null or empty.
            if (!domainList.Any())
                return null;

            domainList = Shuffle(domainList);

            // Takes one character from each non-empty domain, in shuffled order. If length is
            // smaller than the number of domains, Take drops the domains at the end.
            var chars = domainList.Select(n => n[Next(0, n.Length)])
                .ToList();

            if (chars.Count < length)
            {
                var fullDomain = domainList.SelectMany(n => n)
                    .Distinct();

                // Padding adds the distinct characters of all domains in whole shuffled rounds.
                // For domains "ab" and "12" with length 5, two picks plus four padded characters
                // make 6, which Take cuts to 5.
                while (chars.Count < length)
                {
                    var domain = Shuffle(fullDomain);
                    chars.AddRange(domain);
                }
            }

            return chars.Take(length)
                .ToArray();
        }

        /// <summary>Returns a random hex-string of the specified byte-length.</summary>
        /// <param name="byteLength">Number of random bytes to render in the output value.</param>
        /// <returns>Returns a random hex string (not including an 0x prefix) with length of <paramref name="byteLength" />.</returns>
        public string NextHex(int byteLength)
        {
            var buffer = new byte[byteLength];
            NextBytes(buffer);

            var sb = new StringBuilder(byteLength * 2);
            // Two uppercase hex digits per byte, so 16 bytes give 32 characters.
            for (var n = 0; n < buffer.Length; n++)
                sb.Append($"{buffer[n]:X2}");

            return sb.ToString();
        }

        /// <summary>Returns a random boolean.</summary>
        /// <returns>Random boolean value.</returns>
        public bool NextBool()
        {
            var r = new byte[1];
            _rng.GetBytes(r);

            // An even byte gives true.
            return (r[0] % 2) == 0;
        }

        /// <summary>Return a random date between <paramref name="min" /> and <paramref name="max" />.</summary>
        /// <returns>Random DateTime between min and max.</returns>
        public DateTime NextDateTime(DateTime min, DateTime max)
        {
            if (min >= max)
                return min;

            // Despite the name, this holds milliseconds, so offsets are whole milliseconds added
            // to min. A span under 1 ms always yields min.
            var ticks = max.Subtract(min)
                .TotalMilliseconds;

            long offset;
            DateTime date;

            do
            {
                offset = NextLong(0, (long)ticks);
                date = min.AddMilliseconds(offset);

                // confirm that the adding operation doesn't result in a value that is equal to the
                // upper bound given to the method
            } while (date >= max);

            return date;
        }

        uint GetRandomUInt()
        {
            uint result;
            // The lock object and the RNG are static, so one lock serializes buffer access for
            // every instance, including Default.
            lock (_lock) // Lock to make sure no other thread accesses _bufferPosition.
            {
                // A refill happens when fewer than 4 bytes remain. BufferSize is a multiple of 8
                // and every read takes 4 or 8 bytes, so _bufferPosition stays a multiple of 4 and
                // a read never runs past the end.
                if (BufferSize - _bufferPosition < 4)
                {
                    _rng.GetBytes(_buffer);
                    _bufferPosition = 0;
                }

                unsafe
                {
                    fixed (byte* buf = &_buffer[_bufferPosition])
                    {
                        result = *(uint*)buf;
                    }
                }

                _bufferPosition += 4;
            }

            return result;
        }

        ulong GetRandomULong()
        {
            ulong result;
            lock (_lock) // Lock to make sure no other thread accesses _bufferPosition.
            {
                if (BufferSize - _bufferPosition < 8)
                {
                    _rng.GetBytes(_buffer);
                    _bufferPosition = 0;
                }

                unsafe
                {
                    fixed (byte* buf = &_buffer[_bufferPosition])
                    {
                        result = (ulong)(*(long*)buf);
                    }
                }

                _bufferPosition += 8;
            }

            return result;
        }

        IEnumerable<T> Shuffle<T>(IEnumerable<T> list)
        {
            // Orders by random int keys. OrderBy is stable, so items with equal keys keep their
            // input order.
            return list.Select(x => new { Index = Next(), Item = x })
                .OrderBy(x => x.Index)
                .Select(x => x.Item);
        }
    }
}
