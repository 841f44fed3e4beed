using System;
using System.IO;

namespace SourceCode.Net
{
  /// <devdoc>
  ///   <para>
  ///     The <see cref="SocketConnection" /> class is the base class for
  ///     asynchronous socket connections with optional TLS encryption.
  ///   </para>
  /// </devdoc>
  public class SocketConnection : Disposable
  {
    #region Type: AsyncResult

    /// <devdoc>
    ///   <para>
    ///     Represents the result of an asynchronous operation.
    ///   </para>
    /// </devdoc>
    private class ConnectAsyncResult : IAsyncResult
    {
      #region Instance Members: Variables

      /// <summary>
      /// Holds the caller's state object, returned unchanged through AsyncState so the caller can
      /// match a completion to its request.
      /// </summary>
      private object _asyncState;
      private System.Threading.ManualResetEvent _waitHandle;
      private bool _isCompleted;
      private System.AsyncCallback _callback;
      /// <summary>
      /// Set only in BootTls mode, between starting the handshake and its completion callback,
      /// which finishes authentication on this same stream.
      /// </summary>
      public System.Net.Security.SslStream _ssl;
      /// <summary>
      /// Set before Complete when connecting or the handshake fails; EndConnect rethrows it unless
      /// a Disconnected handler marks it handled.
      /// </summary>
      public Exception _ex;

      #endregion

      #region Instance Members: IAsyncResult

      public object AsyncState
      {
        get { return _asyncState; }
      }

      public System.Threading.WaitHandle AsyncWaitHandle
      {
        get { return _waitHandle; }
      }

      public bool CompletedSynchronously
      {
        // Every connect finishes on a callback, including a failure raised inside BeginConnect, so
        // this is reported as false.
        get { return false; }
      }

      public bool IsCompleted
      {
        get { return _isCompleted; }
      }

      #endregion

      #region Instance Constructor

      /// <devdoc>
      ///   <para>
      ///     Initializes a new instance of the <see cref="SocketConnection.ConnectAsyncResult" />
      ///     class.
      ///   </para>
      /// </devdoc>
      public ConnectAsyncResult(AsyncCallback callback, object state)
      {
        _callback   = callback;
        _asyncState = state;

        // Created unsignalled so EndConnect blocks until Complete sets it.
        _waitHandle = new System.Threading.ManualResetEvent(false);
        _waitHandle.Reset();
      }

      #endregion

      #region Instance Methods

      /// <summary>
      /// Order matters: the handle is set before the user callback runs, so a callback that calls
      /// EndConnect at once never blocks.
      /// </summary>
      public void Complete()
      {
        _isCompleted = true;
        _waitHandle.Set();

        if (_callback != null)
          _callback(this);
      }

      #endregion
    }
    #endregion

    #region Type: TlsAsyncResult

    /// <devdoc>
    ///   <para>
    ///     Represents the result of an asynchronous operation.
    ///   </para>
    /// </devdoc>
    private class TlsAsyncResult : IAsyncResult
    {
      #region Instance Members: Variables

      private object _asyncState;
      private System.Threading.ManualResetEvent _waitHandle;
      /// <summary>
      /// True when the connection was already encrypted, so no handshake is started and the result
      /// completes before BeginStartTls returns.
      /// </summary>
      private bool _sync;
      private bool _isCompleted;
      private System.AsyncCallback _callback;
      public System.Net.Security.SslStream _ssl;
      public Exception _ex;

      #endregion

      #region Instance Members: IAsyncResult

      public object AsyncState
      {
        get { return _asyncState; }
      }

      public System.Threading.WaitHandle AsyncWaitHandle
      {
        get { return _waitHandle; }
      }

      public bool CompletedSynchronously
      {
        get { return _sync; }
      }

      public bool IsCompleted
      {
        get { return _isCompleted; }
      }

      #endregion

      #region Instance Constructor

      /// <devdoc>
      ///   <para>
      ///     Initializes a new instance of the <see cref="SocketConnection.TlsAsyncResult" />
      ///     class.
      ///   </para>
      /// </devdoc>
      public TlsAsyncResult(AsyncCallback callback, object state, bool sync, System.Net.Security.SslStream ssl)
      {
        _callback   = callback;
        _asyncState = state;

        _waitHandle = new System.Threading.ManualResetEvent(false);
        _waitHandle.Reset();
        _sync = sync;
        _ssl = ssl;
      }

