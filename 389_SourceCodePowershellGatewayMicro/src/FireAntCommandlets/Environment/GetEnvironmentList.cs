/*
 * Implements Get-EnvironmentList, which lists the environments the FireAnt gateway returns for one
 * tenant and subscription and writes each one as a separate GetEnvironmentListOutput.
 * ProcessRecord validates both Guids and calls ListAllEnvironments to fetch and convert the
 * records. When nothing comes back it writes a message string. Otherwise it emits the items one by
 * one in cyan and then resets the console color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.FireAnt;

namespace SourceCode.Powershell.GatewayMicro.FireAntCommandlets.Environment
{
    [Cmdlet(VerbsCommon.Get, "EnvironmentList")]
    [OutputType(typeof(IEnumerable<GetEnvironmentListOutput>))]
    public class GetEnvironmentList : PSCmdlet
    {
        /// <summary>
        /// Binds from a Guid piped in directly, or by name through the alias TenantKey;
        /// SubscriptionId can come from a piped object's property of that name.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, Mandatory = true)]
        [Alias("TenantKey")]
        public Guid TenantId { get; set; }

        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The subscription Id")]
        public Guid SubscriptionId { get; set; }

        IEnumerable<GetEnvironmentListOutput> _environmentCollection;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (TenantId == Guid.Empty)
            {
                throw new ArgumentException("Invalid TenantId");
            }

            if (SubscriptionId == Guid.Empty)
            {
                throw new ArgumentException("Invalid SubscriptionId");
            }

            try
            {
                _environmentCollection = ListAllEnvironments();
            }
            catch (Exception ex)
            {
                this.HandleError(ex, true);
            }

            base.ProcessRecord();

            // Materialises the collection once, so Any and the loop below do not enumerate it
            // twice. ListAllEnvironments returns a List, so the cast succeeds without copying.
            // When the collection is null, the ?. makes the result null as well.
            var environmentResult = _environmentCollection as IList<GetEnvironmentListOutput> ?? _environmentCollection?.ToList();
            // The null test runs first, so Any is never called on a null result; an empty list
            // produces the message instead of output objects.
            if (_environmentCollection == null || environmentResult.Any() == false)
            {
                WriteObject("No environments currently loaded");
                return;
            }
            else
            {
                foreach (var environment in environmentResult)
                {
                    Console.ForegroundColor = ConsoleColor.Cyan;
                    WriteObject(environment);
                }
            }

            Console.ForegroundColor = ConsoleColor.White;
        }

        IEnumerable<GetEnvironmentListOutput> ListAllEnvironments()
        {
            Utility.ValidateFireAntConnectivity();

            var fireAntClient = new FireAntGatewayClient(GlobalVariables.FireAntUri, GlobalVariables.SubscriptionKey);

            var response = fireAntClient.ListEnvironments(TenantId, SubscriptionId);

            var output = new List<GetEnvironmentListOutput>();

            foreach (var environment in response)
            {
                // Builds one output per response element, in response order, and takes TenantId
                // from the parameter for every item.
                output.Add(new GetEnvironmentListOutput(environment.SubscriptionId, environment.EnvironmentId, TenantId, environment.Kuid, environment.Enabled));
            }

            return output;
        }
    }
}
