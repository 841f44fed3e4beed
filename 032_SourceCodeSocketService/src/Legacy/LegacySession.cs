/*
 * Serves one client connection of a binary request/response protocol. HandlePacketAsync reads each
 * request's header and payload, restores any tracing activity id, opens a server session if none
 * is held, and dispatches on the message type to a handler. Each handler reads its arguments from
 * an ArchiveX in a fixed order and returns a reply ArchiveX. Authentication, cookie, resume,
 * disconnect and security-context handlers forward to the security and session managers, all keyed
 * by _sessionCookie, which together with _session is the state every handler shares. Call messages
 * are unpacked and forwarded to the server marshaler, exceptions become a ServerError reply, and
 * Dispose ends a session that is still connected.
 */
namespace SourceCode.SocketService.Legacy
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Net;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using System.Threading;
  using System.Threading.Tasks;
  using SourceCode.Hosting.Client.BaseAPI;
  using SourceCode.Hosting.Server.Interfaces;
  using SourceCode.Licensing;
  using SourceCode.Logging;
  using SourceCode.Serialization;
  using SourceCode.SocketService.Logging;
  using SourceCode.SocketService.Properties;
  using HostServerClient = SourceCode.Hosting.Client.BaseAPI;
  using APIServerInfo = SourceCode.Hosting.Client.BaseAPI.ServerInfo;

  internal sealed class LegacySession : IDisposable
  {
    public const string Source = "SourceCode.SocketService.Legacy";
    private const string UriScheme = "k2-tcp";
    /// <summary>
    /// Handle of the non-generic Task. ServerMarshalAsync compares a returned task's exact runtime
    /// type to it to tell a task with no result from a Task&lt;T&gt;.
    /// </summary>
    private static readonly RuntimeTypeHandle _taskTypeHandle = typeof(Task).TypeHandle;
    private readonly ILoadBalancedServerManager _nlbManager;
    private readonly ISecurityManager _securityManager;
    private readonly IServerMarshaling _serverMarshaling;
    private readonly ISessionManager _sessionManager;
    private readonly ILogger _logger;

    private IHostSession _session;
    /// <summary>
    /// Static, so the first instance assigns it for every later session in the process.
    /// GetSessionData reads it.
    /// </summary>
    private static bool? _isClientKerberos;
    /// <summary>
    /// Starts as the empty string rather than null, so the compare-exchange in the SessionCookie
    /// setter can tell that no cookie has been set yet.
    /// </summary>
    private string _sessionCookie = string.Empty;
    private string _uniqueIdentifier;
    private string _ipAddress;

    private static ISocketLogger Logger
    {
      get { return SocketLogger.Log; }
    }

    public string SessionCookie
    {
      get
      {
        return _sessionCookie;
      }

      // A non-empty value is stored only while the current cookie is empty. CompareExchange
      // returns the previous value, so a second non-empty assignment leaves the first cookie and
      // session in place. A null or empty value clears both.
      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          if (string.IsNullOrEmpty(Interlocked.CompareExchange(ref _sessionCookie, value, string.Empty)))
          {
            // The exchange has already run, so _sessionCookie holds the new value when the session
            // is looked up.
            _session = _sessionManager.GetActiveSession(_sessionCookie);
          }
        }
        else
        {
          _sessionCookie = value ?? string.Empty;
          _session = null;
        }
      }
    }

    /// <summary>
    /// Requires both a held session and one the manager has not marked disconnected. Only Dispose
    /// uses this.
    /// </summary>
    private bool SessionConnected
    {
      get
      {
        return _session != null && !_session.Disconnected;
      }
    }

    /// <summary>
    /// True for any held session, including a disconnected one. HandlePacketAsync uses it to decide
    /// whether a new session must be started.
    /// </summary>
    private bool SessionActive
    {
      get
      {
        return _session != null;
      }
    }

    /// <summary>
    /// uid is the remote endpoint text. Its address part becomes _ipAddress, which is passed to
    /// session start and to every authentication call.
    /// </summary>
    public LegacySession(string uid, IServiceMarshalling serviceMarshaling, IServerMarshaling serverMarshaling, ISessionManager sessionManager, ILogger logger)
    {
      _uniqueIdentifier = uid;
      _nlbManager = serviceMarshaling.GetLoadBalancedServerManagerContext();
      _securityManager = serviceMarshaling.GetSecurityManagerContext();
      _serverMarshaling = serverMarshaling;
      _sessionManager = sessionManager;
      _logger = logger;

      _ipAddress = GetIPAddress(_uniqueIdentifier);

      // Only the first instance queries the delegation context. All later instances reuse the
      // cached static result.
      if (!_isClientKerberos.HasValue)
      {
        _isClientKerberos = _securityManager.GetDelegationContextValue() == DelegationContext.Local;
      }
    }

    private static string GetIPAddress(string endpoint)
    {
      if (string.IsNullOrEmpty(endpoint))
      {
        return endpoint;
      }

      int startIndex = 0;
      int portSeparator = 0;
      if (endpoint[0] == '[')
      {
        startIndex = 1;
        portSeparator = endpoint.LastIndexOf("]:", StringComparison.Ordinal);
      }
      else
      {
        // For a bare "::1", the last colon is at 1, so ":" is extracted, fails TryParse, and "::1"
        // is returned whole.
        portSeparator = endpoint.LastIndexOf(':');
      }

      // Covers a missing separator (-1), a leading colon such as ":80", and "[]:80", where the
      // separator sits at or before the start of the address.
      if (portSeparator <= startIndex)
      {
        return endpoint;
      }

      string ipAddress = endpoint.Substring(startIndex, portSeparator - startIndex);

      IPAddress address;
      if (IPAddress.TryParse(ipAddress, out address))
      {
        return ipAddress;
      }

      return endpoint;
    }

    /// <summary>
    /// Byte-level wrapper. It parses the header bytes, delegates to the header overload, and turns
    /// the response header back into bytes; the payload bytes pass through.
    /// </summary>
    public async Task<Tuple<byte[], byte[]>> HandlePacketAsync(byte[] headerData, byte[] payload)
    {
      var header = LegacyHeader.FromByteArray(new ArraySegment<byte>(headerData));
      var response = await HandlePacketAsync(header, payload);
      return Tuple.Create(response.Item1.ToByteArray().ToByteArray(), response.Item2);
    }

    public async Task<Tuple<LegacyHeader, byte[]>> HandlePacketAsync(LegacyHeader header, byte[] payload)
    {
      byte[] responseData = null;
      ArchiveX responsePacket = null;
      // Signature and version are echoed from the request, falling back to defaults when the
      // request fields are zero. MessageType stays ServerResponse for call messages, because their
      // case never overwrites it.
      LegacyHeader responseHeader = new LegacyHeader
      {
        HeaderSignature = header.HeaderSignature == default(uint) ? 0x44484353u : header.HeaderSignature,
        HeaderVersion = header.HeaderVersion == default(ushort) ? (ushort)1 : header.HeaderVersion,
        MessageType = MarshalMessageType.ServerResponse,
        MessageFlags = MarshalMessageFlags.None,
        DataSize = 0,
      };

      try
      {
        int payloadOffset = 0;

        // With EnableETW set, the first 16 payload bytes carry an activity GUID. payloadOffset
        // makes the ArchiveX below start after them.
        if (header.MessageFlags.HasFlag(MarshalMessageFlags.EnableETW))
        {
          byte[] payloadGuid = new byte[16];
          Buffer.BlockCopy(payload, 0, payloadGuid, 0, payloadGuid.Length);
          payloadOffset += 16;

          var oldActivityGuid = new Guid(payloadGuid);
          Guid prevActivityGuid = Guid.Empty;
          // The thread's activity id is replaced only when it differs from the one sent by the
          // client.
          if (!System.Diagnostics.Tracing.EventSource.CurrentThreadActivityId.Equals(oldActivityGuid))
          {
            System.Diagnostics.Tracing.EventSource.SetCurrentThreadActivityId(oldActivityGuid, out prevActivityGuid);
          }

          // XOR clears the flag, which HasFlag has just shown to be set, so the logged header no
          // longer carries it.
          header.MessageFlags ^= MarshalMessageFlags.EnableETW;
        }

        Logger.HandlePacketAsyncStart(_sessionCookie, header);

        // Every message except SessionResume starts a session when none is held. A resume instead
        // adopts an existing session in ResumeSession.
        if (header.MessageType != MarshalMessageType.SessionResume && !SessionActive)
        {
          BeginSession();
        }

        // Publishes this connection's cookie to the session manager before any handler runs.
        _sessionManager.CurrentSessionCookie = this._sessionCookie;

        var incomingPacket = new ArchiveX(payload, payloadOffset);
        // Reads the packet version before any argument. Several handlers branch on
        // incomingPacket.Version (v4611, v4612) to choose the wire layout.
        incomingPacket.GetVersion();

        switch (header.MessageType)
        {
          case MarshalMessageType.Authentication:
          case MarshalMessageType.AuthenticationSSPI:
          case MarshalMessageType.AuthenticationWindows:
          case MarshalMessageType.AuthenticationClaims:
            responseHeader.MessageType = header.MessageType;
            responsePacket = Authenticate(incomingPacket, header.MessageType);
            break;

          case MarshalMessageType.SessionCookie:
            responseHeader.MessageType = MarshalMessageType.SessionCookie;
            responsePacket = GetResumableSessionCookie(incomingPacket);
            break;

          case MarshalMessageType.SessionResume:
            responseHeader.MessageType = MarshalMessageType.SessionResume;
            responsePacket = ResumeSession(incomingPacket);
            break;

          case MarshalMessageType.KeyExchange:
            responseHeader.MessageType = MarshalMessageType.KeyExchange;
            responsePacket = GetPublicKey();
            break;

          case MarshalMessageType.DisconnectSession:
            responseHeader.MessageType = MarshalMessageType.DisconnectSession;
            responsePacket = DisconnectSession();
            break;

          case MarshalMessageType.SessionEnd:
            responseHeader.MessageType = MarshalMessageType.SessionEnd;
            responsePacket = SessionEnd(incomingPacket);
            break;

          case MarshalMessageType.SessionData:
            responseHeader.MessageType = MarshalMessageType.SessionData;
            responsePacket = GetSessionData();
            break;

          case MarshalMessageType.SessionImpersonate:
            responseHeader.MessageType = MarshalMessageType.SessionImpersonate;
            responsePacket = ImpersonateSession(incomingPacket);
            break;

          case MarshalMessageType.DelegationTicket:
            responseHeader.MessageType = MarshalMessageType.DelegationTicket;
            responsePacket = DelegationTicket(incomingPacket);
            break;

          case MarshalMessageType.GetConnSecCtxt:
            responseHeader.MessageType = MarshalMessageType.GetConnSecCtxt;
            responsePacket = GetConnectionSecurityContext(incomingPacket);
            break;

          case MarshalMessageType.SetConnSecCtxt:
            responseHeader.MessageType = MarshalMessageType.SetConnSecCtxt;
            responsePacket = SetConnectionSecurityContext(incomingPacket);
            break;

          case MarshalMessageType.ReleaseConnSecCtxt:
            responseHeader.MessageType = MarshalMessageType.ReleaseConnSecCtxt;
            responsePacket = ReleaseConnectionSecurityContext();
            break;

          case MarshalMessageType.Ping:
            responseHeader.MessageType = MarshalMessageType.Ping;
            responsePacket = Ping();
            break;

          // SessionCall and SingletonCall differ only in which marshaler method ServerMarshalAsync
          // invokes. The reply header keeps the ServerResponse type.
          case MarshalMessageType.SingletonCall:
          case MarshalMessageType.SessionCall:
            var result = await InternalMarshalAsync(incomingPacket, header.MessageType == MarshalMessageType.SessionCall);
            responsePacket = result;
            break;

          case MarshalMessageType.ServerInfo:
            responseHeader.MessageType = MarshalMessageType.ServerInfo;
            responsePacket = GetServerInfo();
            break;

          // The throw lands in the catch below, so the client receives a ServerError reply naming
          // the type rather than a dropped connection.
          default:
            throw new NotSupportedException(string.Format("The message type {0} is not supported.", header.MessageType));
        }
      }
      catch (System.Exception e)
      {
        // Any failure in decoding or in a handler is logged and answered with a ServerError packet
        // carrying the exception. If the exception itself cannot be serialized, a plain Exception
        // with the same message is sent instead.
        _logger.LogError(Source, "HandlePacket", LogMessage.ConnectionPacketError, e, this._uniqueIdentifier, e.Message);

        responseHeader.MessageType = MarshalMessageType.ServerError;
        responsePacket = new ArchiveX();
        try
        {
          responsePacket.AddObject(e);
        }
        catch
        {
          responsePacket.AddObject(new Exception(e.Message));
        }

        responsePacket.Update();

        responseHeader.DataSize = (uint)responsePacket.Size;
        responseData = new byte[responseHeader.DataSize];
        Buffer.BlockCopy(responsePacket.Buffer, 0, responseData, 0, responseData.Length);
      }
      finally
      {
        // Runs on both the success and the error path. DataSize always equals the updated packet
        // size, and responseData is a copy of exactly that many bytes of its buffer.
        if (responsePacket != null)
        {
          responsePacket.Update();

          responseHeader.DataSize = (uint)responsePacket.Size;
          responseData = new byte[responsePacket.Size];
          Buffer.BlockCopy(responsePacket.Buffer, 0, responseData, 0, responseData.Length);
        }

        Logger.HandlePacketAsyncStop(_sessionCookie);
      }

      return Tuple.Create(responseHeader, responseData);
    }

    /// <summary>
    /// Writes a lone false when there is no authenticated session. Otherwise it writes true, then
    /// the credential's authenticated flag, full name, label and request source, then two booleans,
    /// all in a fixed order.
    /// </summary>
    private ArchiveX GetSessionData()
    {
      var response = new ArchiveX();

      if (_session == null || !_session.Authenticated)
      {
        response.AddBool(false);
      }
      else
      {
        response.AddBool(true);

        ICredential credential = _session.Owner.PrimaryCredential;
        response.AddBool(credential.Authenticated);
        response.AddString(credential.FullyQualifiedName.FullName);
        response.AddString(credential.FullyQualifiedName.Label);
        response.AddString(credential.AuthenticationRequestSource);
        // The constructor assigns the static before any instance exists, so Value is set here.
        response.AddBool(_isClientKerberos.Value);
        response.AddBool(NativeMethods.IsInDomain);
      }

      response.Update();
      return response;
    }

    /// <summary>
    /// Argument order on the wire: user name, impersonation type as a 16-bit value, claim flag. The
    /// reply is true whenever the manager call returns without throwing.
    /// </summary>
    private ArchiveX ImpersonateSession(ArchiveX incomingPacket)
    {
      string user = incomingPacket.GetString();
      var impType = (ImpersonationType)((ushort)incomingPacket.GetInt16());
      bool claim = incomingPacket.GetBool();

      _securityManager.ImpersonateSessionUserByName(_sessionCookie, user, impType, claim);

      var response = new ArchiveX();
      response.AddBool(true);
      response.Update();
      return response;
    }

    /// <summary>
    /// Arguments are evaluated left to right, so the wire order is encrypted user name, label,
    /// DateTime, then Int32.
    /// </summary>
    private ArchiveX DelegationTicket(ArchiveX incomingPacket)
    {
      var credentials = new EncryptedCredentials
      {
        EncryptedUserName = incomingPacket.GetString(),
        SecurityLabelName = incomingPacket.GetString(),
      };

      var response = new ArchiveX();
      response.AddString(_securityManager.GetDelegationTicket(_sessionCookie, credentials, incomingPacket.GetDateTime(), incomingPacket.GetInt32()));
      response.Update();
      return response;
    }

    /// <summary>
    /// Ends the session whose cookie is named in the packet. EndSession then clears this
    /// connection's own cookie and session regardless.
    /// </summary>
    private ArchiveX SessionEnd(ArchiveX incomingPacket)
    {
      string sessionCookie = incomingPacket.GetString();

      EndSession(sessionCookie);

      var response = new ArchiveX();
      response.AddBool(true);
      response.Update();

      return response;
    }

    /// <summary>
    /// Local state is cleared after the manager call, so the next packet other than SessionResume
    /// starts a fresh session in HandlePacketAsync.
    /// </summary>
    public void EndSession(string sessionCookie)
    {
      _sessionManager.EndSession(sessionCookie);
      _sessionCookie = string.Empty;
      _session = null;
      Logger.SessionStop(sessionCookie);
    }

    /// <summary>
    /// The cookie URI is built before disconnecting so that it carries the current cookie. The
    /// local cookie and _session are kept, so SessionActive stays true afterwards.
    /// </summary>
    private ArchiveX DisconnectSession()
    {
      ArchiveX response = new ArchiveX();
      response.AddString(GetNlbSessionCookieName());
      response.Update();

      _sessionManager.DisconnectSession(this._sessionCookie);

      return response;
    }

    /// <summary>
    /// Resumes the session named in the packet, ends the one this connection held, and adopts the
    /// resumed cookie and its session.
    /// </summary>
    private ArchiveX ResumeSession(ArchiveX incomingPacket)
    {
      string nlbSessionCookie = incomingPacket.GetString();
      _sessionManager.ResumeSession(nlbSessionCookie);

      // SessionResume skips BeginSession, so on a fresh connection _sessionCookie is still empty
      // when it is ended here.
      _sessionManager.EndSession(_sessionCookie);

      _sessionCookie = nlbSessionCookie;
      _session = _sessionManager.GetActiveSession(_sessionCookie);

      var response = new ArchiveX();
      response.AddBool(true);
      response.Update();
      return response;
    }

    private ArchiveX GetConnectionSecurityContext(ArchiveX incomingPacket)
    {
      string securityLabel = incomingPacket.GetString();

      var response = new ArchiveX();
      string securityContext = _securityManager.GetConnectionSecurityContext(_sessionCookie, securityLabel);
      response.AddString(securityContext);
      response.Update();
      return response;
    }

    private ArchiveX SetConnectionSecurityContext(ArchiveX incomingPacket)
    {
      string securityContext = incomingPacket.GetString();

      var response = new ArchiveX();
      response.AddBool(_securityManager.SetConnectionSecurityContext(_sessionCookie, securityContext));
      response.Update();
      return response;
    }

    /// <summary>
    /// Releasing the connection's security context ends the whole session of this connection.
    /// </summary>
    private ArchiveX ReleaseConnectionSecurityContext()
    {
      EndSession(_sessionCookie);

      var response = new ArchiveX();
      response.AddBool(true);
      response.Update();
      return response;
    }

    /// <summary>
    /// Returns the same cookie URI as DisconnectSession, without disconnecting anything.
    /// </summary>
    private ArchiveX GetResumableSessionCookie(ArchiveX incomingPacket)
    {
      var response = new ArchiveX();
      response.AddString(GetNlbSessionCookieName());
      response.Update();
      return response;
    }

    private ArchiveX GetPublicKey()
    {
      var response = new ArchiveX();
      response.AddInt16((short)2);
      response.AddString(_securityManager.GetPublicKey());
      response.Update();
      return response;
    }

    /// <summary>
    /// Starts a session keyed by the client address only when none is held. The start is logged in
    /// either case.
    /// </summary>
    private void BeginSession()
    {
      if (!SessionActive)
      {
        _sessionCookie = _sessionManager.StartSession(_ipAddress);
        // SessionCookie returns _sessionCookie, which has just been assigned.
        _session = _sessionManager.GetActiveSession(SessionCookie);
      }

      Logger.SessionStart(_sessionCookie, _ipAddress);
    }

    /// <summary>
    /// The server-info reply starts with Versions.Current, as Ping does, followed by the saved
    /// ServerInfo fields.
    /// </summary>
    private ArchiveX GetServerInfo()
    {
      IHostEnvironment nlbEnv = _nlbManager.Environment;
      var serverInfo = new APIServerInfo
      {
        EnvironmentGuid = nlbEnv.Guid,
        TimeZoneInfo = TimeZoneInfo.Local,
        Product = K2License.GetEnumDesc(nlbEnv.Product),
        ProductVersion = nlbEnv.ProductVersion,
      };

      ArchiveX packet = CreateServerAx();
      serverInfo.Save(packet);
      packet.Update();
      return packet;
    }

    private static ArchiveX Ping()
    {
      ArchiveX packet = CreateServerAx();
      packet.AddDateTimeOffset(DateTimeOffset.Now);
      packet.Update();
      return packet;
    }

    /// <summary>
    /// Only the ServerInfo and Ping replies are built through here, so only those start with a
    /// version.
    /// </summary>
    private static ArchiveX CreateServerAx()
    {
      ArchiveX packet = new ArchiveX();
      packet.AddVersion(Versions.Current);
      return packet;
    }

    /// <summary>
    /// Wire layout: type name, method name, Int32 count, then, when count &gt; 0, the parameter
    /// types, one value per type, and the null flags. Before v4612 the two arrays come
    /// binary-formatted through GetOlderList. The reply is false for a null result, otherwise true
    /// followed by the object.
    /// </summary>
    private async Task<ArchiveX> InternalMarshalAsync(ArchiveX incomingPacket, bool sessionCall)
    {
      string typeName = incomingPacket.GetString();
      string methodName = incomingPacket.GetString();
      object[] paramValues = null;
      bool[] nullValues = null;

      int paramCount = incomingPacket.GetInt32();
      // A count of zero or less leaves both arrays null for the marshaler.
      if (paramCount > 0)
      {
        Type[] paramTypes = incomingPacket.Version >= Versions.v4612 ? incomingPacket.GetTypeArray() : (Type[])GetOlderList(incomingPacket);
        paramValues = new object[paramCount];
        for (int i = 0; i < paramCount; ++i)
        {
          // Each value is read using its declared type. A type list shorter than paramCount throws
          // here and produces a ServerError reply.
          paramValues[i] = incomingPacket.GetTypeOf(paramTypes[i]);
        }

        nullValues = incomingPacket.Version >= Versions.v4612 ? incomingPacket.GetBoolArray() : (bool[])GetOlderList(incomingPacket);
      }

      var returnValue = await ServerMarshalAsync(sessionCall, typeName, methodName, paramValues, nullValues);

      var response = new ArchiveX();
      // Void methods and non-generic tasks both end up null, so both produce the single false.
      if (returnValue == null)
      {
        response.AddBool(false);
      }
      else
      {
        response.AddBool(true);
        response.AddObject(returnValue);
      }

      response.Update();
      return response;
    }

    /// <summary>
    /// Before v4612 the type list and the null list travel binary-formatted: only a Type[] (its
    /// types as unity holders) or a bool[] is read.
    /// </summary>
    private static object GetOlderList(ArchiveX incomingPacket)
    {
      // A null byte array yields null, which the caller's cast turns into a null array.
      byte[] bytes = incomingPacket.GetByteArray();
      if (bytes == null)
      {
        return null;
      }

      using (var stream = new MemoryStream(bytes))
      {
        return new BinaryFormatter { Binder = new TypeListBinder() }.Deserialize(stream);
      }
    }

    private sealed class TypeListBinder : SerializationBinder
    {
      /// <summary>
      /// Looked up by name from the assembly that defines Type, since this type cannot be named
      /// with typeof.
      /// </summary>
      private static readonly Type _unityHolderType = typeof(Type).Assembly.GetType("System.UnitySerializationHolder");

      /// <summary>
      /// Resolves only Type and the serialization holder type. Any other name throws
      /// SerializationException, which aborts Deserialize and ends as a ServerError reply.
      /// </summary>
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName);
        if (type == typeof(Type) || type == _unityHolderType)
        {
          return type;
        }

        throw new SerializationException(string.Format(CultureInfo.CurrentCulture, "The type {0} is not allowed in a call packet.", typeName));
      }
    }

    /// <summary>
    /// Routes to the session or singleton marshaler with this connection's cookie. A returned Task
    /// is awaited and replaced by its result, and any other value is returned as is.
    /// </summary>
    private async Task<object> ServerMarshalAsync(bool sessionCall, string typeName, string methodName, object[] paramValues, bool[] nullValues)
    {
      object result = sessionCall ?
        (object)_serverMarshaling.SessionMarshal(typeName, methodName, paramValues, nullValues, _sessionCookie) : (object)_serverMarshaling.SingletonMarshal(typeName, methodName, paramValues, nullValues, _sessionCookie);

      var task = result as Task;
      if (task != null)
      {
        await task;

        // The comparison is on the exact type, because every Task<T> is also a Task, so the
        // as-cast alone cannot separate them.
        if (task.GetType().TypeHandle.Equals(_taskTypeHandle))
        {
          result = null;
        }
        else
        {
          // dynamic reads Result without knowing T at compile time. The task has already
          // completed, so this read does not wait.
          result = (task as dynamic).Result;
        }
      }

      return result;
    }

    /// <summary>
    /// The AuthResult is always written as Int16. SSPI also writes the outgoing token length and
    /// bytes, or a length of 0 when there is no token. Any other message type throws.
    /// </summary>
    internal ArchiveX Authenticate(ArchiveX incomingPacket, MarshalMessageType messageMarshalType)
    {
      Logger.AuthenticateStart(this._sessionCookie, messageMarshalType);

      var response = new ArchiveX();
      AuthResult authResult = AuthResult.InvalidAuthRequested;

      switch (messageMarshalType)
      {
        case MarshalMessageType.AuthenticationSSPI:
          byte[] outBuffer;
          authResult = AuthenticateSSPI(incomingPacket, out outBuffer);
          response.AddInt16((short)authResult);
          if (outBuffer != null)
          {
            response.AddInt32(outBuffer.Length);
            response.AddByteArray(outBuffer);
          }
          else
          {
            response.AddInt32(0);
          }

          break;

        case MarshalMessageType.Authentication:
        case MarshalMessageType.AuthenticationWindows:
          authResult = AuthenticateWindows(incomingPacket, messageMarshalType == MarshalMessageType.AuthenticationWindows);
          response.AddInt16((short)authResult);
          break;

        case MarshalMessageType.AuthenticationClaims:
          authResult = AuthenticateIIdentity(incomingPacket);
          response.AddInt16((short)authResult);
          break;

        default:
          throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Resources.AuthenticationNotSupported, messageMarshalType));
      }

      Logger.AuthenticateStop(_sessionCookie, authResult);

      response.Update();
      return response;
    }

    /// <summary>
    /// From v4611 only a user name is read. Older packets carry label, user, password and extra
    /// data as encrypted strings plus a service-account flag. isWindows selects the Windows variant
    /// of the manager call.
    /// </summary>
    private AuthResult AuthenticateWindows(ArchiveX incomingPacket, bool isWindows)
    {
      if (incomingPacket.Version >= Versions.v4611)
      {
        string userName = incomingPacket.GetString();

        Logger.AuthenticateWindowsSession(_sessionCookie, isWindows, userName, _ipAddress);
        if (!isWindows)
        {
          return _securityManager.AuthenticateSession(_sessionCookie, userName, _ipAddress);
        }
        else
        {
          return _securityManager.AuthenticateWindowsSession(_sessionCookie, userName, _ipAddress);
        }
      }

      var credentials = new EncryptedCredentials
      {
        SecurityLabelName = incomingPacket.GetString(),
        EncryptedUserName = incomingPacket.GetString(),
        EncryptedPassword = incomingPacket.GetString(),
        EncryptedExtraData = incomingPacket.GetString(),
      };

      bool isServiceAccount = incomingPacket.GetBool();
      if (!isWindows)
      {
        return _securityManager.AuthenticateSession(_sessionCookie, credentials, isServiceAccount, _ipAddress);
      }
      else
      {
        return _securityManager.AuthenticateWindowsSession(_sessionCookie, credentials, isServiceAccount, _ipAddress);
      }
    }

    /// <summary>
    /// The Int32 count precedes the buffer on the wire and must be consumed first. From v4611 a
    /// user name follows the buffer; older packets send a label and a service-account flag instead.
    /// </summary>
    internal AuthResult AuthenticateSSPI(ArchiveX incomingPacket, out byte[] outBuffer)
    {
      int inBufferCount = incomingPacket.GetInt32();
      byte[] inBuffer = incomingPacket.GetByteArray();
      outBuffer = null;

      if (incomingPacket.Version >= Versions.v4611)
      {
        string userName = incomingPacket.GetString();
        Logger.AuthenticateNativeSession(_sessionCookie, userName, _ipAddress);
        return _securityManager.AuthenticateNativeSession(_sessionCookie, inBuffer, ref outBuffer, userName, _ipAddress);
      }

      string securityLabel = incomingPacket.GetString();
      bool isServiceAccount = incomingPacket.GetBool();
      return _securityManager.AuthenticateNativeSession(_sessionCookie, inBuffer, ref outBuffer, securityLabel, isServiceAccount, _ipAddress);
    }

    /// <summary>
    /// Chooses the claims version from the identity's runtime type name, and any unlisted type
    /// keeps v22. The identity is exchanged for a SAML token, and an empty token throws
    /// ArgumentException.
    /// </summary>
    internal AuthResult AuthenticateIIdentity(ArchiveX incomingPacket)
    {
      var identity = (System.Security.Principal.IIdentity)incomingPacket.GetObject();
      ClaimsVersion claimsVersion = ClaimsVersion.v22;
      switch (identity.GetType().FullName)
      {
        case "Microsoft.IdentityModel.Claims.ClaimsIdentity":
          claimsVersion = ClaimsVersion.v22;
          break;
        case "System.Security.Claims.ClaimsIdentity":
          claimsVersion = ClaimsVersion.v43;
          break;
      }

      var securityClaims = _securityManager.GetSecurityClaimsContext(claimsVersion);
      string tokenXml = null;
      // A failure while resolving the name, the credential id or the stored token leaves tokenXml
      // null, and authentication goes on without it.
      try
      {
        string fqn = securityClaims.ResolveClaimsToUserFullyQualifiedName(identity, _securityManager.ClaimTypeMappings);
        string credentialId = _securityManager.GetCredentialID(fqn);
        Guid credentialGuid;
        if (!string.IsNullOrEmpty(credentialId) && Guid.TryParse(credentialId, out credentialGuid))
        {
          tokenXml = _securityManager.GetClaimsTokenXml(credentialGuid).TokenXml;
        }
      }
      catch
      {
      }

      ClaimsTokenType tokenType = default(ClaimsTokenType);
      string samlToken = securityClaims.AuthenticateIIdentity(identity, ref tokenType, tokenXml);
      if (string.IsNullOrEmpty(samlToken))
      {
        throw new ArgumentException(Resources.SamlTokenEmpty);
      }

      if (incomingPacket.Version >= Versions.v4611)
      {
        string userName = incomingPacket.GetString();
        Logger.AuthenticateIIdentitySession(_sessionCookie, string.Empty, tokenType, userName, _ipAddress, claimsVersion);
        return _securityManager.AuthenticateIIdentitySession(_sessionCookie, samlToken, tokenType, userName, _ipAddress, claimsVersion);
      }

      bool isServiceAccount = incomingPacket.GetBool();
      return _securityManager.AuthenticateIIdentitySession(_sessionCookie, samlToken, tokenType, isServiceAccount, _ipAddress, claimsVersion);
    }

    private string GetNlbSessionCookieName()
    {
      return new UriBuilder(UriScheme, Dns.GetHostEntry(Environment.MachineName).HostName, _serverMarshaling.GetConfigurationManagerContext().Port, _sessionCookie).ToString();
    }

    /// <summary>
    /// Only a connected session is ended with the manager. A disconnected one is just released
    /// locally.
    /// </summary>
    public void Dispose()
    {
      if (SessionActive)
      {
        if (SessionConnected)
        {
          _sessionManager.EndSession(_sessionCookie);
        }

        _session = null;
      }
    }
  }
}
