// Stand-in for how a remote PowerShell connection finds its proxy.
namespace System.Management.Automation.Remoting
{
    public enum ProxyAccessType
    {
        None,
        IEConfig,
        WinHttpConfig,
        AutoDetect,
        NoProxyServer
    }
}
