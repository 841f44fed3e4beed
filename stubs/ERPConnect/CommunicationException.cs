// Stand-in for ERPConnect's exception for a SAP system that can't be talked to.
namespace ERPConnect
{
    public class CommunicationException : ERPException
    {
        public CommunicationException(string message) : base(message) { }
    }
}
