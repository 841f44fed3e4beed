/*
 * SignalR hub exception for a failed load, carrying the underlying cause.
 */
using Microsoft.AspNet.SignalR;
using System;

namespace SourceCode.BeltaTia.SignalR
{
    public class LoadProcessException : HubException 
    {
        public LoadProcessException(string message, Exception innerException) : base(message, innerException){}
    }
}
