/*
 * Computes a table-driven CRC-32 checksum: the static constructor fills a 256-entry lookup table
 * once, and GetCrc32 folds each byte through it, starting from all ones.
 */
namespace SourceCode.Categories.Runtime
{
	public static class Crc32
	{
		private static readonly uint[] _crc32Table;
	
		static Crc32() 
		{
			var dwPolynomial = (uint)0xEDB88320;
			_crc32Table = new uint[256];
			uint i;
			for (int iterator = 0; iterator < 256; iterator++)
			{
				i = (uint)iterator;
				uint dwCrc = i;
				// Each entry is the byte value shifted right eight times, XORing in the polynomial
				// whenever the dropped bit is 1.
				for (uint j = 8; j > 0; j--)
				{
					if ((dwCrc & 1) == 1)
					{
						dwCrc = (dwCrc >> 1) ^ dwPolynomial;
					}
					else
					{
						dwCrc >>= 1;
					}
				}
				_crc32Table[i] = dwCrc;
			}
		}
		/// <summary>
		/// Throws on a null buffer. An empty buffer returns 0.
		/// </summary>
		public static int GetCrc32(byte[] buffer)
		{
			uint crc32Result = 0xFFFFFFFF;
			int iterator = 0;
			while (iterator != buffer.Length)
			{
				crc32Result = ((crc32Result >> 8) ^ _crc32Table[buffer[iterator] ^ crc32Result & 0x000000FF]);
				iterator++;
			}

			// The bits are inverted after the cast to int, so checksums with the top bit set come
			// back negative.
			return ~(int)crc32Result;
		}
	}
}
