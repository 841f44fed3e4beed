namespace SourceCode.Security.Cryptography
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>HMAC-based Key Derivation Function (HKDF). </summary>
    public sealed class HKDF : System.Security.Cryptography.DeriveBytes, IDisposable
    {
        static readonly byte[] _zeroByteArray = new byte[0];

        readonly System.Security.Cryptography.HMAC _hmac;

        readonly int _hashLength; // HLen

        readonly byte[] _context;

        byte[] _k;

        byte _counter;

        int _k_unused;

        int _disposed;

        /// <summary>
        ///     Initializes an instance of the <see cref="HKDF" /> class using the specified HMAC, Initial Keying Material,
        ///     Context Identifier, and Salt.
        /// </summary>
        /// <param name="hmacFactory">A function used to create a new HMAC object.</param>
        /// <param name="ikm">The Initial Keying Material.</param>
        /// <param name="salt">A salt.</param>
        /// <param name="context">A context identifier.</param>
        public HKDF(Func<System.Security.Cryptography.HMAC> hmacFactory, byte[] ikm, byte[] salt = null, byte[] context = null)
        {
            _hmac = hmacFactory();
            _hashLength = _hmac.OutputBlockSize;

            // Extract step: the salt (or a zero-filled key) keys the HMAC over ikm, and the result
            // then replaces the key for every later expand block. The order of these two
            // assignments matters.
            _hmac.Key = salt ?? new byte[_hashLength];
            _hmac.Key = _hmac.ComputeHash(ikm);

            _context = context;

            Reset();
        }

        /// <summary>Resets the state of the operation.</summary>
        public override void Reset()
        {
            _k = _zeroByteArray;
            _k_unused = 0;
            _counter = 1;
        }

        /// <summary>Returns pseudo-random bytes.</summary>
        /// <param name="countBytes">The number of pseudo-random bytes to be generated.</param>
        public override byte[] GetBytes(int countBytes)
        {
            using (var destStream = new MemoryStream())
            {
                if (_k_unused > 0)
                {
                    var n_push = Math.Min(_k_unused, countBytes);
                    destStream.Write(_k, _hashLength - _k_unused, n_push);
                    countBytes -= n_push;
                    _k_unused -= n_push;
                } // if (_k_unused > 0)

                if (countBytes != 0)
                {
                    var n = countBytes / _hashLength;
                    if (countBytes % _hashLength > 0)
                        n++;

                    using (var srcStream = new MemoryStream())
                    {
                        for (var i = 1; i <= n; i++)
                        {
                            // Each block hashes the previous block, the context and the counter.
                            // The first block starts from the empty array set by Reset.
                            srcStream.Write(_k, 0, _k.Length);
                            if (_context != null)
                                srcStream.Write(_context, 0, _context.Length);

                            srcStream.WriteByte((byte)_counter);
                            // The checked increment throws OverflowException when the counter
                            // passes 255, so at most 254 blocks can be produced until Reset.
                            _counter = checked((byte)(_counter + 1));

                            // GetBuffer may be longer than the data, so only Length bytes are
                            // hashed.
                            _k = _hmac.ComputeHash(srcStream.GetBuffer(), 0, (int)srcStream.Length);
                            destStream.Write(_k, 0, (i < n) ? _hashLength : countBytes);

                            countBytes -= _hashLength;
                            srcStream.SetLength(0);
                        }

                        // countBytes is now zero or negative, and its magnitude is the unread tail
                        // of the last block. For a 64-byte hash and a request of 100, 128 bytes
                        // are made, 28 are kept, and the next call reads them from offset 36.
                        _k_unused = -countBytes;
                    }
                } // if (countBytes != 0)

                return destStream.ToArray();
            } // using (MemoryStream dstStream)
        }

        /// <summary>Dispose of unmanaged resources.</summary>
        ~HKDF()
        {
            Dispose(false);
        }

        /// <summary>Dispose of used resources.</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (!disposing || Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            if (_hmac != null)
                _hmac.Dispose();

            // _context is the caller's array, not a copy, so Dispose zeroes the caller's bytes.
            if (_context != null)
                Array.Clear(_context, 0, _context.Length);

            if (_k != null)
                Array.Clear(_k, 0, _k.Length);
        }
    }
}
