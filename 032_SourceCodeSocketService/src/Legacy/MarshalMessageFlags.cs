/*
 * Bit flags carried in a legacy packet header's message-flags field.
 */
namespace SourceCode.SocketService.Legacy
{
  using System;

  [Flags]
  internal enum MarshalMessageFlags : uint
  {
    None = 0,
    EnableETW = 0x40000000,
  }
}
