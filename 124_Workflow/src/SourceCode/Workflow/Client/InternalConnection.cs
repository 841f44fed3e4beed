/*
 * Manages one client connection to the server. It loads a pluggable IClientCommunication from an
 * assembly named in the setup dictionary, runs a version handshake, and authenticates by one of
 * three routes. Connect must run first, because it stores the setup data and sets m_Com, which
 * GetInformation, Authenticate and Close read. Each route builds an ArchiveX request sent through
 * Call.
 */
namespace SourceCode.Workflow.Client {
  using System;
  using System.Collections.Specialized;
  using System.Reflection;
  using SourceCode.Workflow.Runtime;

  using System.Security.Principal;
  using System.Runtime.InteropServices;
  using System.Text;

  public partial class InternalConnection : IInternalConnection, System.IDisposable {

    internal IClientCommunication m_Com;
    internal StringDictionary m_Data;
    internal sbyte m_Version;
    internal Boolean m_IsPartOfDomain;
    internal Boolean m_IsFallbackEnabled;


    public InternalConnection() {
    }

    /// <summary>
    /// Both branches close m_Com and dispose it when it implements IDisposable; the public Dispose
    /// passes true.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing) {
      if (disposing) {
        ReleaseCommunication();
      } else {
        ReleaseCommunicationOnFinalize();
      }
    }

    private void ReleaseCommunication()
    {
        if (m_Com != null)
        {
            m_Com.Close();
            IDisposable comDispose = m_Com as IDisposable;
            if (comDispose != null)
            {
                comDispose.Dispose();
            }
        }
    }


