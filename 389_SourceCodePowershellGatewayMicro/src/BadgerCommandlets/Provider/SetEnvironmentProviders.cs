/*
 * Applies one bulk change to all providers of an environment: cancelling syncs, clearing
 * watermarks, disabling or enabling schedules, starting syncs, and optionally setting a schedule
 * period. ProcessRecord checks the environment id, and BulkUpdateProvider passes every flag to a
 * client built from the shared GlobalVariables endpoint and key. A not-found HTTP response is
 * reported as a message instead of going to HandleError.
 */
using System;
using System.Web;
using System.Net;
using System.Management.Automation;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider
{
    [Cmdlet(VerbsCommon.Set, "EnvironmentProviders")]
    [OutputType(typeof(string))]
    public sealed class SetEnvironmentProviders : PSCmdlet
    {
        [Parameter(Position = 1, Mandatory = true, ValueFromPipelineByPropertyName = true, HelpMessage = "The environment id.")]
        public Guid EnvironmentId { get; set; }

        /// <summary>
        /// All five flags are mandatory, so each call states every one of them. They are passed to
        /// the client as given, with no checks between them here.
        /// </summary>
        [Parameter(Position = 2, Mandatory = true, HelpMessage = "Cancel all running syncs")]
        public bool CancelSync { get; set; }

        [Parameter(Position = 3, Mandatory = true, HelpMessage = "Clears all provider watermarks")]
        public bool ClearWatermark { get; set; }

        [Parameter(Position = 4, Mandatory = true, HelpMessage = "Disable all provider schedules")]
        public bool DisableSchedule { get; set; }

        [Parameter(Position = 5, Mandatory = true, HelpMessage = "Enable all provider schedules")]
        public bool EnableSchedule { get; set; }

        [Parameter(Position = 6, Mandatory = true, HelpMessage = "Starts all provider syncs")]
        public bool StartSync { get; set; }

        /// <summary>
        /// Optional; it stays null when omitted and is then passed to the client as null.
        /// </summary>
        [Parameter(Position = 7, Mandatory = false, HelpMessage = "Sets the period of all provider schedules")]
        public TimeSpan? Period { get; set; } = null;

        protected override void ProcessRecord()
        {
            Console.ForegroundColor = ConsoleColor.White;
            if (EnvironmentId == Guid.Empty)
            {
                throw new ArgumentException("Invalid EnvironmentId");
            }
            try
            {
                BulkUpdateProvider();
            }
            catch (HttpException httpException)
            {
                // Example: a 404 reply prints "Environment: <id> not found" and returns, which
                // skips base.ProcessRecord and the success message. Any other HTTP code goes to
                // HandleError.
                if (httpException.GetHttpCode() == (int)HttpStatusCode.NotFound)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    WriteObject($"Environment: {EnvironmentId} not found");
                    Console.ForegroundColor = ConsoleColor.White;
                    return;
                }

                this.HandleError(httpException, true);
            }
            catch (Exception exception)
            {
                this.HandleError(exception, true);
            }

            base.ProcessRecord();

            Console.ForegroundColor = ConsoleColor.Green;
            WriteObject($"Environment: {EnvironmentId} updated.");
            Console.ForegroundColor = ConsoleColor.White;
        }

        void BulkUpdateProvider()
        {
            Utility.ValidateBadgerConnectivity();

            BadgerGatewayClient client = new BadgerGatewayClient(GlobalVariables.BadgerUri, GlobalVariables.SubscriptionKey);
            client.BulkUpdateProvider(EnvironmentId, CancelSync, ClearWatermark, DisableSchedule, EnableSchedule, StartSync, Period);
        }
    }
}
