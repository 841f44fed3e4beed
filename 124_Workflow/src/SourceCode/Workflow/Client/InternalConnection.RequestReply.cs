namespace SourceCode.Workflow.Client {
  using System;
  using System.Text;

  /// <summary>
  /// The request and reply half of the connection. A request goes out as one message of its type
  /// holding the archive; the reply is one message holding the answer archive, or an Error message
  /// holding the server's text in UTF-16.
  /// </summary>
  public partial class InternalConnection {

    internal bool m_UsedSSPI;

    internal Runtime.ArchiveX Call(Runtime.ArchiveX ar, MessageType type) {
      if (m_Com == null) {
        throw new ClientException(Global.m_RM.GetString("ConnectionNotOpen"));
      }
      m_Com.Send(new ClientMessage(type, ar.Buffer), ar.StartIndex, ar.Size);
      byte[] data = Receive();
      // A function that returns nothing is answered with an empty message.
      if (data == null || data.Length == 0) {
        return null;
      }
      return new Runtime.ArchiveX(data);
    }

    internal byte[] Receive() {
      ClientMessage msg = m_Com.Receive();
      if (msg.m_MessageType == MessageType.Error) {
        throw new ClientException(msg.m_Buffer == null ? string.Empty : Encoding.Unicode.GetString(msg.m_Buffer));
      }
      return msg.m_Buffer;
    }

    /// <summary>
    /// Stand-in for the Windows SSPI (Kerberos/NTLM) handshake, which this platform does not
    /// offer: given credentials are sent as a connection string for the server to check, and the
    /// current logon, which only SSPI could prove, is refused.
    /// </summary>
    internal Runtime.ArchiveX AuthenticateSSPI(string domain, string username, string password, string package) {
      m_UsedSSPI = true;
      if (String.IsNullOrEmpty(username)) {
        throw new ClientException("Integrated authentication of the current logon needs SSPI (" + package + "), which is not available here; give a user name and password.");
      }
      ConnectionSetup setup = new ConnectionSetup();
      if (!String.IsNullOrEmpty(domain)) {
        setup.ConnectionParameters[ConnectionSetup.ParamKeys.WindowsDomain] = domain;
      }
      setup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID] = username;
      setup.ConnectionParameters[ConnectionSetup.ParamKeys.Password] = password ?? string.Empty;
      return AuthenticateExternal(setup.ConnectionString);
    }
  }
}
