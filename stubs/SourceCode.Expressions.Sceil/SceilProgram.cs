// Stand-in for SourceCode.Expressions.Sceil's program: the version-2 byte code of an expression.
// The engine that runs it is not here, so Execute refuses; expressions of the older format run
// through the resolvers' own executor.
using System;
using System.IO;

namespace SourceCode.Expressions.Sceil
{
	public class SceilProgram
	{
		private byte[] _code;

		public event EventHandler<PlaceholderRequestEventArgs> PlaceholderRequested;

		public event EventHandler<FunctionCallEventArgs> FunctionCalled;

		public void Load(Stream stream)
		{
			MemoryStream code = new MemoryStream();
			stream.CopyTo(code);
			_code = code.ToArray();
		}

		public object Execute()
		{
			throw new NotSupportedException(string.Format("The expression engine that runs version-2 expressions ({0} bytes) is not available.", _code == null ? 0 : _code.Length));
		}
	}
}
