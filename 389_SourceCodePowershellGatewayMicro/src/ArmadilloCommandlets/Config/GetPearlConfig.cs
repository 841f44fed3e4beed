/*
 * Implements the Get cmdlet for a Pearl configuration. It rejects an empty environment id, asks
 * the Armadillo gateway for that environment's configuration, maps the reply to
 * GetPearlConfigOutput and writes it to the pipeline. RetrievePearlConfig checks connectivity
 * before it builds the client from the global Armadillo URI and thumbprint.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Powershell.GatewayMicro.ArmadilloCommandlets.Config
{
    [Cmdlet(VerbsCommon.Get, Constants.ModuleName.PearlConfig)]
    [OutputType(typeof(GetPearlConfigOutput))]
    public class GetPearlConfig : PSCmdlet
    {
        [Parameter(
            Position = 0,
            ValueFromPipelineByPropertyName = true,
            Mandatory = true,
            HelpMessage = "The environment identifier."
        )]
        public Guid EnvironmentId { get; set; }
        
        /// <summary>
        /// Holds the mapped result between RetrievePearlConfig and the WriteObject call at the end
        /// of ProcessRecord.
        /// </summary>
        private GetPearlConfigOutput _getPearlConfigOutput;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            try
            {
                _getPearlConfigOutput = RetrievePearlConfig();
            }
            catch (Exception e)
            {
                // No success flag is kept here, so when HandleError returns, execution carries on
                // to the write below.
                this.HandleError(e, true);
            }

            base.ProcessRecord();
            // Writes whatever the field currently holds. If retrieval threw, no new value was
            // assigned to it.
            WriteObject(_getPearlConfigOutput);
        }
        
        private GetPearlConfigOutput RetrievePearlConfig()
        {
            Utility.ValidateArmadilloConnectivity();

            var client = new ArmadilloGatewayClient(GlobalVariables.ArmadilloUri, GlobalVariables.ArmadilloCertThumbprint);
            var c = client.GetPearlConfig(EnvironmentId);

            // The output type has the same four properties as the Add and Set output types.
            return EntityDtoMap.Instance.Map<GetPearlConfigOutput>(c);
        }
    }
    
    public class GetPearlConfigOutput
    {
        public Guid EnvironmentId { get; set; }

        public string BadgerUri { get; set; }

        public string BadgerApiVersion { get; set; }

        public string ApimKey { get; set; }

        public GetPearlConfigOutput()
        {
        }

        public GetPearlConfigOutput(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
        {
            EnvironmentId = environmentId;
            BadgerUri = badgerUri;
            BadgerApiVersion = badgerApiVersion;
            ApimKey = apimKey;
        }
    }
}
