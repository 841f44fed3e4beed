using System.IO;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// Stream written by one party and then handed to readers once it is marked complete.
    /// </summary>
    abstract class DoubleBufferStream : Stream
    {
        /// <summary>
        /// Signals to the controller that this stream contains complete data and making it available for reading
        /// </summary>
        public abstract void CompleteWrite();
    }
}
