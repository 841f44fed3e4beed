using System.IO;

namespace SourceCode.IO
{
	/// <summary>
	/// Wraps a stream so that disposing the wrapper, or a reader or writer over it, leaves the
	/// target stream open.
	/// </summary>
	public class ProtectedStream : WrappedStream
	{
		public ProtectedStream(Stream target)
			: base(target, true)
		{
		}
	}
}
