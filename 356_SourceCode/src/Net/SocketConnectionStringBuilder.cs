/*
 * Holds connection settings as typed properties over string keys kept by the base builder: the
 * host under "Host Name", the TLS mode under "TLS" and the port under "Port". The port's default
 * depends on the TLS mode.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace SourceCode.Net
{
  public class SocketConnectionStringBuilder : ConnectionStringBuilderBase
  {
    [RefreshProperties(RefreshProperties.All)]
    public string Host
    {
      get { return GetConvertedValue<string>("Host Name", null);     }
      set { SetConvertedValue("Host Name", value, null);             }
    }

    [RefreshProperties(RefreshProperties.All)]
    public TlsMode TlsMode
    {
      // With no "TLS" entry this reads as StartTls.
      get { return GetConvertedValue<TlsMode>("TLS", TlsMode.StartTls);    }
      set { SetConvertedValue("TLS", value, null);                   }
    }

    [RefreshProperties(RefreshProperties.All)]
    public int Port
    {
      get
      {
        // With no "Port" entry, the default comes from the current TlsMode. Here GetDefaultPort
        // always returns 0.
        return GetConvertedValue<int>("Port", GetDefaultPort(TlsMode));
      }

      set
      {
        SetConvertedValue("Port", value, null);
      }
    }

    #region Constructors

    public SocketConnectionStringBuilder()
    {
    }

    public SocketConnectionStringBuilder(string connectionString) : base(connectionString)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// These are the same three keys the properties read and write.
    /// </summary>
    protected override IEnumerable<string> GetKeywords()
    {
      yield return "Port";
      yield return "TLS";
      yield return "Host Name";
    }

    protected virtual int GetDefaultPort(TlsMode tlsMode)
    {
      return 0;
    }

    #endregion
  }
}
