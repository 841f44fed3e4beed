using System;
using System.IO;
using SourceCode.Security.Cryptography;

namespace SourceCode
{
	/// <summary>
	/// Computes the content hash the deployment model keeps for a definition file.
	/// </summary>
	public static class SHACalculator
	{
		/// <summary>
		/// The SHA-1 of the whole stream, as hexadecimal text; a seekable stream is read from its
		/// start.
		/// </summary>
		public static string ComputeSHA(this Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			if (stream.CanSeek)
				stream.Position = 0;

			using (var sha = CryptoFactory.SHA1())
			{
				return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
			}
		}
	}
}
