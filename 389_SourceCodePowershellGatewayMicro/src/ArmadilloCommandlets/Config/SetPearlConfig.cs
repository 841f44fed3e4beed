/*
 * Implements the Set cmdlet for a Pearl configuration. It sends an environment id and any supplied
 * Badger endpoint, API version and APIM key to the Armadillo gateway as an update, then maps the
 * reply to SetPearlConfigOutput. The flow matches the Add cmdlet: an empty id throws before the
 * try, gateway failures go to HandleError, and _success decides between writing the output object
 * and writing a red message.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Powershell.GatewayMicro.ArmadilloCommandlets.Config
{ 
    [Cmdlet(VerbsCommon.Set, Constants.ModuleName.PearlConfig)]
    [OutputType(typeof(SetPearlConfig))]
    public class SetPearlConfig : PSCmdlet
    {
        [Parameter(
            Position = 0,
            ValueFromPipelineByPropertyName = true,
            Mandatory = true,
            HelpMessage = "The environment identifier."
        )]
        public Guid EnvironmentId { get; set; }
        
        /// <summary>
        /// This differs from Add: this parameter and the two below are optional. Any string that is
        /// omitted stays null and is passed to UpdatePearlConfig as null.
        /// </summary>
        [Parameter(
            Position = 1,
            Mandatory = false,
            HelpMessage = "The badger endpoint"
        )]
        public string BadgerUri { get; set; }
        
        [Parameter(
            Position = 2,
            Mandatory = false,
            HelpMessage = "The bader api version"
        )]
        public string BadgerApiVersion { get; set; }
        
        [Parameter(
            Position = 3,
            Mandatory = false,
            HelpMessage = "The api management key"
        )]
        public string ApimKey { get; set; }
        
        private SetPearlConfigOutput _output;
        /// <summary>
        /// Becomes true only when UpdatePearlConfig has returned and its result has been stored in
        /// _output.
        /// </summary>
        private bool _success = false;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            try
            {
                _output = UpdatePearlConfig();
                _success = true;
            }
            catch (Exception e)
            {
                // If HandleError returns, _success stays false and the "was not updated" message
                // is written instead of the output.
                this.HandleError(e, true);
            }

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject(string.Format("{0} was not updated!", EnvironmentId));
                return;
            }
            
            base.ProcessRecord();
            WriteObject(_output);
        }
        
        private SetPearlConfigOutput UpdatePearlConfig()
        {
            Utility.ValidateArmadilloConnectivity();

            var client = new ArmadilloGatewayClient(GlobalVariables.ArmadilloUri, GlobalVariables.ArmadilloCertThumbprint);
            // All four values go to the client exactly as bound, including any nulls from omitted
            // parameters.
            var c = client.UpdatePearlConfig(EnvironmentId, BadgerUri, BadgerApiVersion, ApimKey);

            // Maps the gateway's reply, not the input parameters, so the output shows the values
            // the gateway returned.
            return EntityDtoMap.Instance.Map<SetPearlConfigOutput>(c);
        }
    }

    public class SetPearlConfigOutput
    {
        public Guid EnvironmentId { get; set; }

        public string BadgerUri { get; set; }

        public string BadgerApiVersion { get; set; }

        public string ApimKey { get; set; }

        public SetPearlConfigOutput()
        {
        }

        public SetPearlConfigOutput(Guid environmentId, string badgerUri, string badgerApiVersion, string apimKey)
        {
            EnvironmentId = environmentId;
            BadgerUri = badgerUri;
            BadgerApiVersion = badgerApiVersion;
            ApimKey = apimKey;
        }
    }
}
