// Stand-in for ERPConnect's exception for failed SAP calls.
using System;

namespace ERPConnect
{
    public class ERPException : Exception
    {
        public ERPException(string message) : base(message) { }
    }
}
