namespace SourceCode.SocketService.Legacy
{
  using System;

  /// <summary>
  /// The 16-byte header before every packet: signature, version, message type, flags and the size
  /// of the packet that follows, little-endian.
  /// </summary>
  internal struct LegacyHeader
  {
    /// <summary>
    /// "SCHD" read as a little-endian UInt32.
    /// </summary>
    public const uint Signature = 0x44484353u;
    public const int Length = 16;

    public uint HeaderSignature;
    public ushort HeaderVersion;
    public MarshalMessageType MessageType;
    public MarshalMessageFlags MessageFlags;
    public uint DataSize;

    public static LegacyHeader FromByteArray(ArraySegment<byte> data)
    {
      return new LegacyHeader
      {
        HeaderSignature = data.GetUInt32(0),
        HeaderVersion = data.GetUInt16(4),
        MessageType = (MarshalMessageType)data.GetUInt16(6),
        MessageFlags = (MarshalMessageFlags)data.GetUInt32(8),
        DataSize = data.GetUInt32(12),
      };
    }

    public ArraySegment<byte> ToByteArray()
    {
      var data = new ArraySegment<byte>(new byte[Length]);
      data.Set(HeaderSignature, 0);
      data.Set(HeaderVersion, 4);
      data.Set((ushort)MessageType, 6);
      data.Set((uint)MessageFlags, 8);
      data.Set(DataSize, 12);
      return data;
    }
  }
}
