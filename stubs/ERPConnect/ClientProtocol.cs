// Stand-in for ERPConnect's choice of SAP client library.
namespace ERPConnect
{
    public enum ClientProtocol
    {
        RFC,
        NWRFC
    }
}
