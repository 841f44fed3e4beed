// Stand-in for the UDDI access point of a binding: the address of the service.
namespace Microsoft.Uddi.Binding
{
    public class AccessPoint
    {
        public string Text { get; set; }
    }
}
