using System.IO;
using SourceCode.Collections.Hashing;

namespace SourceCode.IO
{
	/// <summary>
	/// Wraps a readable, seekable stream so that its hash code and equality follow its contents.
	/// </summary>
	public class HashedStream : WrappedStream
	{
		public HashedStream(Stream target, bool ownsStream)
			: base(target, !ownsStream)
		{
		}

		/// <summary>
		/// Hashes the whole contents; the stream position is put back afterwards.
		/// </summary>
		public override int GetHashCode()
		{
			var stream = BaseStream;

			lock (stream)
			{
				long position = stream.Position;
				try
				{
					stream.Position = 0;

					byte[] buffer = new byte[4096];
					int count, hash = 0;

					// The generator is sequential, so feeding each chunk with the previous result as
					// the seed gives the hash of the whole contents.
					while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
						hash = SBoxHashCodeGenerator.Default.GetHashCode(hash, count == buffer.Length ? buffer : buffer.SubArray(0, count));

					return hash;
				}
				finally
				{
					stream.Position = position;
				}
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as HashedStream;
			return other != null && BaseStream.CompareBytes(other.BaseStream);
		}
	}
}
