/*
 * Emits ETW events that trace socket sessions, packet handling and authentication through a
 * private EventSource. SocketLogger wraps each event, adding the calling thread's managed id and
 * turning enum arguments into plain integers before forwarding. The nested source is created once,
 * statically, and shared by every SocketLogger, including the static Log instance. Events come in
 * start/stop pairs under three tasks, plus three info events that record which authentication path
 * a session took.
 */
using System.Diagnostics.Tracing;
using System.Threading;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SocketService.Legacy;

namespace SourceCode.SocketService.Logging
{
  internal class SocketLogger : ISocketLogger
  {
    /// <summary>
    /// The Name given here is the provider name that listeners use to enable these events.
    /// </summary>
    [EventSource(Name = "SourceCode-SocketService-Logging-SocketEtwLogger")]
    private sealed class SocketEventSource : EventSource
    {
      public static class Keywords
      {
        /// <summary>
        /// Every event below carries this keyword, so listeners can turn all session tracing on or
        /// off as one group.
        /// </summary>
        public const EventKeywords LegacySession = (EventKeywords)0x0001;
      }

      /// <summary>
      /// Start and stop events that share a task are paired by listeners, which lets the elapsed
      /// time of each handled packet, session and authentication be measured.
      /// </summary>
      public static class Tasks
      {
        public const EventTask HandlePacketAsync = (EventTask)0x0001;
        public const EventTask Session = (EventTask)0x0002;
        public const EventTask Authenticate = (EventTask)0x0003;
      }

      /// <summary>
      /// The id in each Event attribute is repeated as the first WriteEvent argument, and the two
      /// must agree for the event to be described correctly.
      /// </summary>
      [Event(1, Message = "Handle new packet received on socket.", Keywords = Keywords.LegacySession, Task = Tasks.HandlePacketAsync,
      Opcode = EventOpcode.Start)]
      internal void HandlePacketAsyncStart(int threadId, string sessionCookie, ushort marshalMessageType)
      {
        // Skips building and boxing the payload when no listener has enabled the source.
        if (IsEnabled())
        {
          WriteEvent(1, threadId, sessionCookie, marshalMessageType);
        }
      }

      [Event(2, Message = "Handle packet completed.", Keywords = Keywords.LegacySession, Task = Tasks.HandlePacketAsync, Opcode =
      EventOpcode.Start)]
      internal void HandlePacketAsyncStop(int threadId, string sessionCookie)
      {
        WriteEvent(2, threadId, sessionCookie);
      }

      [Event(3, Message = "Begin session.", Keywords = Keywords.LegacySession, Task = Tasks.Session, Opcode = EventOpcode.Start)]
      internal void SessionStart(int threadId, string sessionCookie, string ipAddress)
      {
        if (IsEnabled())
        {
          WriteEvent(3, threadId, sessionCookie, ipAddress);
        }
      }

      [Event(4, Message = "End session.", Keywords = Keywords.LegacySession, Task = Tasks.Session, Opcode = EventOpcode.Stop)]
      internal void SessionStop(int threadId, string sessionCookie)
      {
        if (IsEnabled())
        {
          WriteEvent(4, threadId, sessionCookie);
        }
      }

      [Event(5, Message = "Authenticate session.", Keywords = Keywords.LegacySession, Task = Tasks.Authenticate, Opcode =
      EventOpcode.Start)]
      internal void AuthenticateStart(int threadId, string sessionCookie, SourceCode.SocketService.Legacy.MarshalMessageType marshalMessageType)
      {
        if (IsEnabled())
        {
          WriteEvent(5, threadId, sessionCookie, marshalMessageType);
        }
      }

      [Event(6, Message = "Authenticate completed.", Keywords = Keywords.LegacySession, Task = Tasks.Authenticate, Opcode =
      EventOpcode.Stop)]
      internal void AuthenticateStop(int threadId, string sessionCookie, short authResult)
      {
        if (IsEnabled())
        {
          WriteEvent(6, threadId, sessionCookie, authResult);
        }
      }

