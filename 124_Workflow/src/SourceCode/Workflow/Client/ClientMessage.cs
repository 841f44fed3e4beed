/*
 * Bundles a MessageType with its payload bytes; InternalConnection passes one to Send with an
 * offset and length.
 */
namespace SourceCode.Workflow.Client {
  using System;

  public class ClientMessage {

    internal MessageType m_MessageType;
    internal byte[] m_Buffer;

    public ClientMessage(MessageType MsgType, byte[] Buffer) {
      this.m_MessageType = MsgType;
      this.m_Buffer = Buffer;
    }

  }
}
