using System.Runtime.InteropServices;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// The 16-byte header that goes before every packet, in both directions: signature, version,
    /// message type, flags and the size of the packet that follows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct DataHeader
    {
        /// <summary>
        /// "SCHD" read as a little-endian UInt32.
        /// </summary>
        internal const uint Signature = 0x44484353u;

        internal const int Length = 16;

        public uint HeaderSignature;
        public ushort HeaderVersion;
        public MarshalMessageType MessageType;
        public MarshalMessageFlags MessageFlags;
        public uint DataSize;
    }
}