      [Event(7, Message = "Use Windows authenication.", Keywords = Keywords.LegacySession, Task = Tasks.Authenticate, Opcode =
      EventOpcode.Info)]
      internal void AuthenticateWindowsSession(int threadId, string sessionCookie, bool isWindows, string connectionString, string ipAddress)
      {
        if (IsEnabled())
        {
          WriteEvent(7, threadId, sessionCookie, isWindows, connectionString, ipAddress);
        }
      }

      [Event(8, Message = "Use native authentication.", Keywords = Keywords.LegacySession, Task = Tasks.Authenticate, Opcode =
      EventOpcode.Info)]
      internal void AuthenticateNativeSession(int threadId, string sessionCookie, string connectionString, string ipAddress)
      {
        if (IsEnabled())
        {
          WriteEvent(8, threadId, sessionCookie, connectionString, ipAddress);
        }
      }

      [Event(9, Message = "Use claims authentication.", Keywords = Keywords.LegacySession, Task = Tasks.Authenticate, Opcode =
      EventOpcode.Info)]
      internal void AuthenticateIIdentitySession(int threadId, string sessionCookie, string tokenXml, ushort tokenType, string connectionString, string ipAddress,
      ushort claimsVersion)
      {
        if (IsEnabled())
        {
          // The payload has seven fields, ending with the claims version as an integer.
          WriteEvent(9, threadId, sessionCookie, tokenXml, tokenType, connectionString, ipAddress, claimsVersion);
        }
      }
    }

    /// <summary>
    /// Static, so one event source serves every SocketLogger in the process.
    /// </summary>
    private static SocketEventSource innerLog = new SocketEventSource();
    public static readonly SocketLogger Log = new SocketLogger();

    /// <summary>
    /// Read on each access, so every event records the thread that made the logging call, not the
    /// one that created the logger.
    /// </summary>
    private int _threadId => Thread.CurrentThread.ManagedThreadId;

    public void HandlePacketAsyncStart(string sessionCookie, LegacyHeader header)
    {
      // The header's message type is cast to ushort so the payload holds a plain number rather
      // than an enum.
      innerLog.HandlePacketAsyncStart(_threadId, sessionCookie, (ushort)header.MessageType);
    }

    public void HandlePacketAsyncStop(string sessionCookie)
    {
      innerLog.HandlePacketAsyncStop(_threadId, sessionCookie);
    }

    public void SessionStart(string sessionCookie, string ipAddress)
    {
      innerLog.SessionStart(_threadId, sessionCookie, ipAddress);
    }

    public void SessionStop(string sessionCookie)
    {
      innerLog.SessionStop(_threadId, sessionCookie);
    }

    public void AuthenticateStart(string sessionCookie, MarshalMessageType marshalMessageType)
    {
      innerLog.AuthenticateStart(_threadId, sessionCookie, marshalMessageType);
    }

    public void AuthenticateStop(string sessionCookie, AuthResult authResult)
    {
      // AuthResult is cast to short to match the parameter type of the event method.
      innerLog.AuthenticateStop(_threadId, sessionCookie, (short)authResult);
    }

    public void AuthenticateWindowsSession(string sessionCookie, bool isWindows, string connectionString, string ipAddress)
    {
      innerLog.AuthenticateWindowsSession(_threadId, sessionCookie, isWindows, connectionString, ipAddress);
    }

    public void AuthenticateNativeSession(string sessionCookie, string connectionString, string ipAddress)
    {
      innerLog.AuthenticateNativeSession(_threadId, sessionCookie, connectionString, ipAddress);
    }

    public void AuthenticateIIdentitySession(string sessionCookie, string tokenXml, ClaimsTokenType tokenType, string connectionString, string ipAddress, ClaimsVersion
    claimsVersion)
    {
      // Both enums are cast to ushort before forwarding, so listeners see their numeric values.
      innerLog.AuthenticateIIdentitySession(_threadId, sessionCookie, tokenXml, (ushort)tokenType, connectionString, ipAddress, (ushort)claimsVersion);
    }
  }
}
