namespace SourceCode.SocketService
{
  /// <summary>
  /// The different log messages that will be reported.
  /// </summary>
  public enum LogMessage
  {
    /// <summary>
    /// No message specified
    /// </summary>
    None = 0,

    /// <summary>
    /// [8101] Starting service
    /// </summary>
    StartSocketService = 8101,

    /// <summary>
    /// [8102] Service started
    /// </summary>
    StartedSocketService = 8102,

    /// <summary>
    /// [8103] {0}
    /// </summary>
    FailStartSocketService = 8103,

    /// <summary>
    /// [8110] Incoming connection
    /// </summary>
    ConnectionOpened = 8110,

    /// <summary>
    /// [8111] Incoming HostServer connection
    /// </summary>
    HostServerConnectionOpened = 8111,

    /// <summary>
    /// [8112] Incoming Workflow connection
    /// </summary>
    WorkflowConnectionOpened = 8112,

    /// <summary>
    /// [8119] Incoming connection from unknown source
    /// </summary>
    UnknownConnectionOpened = 8119,

    /// <summary>
    /// [8120] {0}
    /// </summary>
    ConnectionError = 8120,

    /// <summary>
    /// [8121] Connection aborted
    /// </summary>
    ConnectionAborted = 8121,

    /// <summary>
    /// [8122] Connection closed
    /// </summary>
    ConnectionClosed = 8122,

    /// <summary>
    /// [8123] Waiting for connections on {0}
    /// </summary>
    ConnectionWaiting = 8123,

    /// <summary>
    /// [8124] Connection rejected
    /// </summary>
    ConnectionRejected = 8124,

    /// <summary>
    /// [8130] Error handling connection packet, {0}
    /// </summary>
    ConnectionPacketError = 8130,

    /// <summary>
    /// [8131] Bad header received
    /// </summary>
    BadHeaderError = 8131,
  }
}
