using System;
using System.Security.Cryptography;

namespace SourceCode.Security.Cryptography
{
	/// <summary>
	/// HMAC (RFC 2104) over a hash algorithm taken from a factory, so the FIPS or managed choice
	/// made in <see cref="CryptoFactory"/> applies to the MAC too.
	/// </summary>
	public sealed class HMAC2 : HMAC
	{
		private readonly HashAlgorithm _inner;
		private readonly HashAlgorithm _outer;
		private readonly int _blockSize;
		private byte[] _innerPad;
		private byte[] _outerPad;
		private bool _hashing;

		public HMAC2(Func<HashAlgorithm> hashFactory)
			: this(hashFactory, null)
		{
		}

		public HMAC2(Func<HashAlgorithm> hashFactory, byte[] key)
		{
			if (hashFactory == null) throw new ArgumentNullException("hashFactory");

			_inner = hashFactory();
			_outer = hashFactory();
			HashSizeValue = _inner.HashSize;
			// SHA-384 and SHA-512 work on 128-byte blocks, the others on 64-byte blocks.
			_blockSize = HashSizeValue > 256 ? 128 : 64;
			BlockSizeValue = _blockSize;

			if (key == null)
			{
				key = new byte[_blockSize];
				using (var rng = RandomNumberGenerator.Create())
					rng.GetBytes(key);
			}

			Key = key;
		}

		public override byte[] Key
		{
			get { return (byte[])KeyValue.Clone(); }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				if (_hashing) throw new CryptographicException("The key cannot be changed while a hash is being computed.");

				// A key longer than a block is hashed first, as RFC 2104 requires.
				KeyValue = value.Length > _blockSize ? _inner.ComputeHash(value) : (byte[])value.Clone();

				_innerPad = new byte[_blockSize];
				_outerPad = new byte[_blockSize];
				for (int i = 0; i < _blockSize; i++)
				{
					byte k = i < KeyValue.Length ? KeyValue[i] : (byte)0;
					_innerPad[i] = (byte)(k ^ 0x36);
					_outerPad[i] = (byte)(k ^ 0x5C);
				}

				Initialize();
			}
		}

		public override void Initialize()
		{
			_inner.Initialize();
			_outer.Initialize();
			_hashing = false;
		}

		protected override void HashCore(byte[] rgb, int ib, int cb)
		{
			if (!_hashing)
			{
				_inner.TransformBlock(_innerPad, 0, _innerPad.Length, null, 0);
				_hashing = true;
			}

			_inner.TransformBlock(rgb, ib, cb, null, 0);
		}

		protected override byte[] HashFinal()
		{
			if (!_hashing)
				_inner.TransformBlock(_innerPad, 0, _innerPad.Length, null, 0);

			_inner.TransformFinalBlock(new byte[0], 0, 0);
			byte[] innerHash = _inner.Hash;

			_outer.TransformBlock(_outerPad, 0, _outerPad.Length, null, 0);
			_outer.TransformFinalBlock(innerHash, 0, innerHash.Length);

			byte[] result = _outer.Hash;
			Initialize();
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_inner.Dispose();
				_outer.Dispose();
			}

			base.Dispose(disposing);
		}
	}
}
