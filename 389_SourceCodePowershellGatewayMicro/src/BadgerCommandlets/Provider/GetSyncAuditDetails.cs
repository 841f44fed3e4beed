/*
 * Fetches the sync audit entries of one named provider instance in an environment and writes each
 * entry to the pipeline. ProcessRecord checks the environment id and name.
 * GetProviderSyncAuditDetails then builds a gateway client from the shared GlobalVariables
 * endpoint and key, asks it for the audit entries of the given provider type, and maps them
 * through EntityDtoMap into GetSyncAuditDetailsOutput records.
 */
using System;
using System.Management.Automation;
using System.Collections.Generic;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Get, "SyncAuditDetails")]
    [OutputType(typeof(IEnumerable<GetProviderScheduleOutput>))]
    public class GetSyncAuditDetails : PSCmdlet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment id.")]
        public Guid EnvironmentId { get; set; }

        [Parameter(Position = 2, Mandatory = true, HelpMessage = "Name of the Provider")]
        [Alias("InstanceId", "InstanceName")]
        public string Name { get; set; }

        /// <summary>
        /// ValidateSet limits the bound value to the names Spo and Aad, so only those two
        /// ProviderType members get through binding.
        /// </summary>
        [Parameter(Mandatory = true, HelpMessage = "The provider type. Example Aad or Spo")]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }

        IEnumerable<GetSyncAuditDetailsOutput> _getSyncAuditDetailsOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }
            // Name is mandatory, but this check still rejects an empty value and any value
            // Utility.ContainsIllegalCharacter flags, before any network call.
            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");

            }
            try
            {
                _getSyncAuditDetailsOutput = GetProviderSyncAuditDetails();
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.White;

            // Unlike Get-SubscriptionProviders, this command writes the entries one at a time, so
            // downstream commands receive one GetSyncAuditDetailsOutput per audit entry.
            foreach (GetSyncAuditDetailsOutput output in _getSyncAuditDetailsOutput)
            {
                WriteObject(output);
            }
        }

        private IEnumerable<GetSyncAuditDetailsOutput> GetProviderSyncAuditDetails()
        {
            // Runs inside the caller's try block, so anything it throws goes to HandleError, the
            // same as client failures.
            Utility.ValidateBadgerConnectivity();

            IEnumerable<GetSyncProgressResponse> listResponse;

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            listResponse = client.GetIdentityProviderSyncAuditEntries(EnvironmentId, Name, ProviderType);

            var outputResult = EntityDtoMap.Instance.Map<IEnumerable<GetSyncAuditDetailsOutput>>(listResponse);
            return outputResult;
        }
    }

    /// <summary>
    /// One audit entry: its timestamp, status and description, and the identity, property and link
    /// counts, filled by the six-argument constructor or set one by one.
    /// </summary>
    public class GetSyncAuditDetailsOutput
    {
        public GetSyncAuditDetailsOutput()
        {
        }

        public GetSyncAuditDetailsOutput(DateTime timestamp, string status, string description, int identityCount, int propertyCount, int linkCount)
        {
            Timestamp = timestamp;
            Status = status;
            Description = description;
            IdentityCount = identityCount;
            PropertyCount = propertyCount;
            LinkCount = linkCount;
        }

        public DateTime Timestamp { get; set; }

        public string Status { get; set; }

        public string Description { get; set; }

        public int IdentityCount { get; set; }

        public int PropertyCount { get; set; }

        public int LinkCount { get; set; }
    }
}
