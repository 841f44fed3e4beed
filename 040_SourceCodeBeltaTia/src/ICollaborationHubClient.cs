/*
 * Declares the client-side contract of a hub, with one method that receives a string message.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Serilog;
using Serilog.Events;
using SourceCode.BeltaTia.SignalR;
using SourceCode.WebDesigner.Logging;
using System.Web;

namespace SourceCode.BeltaTia
{
    public interface ICollaborationHubClient
    {
        void Response(string message);
    }
}
