/*
 * Implements the Start cmdlet that asks the Badger gateway to run a sync for one provider
 * instance. ProcessRecord checks the environment id and name and then calls ExecuteProvider.
 * ExecuteProvider verifies Badger connectivity and calls ExecuteProviderSync with the provider
 * type and the skip-deleted switch. An HTTP 404 is reported as a red "not found" message and the
 * method returns early. Any other failure goes to HandleError.
 */
using System;
using System.Management.Automation;
using System.Web;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsLifecycle.Start, Constants.ModuleName.ProviderSync)]
    [OutputType(typeof(string))]
    public sealed class StartProviderSync : PSCmdlet
    {
        [Parameter(HelpMessage = "Environment Id", Mandatory = true)]
        public Guid EnvironmentId { get; set; }
        
        [Parameter(HelpMessage = "Instance key of the Provider", Mandatory = true)]
        [Alias("InstanceId","ProviderInstance")]
        public string Name { get; set; }
        
        [Parameter(HelpMessage = "The provider type. Example Aad or Spo", Mandatory = true)]
        [ValidateSet("Spo", "Aad")]
        [Alias("ProviderKind")]
        public ProviderType ProviderType { get; set; }
        
        [Parameter(
            HelpMessage = "True to skip deleted objects.",
            Mandatory = false)]
        public bool SkipDeleted { get; set; }

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }

            if (string.IsNullOrEmpty(Name) || Utility.ContainsIllegalCharacter(Name))
            {
                throw new ArgumentException("Invalid Name");
            }
            
            try
            {
                ExecuteProvider();
            }
            catch (HttpException httpException)
            {
                // A 404 returns before the green message, so a missing instance yields only the
                // red text. Other HTTP codes go to HandleError.
                if (httpException.GetHttpCode() == 404)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    WriteObject("Provider: " + Name + " not found");
                    Console.ForegroundColor = ConsoleColor.White;
                    return;
                }
                this.HandleError(httpException, true);
            }
            catch (Exception e)
            {
                this.HandleError(e, true);
            }

            base.ProcessRecord();
            Console.ForegroundColor = ConsoleColor.Green;
            // This is written after ExecuteProviderSync has returned without throwing, or after a
            // HandleError that returned.
            WriteObject("Executing provider: " + Name);
            Console.ForegroundColor = ConsoleColor.White;
        }

        private void ExecuteProvider()
        {
            Utility.ValidateBadgerConnectivity();

            var c = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            
            c.ExecuteProviderSync(EnvironmentId, Name, ProviderType, SkipDeleted);
        }
    }
}
