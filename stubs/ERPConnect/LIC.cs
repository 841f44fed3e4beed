// Stand-in for ERPConnect's licence registration: it keeps the key it is given; no key opens a connection here.
namespace ERPConnect
{
    public static class LIC
    {
        internal static string Key;

        public static void SetLic(string licenseKey)
        {
            Key = licenseKey;
        }
    }
}
