/*
 * Implements the Add cmdlet for a Pearl configuration. It takes an environment id, Badger
 * endpoint, API version and APIM key, rejects an empty id, sends the values to the Armadillo
 * gateway and writes the mapped result to the pipeline. ProcessRecord runs the gateway call inside
 * a try so that exceptions go to HandleError, and the _success flag then chooses between writing
 * the output object and writing a red failure message. CreatePearlConfig first checks Armadillo
 * connectivity, then builds a client from the global Armadillo URI and certificate thumbprint.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Powershell.GatewayMicro.ArmadilloCommandlets.Config
{ 
    [Cmdlet(VerbsCommon.Add, Constants.ModuleName.PearlConfig)]
    [OutputType(typeof(AddPearlConfigOutput))]
    public class AddPearlConfig : PSCmdlet
    {
        /// <summary>
        /// Position 0 plus binding by property name means any piped object with an EnvironmentId
        /// property can supply this value, for example the output of the Get cmdlet.
        /// </summary>
        [Parameter(
            Position = 0,
            ValueFromPipelineByPropertyName = true,
            Mandatory = true,
            HelpMessage = "The environment identifier."
        )]
        public Guid EnvironmentId { get; set; }
        
        [Parameter(
            Position = 1,
            Mandatory = true,
            HelpMessage = "The badger endpoint"
        )]
        public string BadgerUri { get; set; }
        
        [Parameter(
            Position = 2,
            Mandatory = true,
            HelpMessage = "The bader api version"
        )]
        public string BadgerApiVersion { get; set; }
        
        [Parameter(
            Position = 3,
            Mandatory = true,
            HelpMessage = "The api management key"
        )]
        public string ApimKey { get; set; }
        
        private AddPearlConfigOutput _addPearlConfigOutput;
        private bool _success = false;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            // This check sits before the try, so an empty Guid ends the cmdlet with this exception
            // and never reaches HandleError.
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            try
            {
                _addPearlConfigOutput = CreatePearlConfig();
                _success = true;
            }
            catch (Exception e)
            {
                // If HandleError returns instead of throwing, _success stays false and the branch
                // below writes the red message in place of output.
                this.HandleError(e, true);
            }

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject("Pearl configuration not created!");
                return;
            }
            
            base.ProcessRecord();
            WriteObject(_addPearlConfigOutput);
        }
        
        private AddPearlConfigOutput CreatePearlConfig()
        {
            Utility.ValidateArmadilloConnectivity();

            var client = new ArmadilloGatewayClient(GlobalVariables.ArmadilloUri, GlobalVariables.ArmadilloCertThumbprint);
            var c = client.CreatePearlConfig(EnvironmentId, BadgerUri, BadgerApiVersion, ApimKey);

            // Converts the object returned by the gateway into AddPearlConfigOutput through
            // EntityDtoMap.Instance.
            return EntityDtoMap.Instance.Map<AddPearlConfigOutput>(c);
        }
    }

    public class AddPearlConfigOutput
    {
        public Guid EnvironmentId { get; set; }

        public string BadgerUri { get; set; }

        public string BadgerApiVersion { get; set; }

        public string ApimKey { get; set; }

        public AddPearlConfigOutput()
        {
        }

        /// <summary>
        /// Sets all four properties in one step. The parameterless constructor above leaves them at
        /// their defaults, so a mapper can fill them one by one.
        /// </summary>
        public AddPearlConfigOutput(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
        {
            EnvironmentId = environmentId;
            BadgerUri = badgerUri;
            BadgerApiVersion = badgerApiVersion;
            ApimKey = apimKey;
        }
    }
}