      #endregion

      #region Instance Methods

      public void Complete()
      {
        _isCompleted = true;
        _waitHandle.Set();

        if (_callback != null)
          _callback(this);
      }

      #endregion
    }
    #endregion

    #region Instance Members: Variables

    private bool _builderLocked;
    private SocketConnectionStringBuilder _builder;
    private System.Net.Sockets.TcpClient _socket;
    private System.Net.Sockets.NetworkStream _networkStream;
    private System.IO.Stream _activeStream;
    /// <summary>
    /// One shared receive buffer; only one read is ever outstanding, because each read is issued
    /// from the completion of the one before.
    /// </summary>
    private byte[] _buffer = new byte[1024];

    #endregion

    #region Instance Members: Properties

    protected SocketConnectionStringBuilder ConnectionStringBuilder
    {
      get { return _builder; }
    }

    #endregion

    #region Instance Members: Events

    /// <devdoc>
    /// Occurs when the the connection is unexpectedly terminated.
    /// </devdoc>
    public event EventHandler<ExceptionEventArgs> Disconnected;
    /// <devdoc>
    /// Occurs when the handler encounters an exception outside the request
    /// of an action.
    /// </devdoc>
    public event EventHandler<ExceptionEventArgs> Exception;

    #endregion

    #region Instance Constructors

    /// <devdoc>
    ///   <para>Initializes a new instance of the <see cref="SocketConnection" />
    ///   with default settings.</para>
    /// </devdoc>
    public SocketConnection()
    {
      _builder = CreateBuilder(null);
    }

    /// <devdoc>
    /// Initializes a new instance of the <see cref="SocketConnection" /> with
    /// provided connection string.
    /// </devdoc>
    /// <param name="connectionString">
    /// A string containing the server name, password, etc.
    /// </param>
    public SocketConnection(string connectionString)
    {
      _builder = CreateBuilder(connectionString);
    }

    #endregion

    #region Instance Methods

    protected virtual SocketConnectionStringBuilder CreateBuilder(string value)
    {
      return new SocketConnectionStringBuilder(value);
    }

    #region Connection

    public IAsyncResult BeginConnect(AsyncCallback callback, object state)
    {
      if(_builder == null)
        throw new InvalidOperationException(Errors.SmtpConnection_NoConnectionString);

      // lock the connectionstring builder to prevent modification of the connection string
      _builderLocked = true;

      _socket = new System.Net.Sockets.TcpClient();

      ConnectAsyncResult result = new ConnectAsyncResult(callback, state);

      try
      {
        // The connect result is passed as state so InitEndConnect can find it; the IAsyncResult it
        // receives belongs to TcpClient, not to this class.
        _socket.BeginConnect(ConnectionStringBuilder.Host, ConnectionStringBuilder.Port,
          new System.AsyncCallback(InitEndConnect), result);
      }
      catch(Exception ex)
      {
        // A synchronous failure still reaches the caller through the callback and EndConnect
        // rather than as an exception from BeginConnect.
        result._ex = new SocketConnectionException(SocketConnectionExceptionReason.ConnectFailed, ex);
        result.Complete(); // invokes callback
      }

      return result;
    }

    /// <devdoc>
    ///   <para>
    ///     Called by the <see href="http://msdn2.microsoft.com/en-us/library/dwd9klee.aspx">System.Threading.AsyncCallback Delegate</see>
    ///     during asynchronous processing.
    ///   </para>
    /// </devdoc>
    /// <param name="result">
    ///   Parameter not defined.
    /// </param>
    private void InitEndConnect(IAsyncResult result)
    {
      ConnectAsyncResult r;

      // The TcpClient result carries the connect result in AsyncState; it is not the same object.
      r = result.AsyncState as ConnectAsyncResult;

      if(r == null)
        throw new ArgumentException("result");

      try
      {
        _socket.EndConnect(result);

        // OnConnected runs before any TLS handshake, and its exceptions are swallowed so a faulty
        // override cannot turn a good connection into a failed one.
        try { OnConnected(); } catch { }
      }
      catch(Exception ex)
      {
        r._ex = new SocketConnectionException(SocketConnectionExceptionReason.ConnectFailed, ex);
        r.Complete();
        return;
      }

      // StartTls and plain modes begin on the raw stream; only BootTls negotiates TLS before the
      // caller is told the connection succeeded.
      if(ConnectionStringBuilder.TlsMode != TlsMode.BootTls)
      {
        _networkStream = _socket.GetStream();

        ChangeActiveStream(_networkStream);

        IsConnected = true;
        r.Complete();
      }
      else
      {
        try
        {
          System.Net.Security.SslStream s;

          _networkStream = _socket.GetStream();
          // false for leaveInnerStreamOpen: disposing the SslStream also closes the network
          // stream.
          s = new System.Net.Security.SslStream(_networkStream, false);
          r._ssl = s;
          // The server is authenticated against the configured host name, so Host must match the
          // server certificate.
          s.BeginAuthenticateAsClient(ConnectionStringBuilder.Host, new AsyncCallback(InitEndConnectSsl), r);
        }
        catch(Exception ex)
        {
          r._ex = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);
          r.Complete();
          return;
        }
      }
    }

