/*
 * SignalR hub exception for a failed save, carrying the underlying cause.
 */
using Microsoft.AspNet.SignalR;
using System;

namespace SourceCode.BeltaTia.SignalR
{
    public class SaveProcessException : HubException
    {
        public SaveProcessException(string message, Exception innerException) : base(message, innerException){}
    }
}
