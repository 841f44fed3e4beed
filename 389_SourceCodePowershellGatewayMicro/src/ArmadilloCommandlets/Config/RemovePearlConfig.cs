/*
 * Implements the Remove cmdlet for a Pearl configuration. It rejects an empty environment id and
 * asks the Armadillo gateway to delete that environment's configuration. After the call it writes
 * either a green success string or a red failure string, each of which names the id.
 */
using System;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;

namespace SourceCode.Powershell.GatewayMicro.ArmadilloCommandlets.Config
{
    [Cmdlet(VerbsCommon.Remove, Constants.ModuleName.PearlConfig)]
    [OutputType(typeof(RemovePearlConfig))]
    public class RemovePearlConfig : PSCmdlet
    {
        [Parameter(
            Position = 0,
            ValueFromPipelineByPropertyName = true,
            Mandatory = true,
            HelpMessage = "The environment identifier."
        )]
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// Set to true only after DeletePearlConfig returns without throwing. It selects which of
        /// the two messages is written.
        /// </summary>
        private bool _success;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;

            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }
            try
            {
                DeletePearlConfig();
                _success = true;
            }
            catch (Exception e)
            {
                // If HandleError returns, _success is still false and the red "not deleted"
                // message follows.
                this.HandleError(e, true);
            }

            if (!_success)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                WriteObject(string.Format("Configuration for {0} was not deleted!", EnvironmentId));
                return;
            }
            
            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject(string.Format("Configuration for {0} deleted successfully", EnvironmentId));
            // Resets the colour after the green message so that later console output is not left
            // green.
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void DeletePearlConfig()
        {
            Utility.ValidateArmadilloConnectivity();

            // The delete returns nothing that is read, so success is judged only by the absence of
            // an exception.
            var client = new ArmadilloGatewayClient(GlobalVariables.ArmadilloUri, GlobalVariables.ArmadilloCertThumbprint);
            client.DeletePearlConfig(EnvironmentId);
        }
    }
}
