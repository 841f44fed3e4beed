using System.IO;
using System.Security.Cryptography;
using HashDepot;

namespace SourceCode
{
	/// <summary>
	/// The 128-bit MurmurHash3 as a HashAlgorithm, for stable identifiers and file hashes; the
	/// HashDepot package does the computing.
	/// </summary>
	public sealed class Murmur3 : HashAlgorithm
	{
		private MemoryStream _data = new MemoryStream();

		public Murmur3()
		{
			HashSizeValue = 128;
		}

		public static new Murmur3 Create()
		{
			return new Murmur3();
		}

		public override void Initialize()
		{
			_data.SetLength(0);
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			_data.Write(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			_data.Position = 0;
			byte[] hash = MurmurHash3.Hash128(_data, 0);
			_data.SetLength(0);
			return hash;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_data.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
