// Stand-in for a UDDI service found by find_service: its key and name.
namespace Microsoft.Uddi.Service
{
    public class ServiceInfo
    {
        public string ServiceKey { get; set; }
        public string BusinessKey { get; set; }
        public string Name { get; set; }
    }
}