    private void ReleaseCommunicationOnFinalize()
    {
        if (m_Com != null)
        {
            m_Com.Close();
            IDisposable comDispose = m_Com as IDisposable;
            if (comDispose != null)
            {
                comDispose.Dispose();
            }
        }
    }


    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }



    /// <summary>
    /// The order matters: the network type is created from the named assembly and connected with
    /// the same dictionary, and only then does GetInformation use m_Com for the handshake.
    /// </summary>
    public void Connect(StringDictionary Data) {

      this.m_Data = Data;
      string nettype = Data[ConnectionSetup.ParamKeys.NetworkType];
      Assembly networkass = Assembly.Load(Data[ConnectionSetup.ParamKeys.NetworkAssembly]);
      IClientCommunication net = (IClientCommunication) networkass.CreateInstance(nettype);
      this.m_Com = net;
      net.Connect(Data);
      this.GetInformation();
    }
    /// <summary>
    /// Anonymous set to true sends "Anonymous" as an external login. Otherwise the connection
    /// string comes from OriginalConStr, then ConnectionString, and is used for an external login
    /// unless Integrated is true. Integrated logins go to AuthenticateIIdentity when the identity
    /// type name contains "claimsidentity", else to AuthenticateWindows. Example: Integrated "true"
    /// with a WindowsIdentity principal ends in AuthenticateWindows.
    /// </summary>
    public Runtime.ArchiveX Authenticate() {
      String constr = string.Empty;
      String anonymous = m_Data[ConnectionSetup.ParamKeys.Anonymous];
      bool integrated;
      String intdata = m_Data[ConnectionSetup.ParamKeys.Integrated];

      if (!String.IsNullOrEmpty(intdata))
      {
        // Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException for
        // other text.
        integrated = Convert.ToBoolean(intdata);
      }
      else
      {
        integrated = false;
      }

      if (!String.IsNullOrEmpty(anonymous)) {
        if (Convert.ToBoolean(anonymous)) {
          constr = "Anonymous";
          return AuthenticateExternal(constr);
        }
      }

      // When neither key exists, constr stays empty rather than null, so a non-integrated call
      // sends an empty connection string.
      if (m_Data.ContainsKey(ConnectionSetup.ParamKeys.OriginalConStr)) {
        constr = m_Data[ConnectionSetup.ParamKeys.OriginalConStr];
      } else if (m_Data.ContainsKey(ConnectionSetup.ParamKeys.ConnectionString)) {
        constr = m_Data[ConnectionSetup.ParamKeys.ConnectionString];
      }

      if (constr == null) {
        // Reached only when a key holds a null value; this writes into the dictionary passed to
        // Connect, and flow continues to the integrated routes.
        m_Data[ConnectionSetup.ParamKeys.Integrated] = "TRUE";
      } else if (integrated == false) {
        return AuthenticateExternal(constr);
      }

      if (System.Threading.Thread.CurrentPrincipal.Identity.GetType().ToString().ToLowerInvariant().Contains("claimsidentity"))
      {
          return AuthenticateIIdentity();
      }
      else {
            return AuthenticateWindows();
      }
    }

    public virtual Runtime.ArchiveX CallFunction(Runtime.ArchiveX ar) {
      return Call(ar, MessageType.FunctionServer);
    }

    public void Close() {
      if (m_Com != null) {
        m_Com.Close();
      }
    }

    public virtual sbyte Version {
      get {
        return m_Version;
      }
    }

    public bool IsPartOfDomain {
      [return: MarshalAs(UnmanagedType.U1)]
      get {
        return m_IsPartOfDomain;
      }
    }

    public bool IsFallbackEnabled {
      [return: MarshalAs(UnmanagedType.U1)]
      get {
        return m_IsFallbackEnabled;
      }
    }

    /// <summary>
    /// Sends a version-50 Information message, then reads the reply in a fixed order: version, a
    /// char, a string, and from version 27 two flags. The finally block clears and disposes both
    /// archives even when a read or the version check throws. Example: a server answering with
    /// version 26 passes with the default flags, while 25 throws.
    /// </summary>
    internal void GetInformation() {
      Runtime.ArchiveX info = null;
      ArchiveX response = null;

      try {
        byte[] data = null;
        char naturalLanguage;
        string language = null;
        info = new Runtime.ArchiveX();
        info.AddVersion(50);
        info.Update();

        if (m_Com == null) {
          throw new ClientException(Global.m_RM.GetString("ConnectionNotOpen"));
        }
        m_Com.Send(new ClientMessage(MessageType.Information, info.Buffer), 0, info.Size);

        data = Receive();
        response = new ArchiveX(data);
        m_Version = response.Version;
        // These are read so that the flags which follow line up; they are kept only in locals.
        naturalLanguage = response.GetChar();
        language = response.GetString();
        
        if (m_Version >= 27) {
          m_IsFallbackEnabled = response.GetBool();
          m_IsPartOfDomain = response.GetBool();
        } else {
          m_IsFallbackEnabled = true;
          // Older servers send neither flag: fallback is reported enabled so they pass the
          // Kerberos check, and IsPartOfDomain is set false.
          m_IsPartOfDomain = false;
        }

        // Servers older than version 26 serialize messages in a way that is not compatible with this client
        if (26 > m_Version)
        {
          // This exception fails the connect for an old server; m_Version stays at whatever the
          // server sent.
          throw new ClientException("This version of the SourceCode.Workflow.Client is incompatible with the older version of the CALRELIO Server. Please upgrade your server software.");
        }
      }
      finally {
        if (info != null) {
          info.Clear();
          ((IDisposable) info).Dispose();
        }

        if (response != null) {
          response.Clear();
          ((IDisposable) response).Dispose();
        }
      }
    }
    
    /// <summary>
    /// Sends version-22 "AuthenticateIIdentity" with the identity's full type name, followed by
    /// claims XML or the identity object. Only System.Security.Claims.ClaimsIdentity, compared
    /// case-insensitively, takes the XML route. Other identities, including types that passed the
    /// looser substring check in Authenticate, go through AddObject. The using block disposes the
    /// request after Call returns.
    /// </summary>
    internal Runtime.ArchiveX AuthenticateIIdentity()
    {
        string oType;
        IIdentity winIdent = System.Threading.Thread.CurrentPrincipal.Identity;
        Runtime.ArchiveX ar = null;

        using (ar = new Runtime.ArchiveX())
        {
            ar.AddVersion(22);
            ar.AddString("AuthenticateIIdentity");

            oType = winIdent.GetType().FullName;
            ar.AddString(oType);


            if (String.Compare(oType, "System.Security.Claims.ClaimsIdentity", true) == 0)
            {
                //Convert the IIdentity into a string
                string szClaimsIdentity = ClaimHelper.GetClaimsIdentityXml(winIdent);
                ar.AddString(szClaimsIdentity);
            }
            else
            {
                ar.AddObject(winIdent);
            }


            ar.AddBool(true); // impersonate default
            ar.Update();
            return Call(ar, MessageType.FunctionServer);
        }
    }

    internal Runtime.ArchiveX AuthenticateWindows()
    {
      //NTLM fallback
      String domain = m_Data[ConnectionSetup.ParamKeys.WindowsDomain];
      String username = m_Data[ConnectionSetup.ParamKeys.UserID];
      String password = m_Data[ConnectionSetup.ParamKeys.Password];
      String package = m_Data[ConnectionSetup.ParamKeys.SecurityPackage];

      //fix for multihop windows authentication
      if (package != null)
      {
        package = package.Trim();
        if (string.IsNullOrEmpty(package))
        {
          package = "Kerberos,NTLM";
        }
      }
      else
      {
        package = "Kerberos,NTLM";
      }

      if (!String.IsNullOrEmpty(username))
      {
        if (username.Contains("\\"))
        {
          domain = username.Substring(0, username.IndexOf('\\'));
          username = username.Remove(0, (username.IndexOf('\\') + 1));
        }
      }

      return AuthenticateSSPI(domain, username, password, package);
    }

    /// <summary>
    /// Sends version-16 "AuthConStr" with the connection string, and disposes the request once Call
    /// returns or throws.
    /// </summary>
    internal Runtime.ArchiveX AuthenticateExternal(string constr) {
      Runtime.ArchiveX ar = null;

      try {
        ar = new Runtime.ArchiveX();
        ar.AddVersion(16);
        ar.AddString("AuthConStr");
        ar.AddString(constr);
        ar.Update();
        return Call(ar, MessageType.FunctionServer);
      }
      finally {
        if (ar != null) {
          ((IDisposable) ar).Dispose();
        }
      }
    }

    /// <summary>
    /// Creates the communication object the same way Connect does, but neither connects it nor runs
    /// the handshake.
    /// </summary>
    internal void LoadNetwork(string assname, string typname) {
      Assembly ass = Assembly.Load(assname);
      m_Com = (IClientCommunication) ass.CreateInstance(typname);
    }
  }
}