    /// <summary>Called when the socket connects</summary>
    protected virtual void OnConnected()
    {
    }

    /// <devdoc>
    ///   <para>
    ///     Called by the <see cref="System.AsyncCallback" />
    ///     delegate during asynchronous processing.
    ///   </para>
    /// </devdoc>
    /// <param name="result">
    ///   Parameter not defined.
    /// </param>
    private void InitEndConnectSsl(IAsyncResult result)
    {
      ConnectAsyncResult r;

      r = result.AsyncState as ConnectAsyncResult;

      if(r == null)
        throw new ArgumentException("result");

      try
      {
        r._ssl.EndAuthenticateAsClient(result);
      }
      catch(Exception ex)
      {
        r._ex = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);
        r.Complete();
        return;
      }
      // Reads and sends are switched to the encrypted stream only after the handshake succeeds; on
      // failure nothing is marked connected.
      ChangeActiveStream(r._ssl);
      IsConnected = true;
      IsEncrypted = true;
      r.Complete();
    }

    public void EndConnect(IAsyncResult result)
    {
      ConnectAsyncResult r = result as ConnectAsyncResult;

      if(r == null)
        throw new ArgumentException("result");

      // Blocks the calling thread until the connect and any BootTls handshake have finished.
      result.AsyncWaitHandle.WaitOne();

      if(r._ex != null)
      {
        // A Disconnected handler that sets Handled suppresses the exception, and EndConnect then
        // returns without starting the read loop.
        if(PrivateDisconnected(r._ex))
          return;

        throw r._ex;
      }

      // The receive loop starts here, not in the callbacks, so no data is read before the caller
      // has seen the connection succeed.
      BeginRead();
    }

    #endregion

    #region Start TLS

    /// <summary>Enabled encryption for the current connection.</summary>
    public void StartTls()
    {
      // A second call is a no-op, so a connection is never wrapped in TLS twice.
      if(IsEncrypted)
        return;

      System.Net.Security.SslStream stream;

      try
      {
        // Wraps the raw network stream, not the active one; the handshake runs synchronously on
        // the calling thread.
        stream = new System.Net.Security.SslStream(_networkStream, false);
        stream.AuthenticateAsClient(ConnectionStringBuilder.Host);

        // OnEncrypted runs before the active stream is switched, so anything it sends still goes
        // out unencrypted.
        try { OnEncrypted(); } catch { }
      }
      catch(Exception ex)
      {
        Exception ex2 = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);

        // If a handler marks the failure handled, the stream stays unencrypted and no exception is
        // thrown.
        if(PrivateDisconnected(ex2))
          return;

        throw ex2;
      }

      ChangeActiveStream(stream);
      IsEncrypted = true;
    }

    /// <summary>Called after the connection is encrypted</summary>
    protected virtual void OnEncrypted()
    {
    }

    public IAsyncResult BeginStartTls(AsyncCallback callback, object state)
    {
      System.Net.Security.SslStream stream;
      TlsAsyncResult result;

      // When already encrypted, no SslStream is created and the null stream is never used because
      // the result completes at once.
      stream = IsEncrypted ? null : new System.Net.Security.SslStream(_networkStream, false);
      result = new TlsAsyncResult(callback, state, IsEncrypted, stream);

      if(result.CompletedSynchronously)
        result.Complete(); // invokes user callback
      else
      {
        try
        {
          result._ssl.BeginAuthenticateAsClient(ConnectionStringBuilder.Host, new AsyncCallback(InitEndTls), result);
        }
        catch(Exception ex)
        {
          result._ex = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);
          result.Complete(); // invokes user callback
        }
      }

      return result;
    }

    /// <devdoc>
    ///   <para>
    ///     Called by the <see cref="System.AsyncCallback" />
    ///     delegate during asynchronous processing.
    ///   </para>
    /// </devdoc>
    /// <param name="result">
    ///   Parameter not defined.
    /// </param>
    private void InitEndTls(IAsyncResult result)
    {
      TlsAsyncResult r;

      r = result.AsyncState as TlsAsyncResult;

      if(r == null)
        throw new ArgumentException("result");

      try
      {
        r._ssl.EndAuthenticateAsClient(result);

        try { OnEncrypted(); } catch { }
      }
      catch(Exception ex)
      {
        r._ex = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);
        r.Complete();
        return;
      }

      // A read already waiting on the old stream is ignored by EndRead once this switch happens,
      // because its state no longer matches the active stream, so reading restarts on the new one.
      ChangeActiveStream(r._ssl);
      IsEncrypted = true;

      try
      {
        BeginRead();
      }
      catch(Exception ex)
      {
        r._ex = new SocketConnectionException(SocketConnectionExceptionReason.TlsFailed, ex);
      }
      r.Complete();
    }

    public void EndStartTls(IAsyncResult result)
    {
      TlsAsyncResult r = result as TlsAsyncResult;

      if(r == null)
        throw new ArgumentException("result");

      // EndStartTls always blocks until the handshake has completed or failed.
      result.AsyncWaitHandle.WaitOne();

      if(r._ex != null)
      {
        if(PrivateDisconnected(r._ex))
          return;

        throw r._ex;
      }
    }

    #endregion

    private void ChangeActiveStream(System.IO.Stream target)
    {
      _activeStream = target;
    }

    #region Read/Receive/Decrypt

    private void BeginRead()
    {
      // The stream itself is passed as state so EndRead can tell whether the active stream changed
      // while the read was pending.
      _activeStream.BeginRead(_buffer, 0, _buffer.Length, new AsyncCallback(EndRead), _activeStream);
    }

    private void EndRead(IAsyncResult result)
    {
      // A completion from a stream that is no longer active is dropped, and no new read is issued
      // for it.
      if(_activeStream == result.AsyncState)
      {
        try
        {
          // A count of zero, which the stream returns when the peer closes, is reported as a
          // disconnection and no further read is started.
          int count = _activeStream.EndRead(result);
          if(count == 0)
          {
            PrivateDisconnected(new EndOfStreamException());
            return;
          }
          try
          {
            OnDataReceived(_buffer, 0, count);
          }
          catch(Exception ex)
          {
            // An exception from OnDataReceived is reported through the Exception event and the
            // loop keeps reading.
            Exception.Fire(this, new ExceptionEventArgs(ex));
          }
          BeginRead();
        }
        catch(Exception ex)
        {
          // The read is treated as a drop only when the socket is gone or reports not connected;
          // otherwise it is reported and reading is retried.
          if (false == (_socket != null && _socket.Connected))
          {
            // The connection has been dropped by the server, client, or network.
            IsConnected = false;
            IsEncrypted = false;
            // Unlocking here lets ConnectionString be changed before reconnecting.
            _builderLocked = false;

            PrivateDisconnected(ex);
          }
          else
          {
            ExceptionEventArgs args;

            args = new ExceptionEventArgs(ex);
            Exception.Fire(this, args);
            try
            {
              BeginRead();
            }
            catch(Exception ex2)
            {
              PrivateDisconnected(ex2);
            }
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Resets the connection state, raises Disconnected and then OnDisconnected; returns true when
    /// a handler set Handled.
    /// </summary>
    private bool PrivateDisconnected(Exception ex)
    {
      ExceptionEventArgs args;

      IsConnected = false;
      IsEncrypted = false;
      _builderLocked = false;

      args = new ExceptionEventArgs(ex);
      Disconnected.Fire(this, args);
      OnDisconnected();

      return args.Handled;
    }

    protected virtual void OnDisconnected()
    {
    }

    protected virtual void OnDataReceived(byte[] buffer, int offset, int count)
    {
    }

    #region Send

    protected virtual void Send(byte[] data, int start, int length)
    {
      // Writes synchronously to whichever stream is active, so after TLS is started data is
      // encrypted without the caller changing anything.
      _activeStream.Write(data, start, length);
    }
    #endregion

    #region Close

    public void Disconnect()
    {
      // Does nothing unless a connect or handshake has completed successfully.
      if(!IsConnected)
        return;

      OnDisconnect();
    }

    protected virtual void OnDisconnect()
    {
      _socket.Close();
    }
    #endregion

    #region Disconnected

    protected virtual bool RaiseDisconnect(Exception reason)
    {
      ExceptionEventArgs args;

      args = new ExceptionEventArgs(reason);
      Disconnected.Fire(this, args);
      return args.Handled;
    }

    #endregion

    protected virtual bool RaiseException(Exception exception)
    {
      ExceptionEventArgs args;

      args = new ExceptionEventArgs(exception);
      Exception.Fire(this, args);
      return args.Handled;
    }

    #region Dispose

    protected override void Dispose(bool disposing)
    {
      // The active stream is disposed before the socket is closed; fields are read into locals
      // first so each is released only once.
      System.IO.Stream activeStream = _activeStream;
      if (activeStream != null)
      {
        activeStream.Dispose();
        _activeStream = null;
      }

      System.Net.Sockets.TcpClient socket = _socket;
      if (socket != null)
      {
        socket.Close();
        _socket = null;
      }

      // Handlers are removed so a disposed connection keeps no subscribers alive.
      Disconnected = null;
      Exception = null;
    }
    #endregion

    #endregion

    #region Instance Properties

    /// <devdoc>
    /// Gets or sets the connection string for the server including the
    /// TCP port number and TLS requirements.
    /// </devdoc>
    public string ConnectionString
    {
      get
      {
        if (_builder == null)
          return null;

        return _builder.ToString();
      }

      set
      {
        // The connection string cannot change from BeginConnect until a disconnection is detected.
        if (_builderLocked)
          throw new InvalidOperationException(Errors.InvalidOperation_SocketIsConected);

        // An empty or null value removes the builder, and BeginConnect then throws until a new
        // string is set.
        if (string.IsNullOrEmpty(value))
        {
          _builder = null;
          return;
        }

        _builder = CreateBuilder(value);
      }
    }

    public bool IsConnected
    {
      get;
      private set;
    }

    public bool IsEncrypted
    {
      get;
      private set;
    }

    #endregion
  }

  #region Contains: SocketConnectionException

  /// <summary>Provides a error class for a specific <see cref="SocketConnection" />.</summary>
  [Serializable()]
  public class SocketConnectionException : Exception
  {
    #region Properties

    /// <summary>Provides the reason for the error or an exception code.</summary>
    /// <value>An <see cref="SocketConnectionExceptionReason" /> enum.</value>
    public SocketConnectionExceptionReason Reason
    {
      get;
      private set;
    }
    #endregion

    #region Constructors

    /// <summary>Default constructor.</summary>
    public SocketConnectionException()
      : this(SocketConnectionExceptionReason.Unknown)
    {
    }

    /// <summary>Provides the reason for the error or an exception code.</summary>
    /// <param name="reason">Encapsulated value that will provide reason that a <see cref="SocketConnectionException" /> error occurred.</param>
    public SocketConnectionException(SocketConnectionExceptionReason reason)
      : base(Format(reason))
    {
      Reason = reason;
    }

    public SocketConnectionException(SocketConnectionExceptionReason reason, Exception inner)
      : base(Format(reason), inner)
    {
      Reason = reason;
    }

    #endregion Constructors

    #region Instance Members: Serialize

    /// <param name="info"></param>
    /// <param name="context"></param>
    protected SocketConnectionException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
      : base(info, context)
    {
      // Restores the value stored under "Reason" by GetObjectData; the two key names must stay the
      // same.
      Reason = (SocketConnectionExceptionReason)info.GetValue("Reason", typeof(SocketConnectionExceptionReason));
    }

    /// <summary>
    /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
    /// </summary>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
      base.GetObjectData(info, context);
      info.AddValue("Reason", Reason);
    }

    #endregion
    #region Methods

    private static string Format(SocketConnectionExceptionReason reason)
    {
      return reason.FormatEnumValue(Errors.ResourceManager);
    }

    #endregion Methods
  }

  #endregion
}
