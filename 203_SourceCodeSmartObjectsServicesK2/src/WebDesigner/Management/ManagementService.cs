/*
 * Looks up a single Web Designer process by ID through WebDesignerManagementServer and returns it
 * in the local ProcessInfo shape.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.WebDesigner.Management;

namespace SourceCode.SmartObjects.Services.K2Management.WebDesigner.Management
{
    public class ManagementService : K2ManagementServer<WebDesignerManagementServer>
    {
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
        }

        public ProcessInfo GetProcessInfo(int ProcessInfoID)
        {
            var server = this.GetBaseAPIServer();
            using var connection = server.Connection;
            // GetProcesses is asked for one ID only. If it yields nothing, FirstOrDefault gives
            // null, and ProcessInfo.Convert passes that through as a null result.
            var process = server.GetProcesses(new[] { ProcessInfoID }).FirstOrDefault();

            return ProcessInfo.Convert(process);
        }
    }
}
