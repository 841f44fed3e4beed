namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Process Source Constants
    /// </summary>
    internal sealed class ProcessSourceConstants
    {
        public const byte DEFLATE = 4;
        public const byte GZIP = 6;

        /// <summary>
        /// The number of bytes before Entry Name starts and headers are fixed
        /// </summary>
        public const int FixedHeaderSize = 30; //bytes before Entry Name start
        /// <summary>
        /// The number of bytes of the payload including version. Does not include Cab-offset.
        /// </summary>
        public const int SuperHeaderSize = 3;

        /// <summary>
        /// The private constructor keeps this constants-only class from being instantiated.
        /// </summary>
        private ProcessSourceConstants()
        {
        }
    }
}
