/*
 * Tells legacy host server clients apart from other protocols. IsMatch compares the first four
 * received bytes with the legacy header signature, and DelegateConnection hands a matched socket
 * and its already-received bytes to a new LegacyConnection built from the injected marshalling
 * services.
 */
namespace SourceCode.SocketService.Legacy
{
  using System;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Logging;

  /// <summary>
  /// Recognises host server clients by the header signature their first packet starts with.
  /// </summary>
  internal sealed class LegacyConnectionTraits : IConnectionTraits
  {
    private const string Source = "SourceCode.SocketService.Legacy.LegacyConnection";
    private readonly ILogger _logger;
    private readonly IServiceMarshalling _serviceMarshalling;
    private readonly IServerMarshaling _serverMarshalling;

    public LegacyConnectionTraits(ILogger logger, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
    {
      _logger = logger;
      _serviceMarshalling = serviceMarshalling;
      _serverMarshalling = serverMarshalling;
    }

    /// <summary>
    /// Equals the four bytes that IsMatch reads as one UInt32 at offset 0.
    /// </summary>
    public int MaxSignatureLength => 4;

    public bool IsMatch(ArraySegment<byte> data)
    {
      return data.GetUInt32(0) == LegacyHeader.Signature;
    }

    public void DelegateConnection(ISocket socket, ArraySegment<byte> initialBuffer)
    {
      _logger.Log(Source, nameof(DelegateConnection), LogMessage.HostServerConnectionOpened, socket.Identifier);
      socket.NoDelay = true;
      // Receive starts the connection, and the traits object keeps no reference to it.
      new LegacyConnection(_logger, socket, initialBuffer, _serviceMarshalling, _serverMarshalling).Receive();
    }
  }
}
