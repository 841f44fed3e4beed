/*
 * Runs sync maintenance for one environment, but only when the host server database reports the
 * SyncMicro or BadgerLinkService feature as enabled. Execute reads the connection string, the
 * environment id and five optional boolean flags from the target. It asks GetFeatureStatus about
 * each feature and, if either is on, passes everything to ExecuteCloudSyncMaintenance. That method
 * works inside IsolatedExecution: it asks the Armadillo gateway for the environment's config,
 * stores the returned Badger address, key and API version in GlobalVariables, then sends the flags
 * to the Badger gateway's BulkUpdateProvider. Both of these methods are virtual, so a derived
 * class can replace the database and network calls.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.SQL;
using SourceCode.Powershell.GatewayMicro;
using SourceCode.Powershell.GatewayMicro.Net.Armadillo;
using SourceCode.Powershell.GatewayMicro.Net.Badger;

namespace SourceCode.Install.Package.Actions.Identity
{
    public class SyncMaintenance : ActionBase
    {
        /// <summary>
        /// Names of the target parameters registered in the constructor. The first five are
        /// optional flags that Execute reads with bool.TryParse.
        /// </summary>
        public const string TargetParameterCancelSync = "CancelSync";

        public const string TargetParameterClearWatermark = "ClearWatermark";

        public const string TargetParameterDisableSchedule = "DisableSchedule";

        public const string TargetParameterEnableSchedule = "EnableSchedule";

        public const string TargetParameterStartSync = "StartSync";

        /// <summary>
        /// The last five parameters are required, and each carries a bracketed DefaultValue.
        /// </summary>
        public const string TargetParameterConnectionString = "ConnectionString";

        public const string TargetParameterEnvironmentId = "EnvironmentId";

        public const string TargetParameterArmadilloUri = "ArmadilloUri";

        public const string TargetParameterArmadilloVersion = "ArmadilloVersion";

        public const string TargetParameterArmadilloThumbprint = "ArmadilloThumbprint";

        public SyncMaintenance()
        {
            // The parameters are added to the inherited TargetParameters collection rather than
            // replacing it.
            TargetParameters.AddRange(new[]
            {
                new TargetParameter(TargetParameterCancelSync, true)
                {
                    Required = false,
                    DesiredvalueType = DesiredValueType.String
                },
                new TargetParameter(TargetParameterClearWatermark, true)
                {
                    Required = false,
                    DesiredvalueType = DesiredValueType.String
                },
                new TargetParameter(TargetParameterDisableSchedule, true)
                {
                    Required = false,
                    DesiredvalueType = DesiredValueType.String
                },
                new TargetParameter(TargetParameterEnableSchedule, true)
                {
                    Required = false,
                    DesiredvalueType = DesiredValueType.String
                },
                new TargetParameter(TargetParameterStartSync, true)
                {
                    Required = false,
                    DesiredvalueType = DesiredValueType.String
                },
                new TargetParameter(TargetParameterConnectionString, true)
                {
                    Required = true,
                    DesiredvalueType = DesiredValueType.SqlConnectionString,
                    DefaultValue = "[HOSTSERVERCONNECTIONSTRING]"
                },
                new TargetParameter(TargetParameterEnvironmentId, true)
                {
                    Required = true,
                    DesiredvalueType = DesiredValueType.Guid,
                    DefaultValue = "[ENV_ID]"
                },
                new TargetParameter(TargetParameterArmadilloUri, true)
                {
                    Required = true,
                    DesiredvalueType = DesiredValueType.String,
                    DefaultValue = "[ARMADILLO_ENDPOINT]"
                },
                new TargetParameter(TargetParameterArmadilloVersion, true)
                {
                    Required = true,
                    DesiredvalueType = DesiredValueType.String,
                    DefaultValue = "[ARMADILLO_VERSION]"
                },
                new TargetParameter(TargetParameterArmadilloThumbprint, true)
                {
                    Required = true,
                    DesiredvalueType = DesiredValueType.String,
                    DefaultValue = "[ARMADILLO_THUMBPRINT]"
                }
            });
        }

        public override bool Execute(Target target)
        {
            // Null-conditional access lets the start and finish lines be logged even when the
            // target is null.
            Log.WriteIndent(Resources.LoggingActionExecuteTargetStart, target?.Action?.Name, target?.ID);

            var retVal = false;

            // A null target skips all work and yields true.
            if (target != null)
            {
                try
                {
                    var connectionString = target.GetValue(TargetParameters[TargetParameterConnectionString]);
                    // A missing or unparsable id falls back to Guid.Empty, and that value is sent
                    // to the gateways as is.
                    var envId = Guid.TryParse(target.GetValue(TargetParameters[TargetParameterEnvironmentId]), out var temp) ? temp : Guid.Empty;
                    // bool.TryParse accepts only true or false, in any case and with surrounding
                    // whitespace. Anything else, such as "1", "yes" or null, leaves the flag
                    // false. The same ltemp variable is reused for all five parses.
                    var cancelSync = bool.TryParse(target.GetValue(TargetParameters[TargetParameterCancelSync]), out var ltemp) && ltemp;
                    var clearWatermark = bool.TryParse(target.GetValue(TargetParameters[TargetParameterClearWatermark]), out ltemp) && ltemp;
                    var disableSchedule = bool.TryParse(target.GetValue(TargetParameters[TargetParameterDisableSchedule]), out ltemp) && ltemp;
                    var enableSchedule = bool.TryParse(target.GetValue(TargetParameters[TargetParameterEnableSchedule]), out ltemp) && ltemp;
                    var startSync = bool.TryParse(target.GetValue(TargetParameters[TargetParameterStartSync]), out ltemp) && ltemp;

                    // The || short-circuits, so the BadgerLinkService query only runs when
                    // SyncMicro is off. If both are off, no gateway is contacted and the action
                    // still succeeds.
                    if (GetFeatureStatus("SyncMicro", connectionString) || GetFeatureStatus("BadgerLinkService", connectionString))
                    {
                        var armadilloUri = target.GetValue(TargetParameters[TargetParameterArmadilloUri]);
                        var armadilloVersion = target.GetValue(TargetParameters[TargetParameterArmadilloVersion]);
                        var armadilloThumbprint = target.GetValue(TargetParameters[TargetParameterArmadilloThumbprint]);

                        retVal = ExecuteCloudSyncMaintenance(envId, armadilloUri, armadilloVersion, armadilloThumbprint, cancelSync, clearWatermark, disableSchedule, enableSchedule, startSync);
                    }
                    else
                    {
                        retVal = true;
                    }
                }
                catch (Exception ex)
                {
                    // This also catches the ArgumentNullException that GetFeatureStatus throws for
                    // an empty connection string, along with any database or gateway failure.
                    Log.WriteError(Resources.LoggingActionExecuteTargetException, ex);
                    retVal = false;
                }
            }
            else
            {
                Log.Write(Resources.LoggingActionExecuteTargetNull);
                retVal = true;
            }

            Log.WriteUnindent(Resources.LoggingActionExecuteTargetFinish, target?.Action?.Name, target?.ID, retVal);

            return retVal;
        }

        public virtual bool GetFeatureStatus(string featureName, string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentNullException(nameof(connectionString));
            }

            // The feature counts as enabled only when the first result is exactly the string "1".
            // Any other value, including a null result, means disabled. A null feature name is
            // sent as DBNull.
            var retVal = DBQuery.RunQuery(
                "EXEC [HostServer].[GetFeatureStatus] @FeatureName = @FeatureName",
                connectionString,
                5,
                true,
                CommandType.Text,
                new SqlParameter("@FeatureName", (object)featureName ?? DBNull.Value)).FirstResult == "1";
            Log.Write(Resources.LoggingFeatureStatus, featureName, retVal);
            return retVal;
        }

        public virtual bool ExecuteCloudSyncMaintenance(
            Guid environmentId,
            string armadilloUri,
            string armadilloVersion,
            string certThumbprint,
            bool cancelSync,
            bool clearWatermark,
            bool disableSchedule,
            bool enableSchedule,
            bool startSync)
        {
            // Only a null URI is rejected here, and the exception message is just the parameter
            // name.
            if (armadilloUri == null)
            {
                throw new ArgumentException(nameof(armadilloUri));
            }

            // The lambda reads its inputs back by position, so the order of this array is a
            // contract: 0 is the URI, 1 the version, 2 the thumbprint, 3 the environment id, and 4
            // to 8 the flags in parameter order. Reordering it causes an InvalidCastException or
            // silently swaps flags. The method returns whatever IsolatedExecution.Execute returns.
            return IsolatedExecution.Execute(new object[] { armadilloUri, armadilloVersion, certThumbprint, environmentId, cancelSync, clearWatermark, disableSchedule, enableSchedule, startSync }, x =>
            {
                // uriGenerator adds a trailing slash when one is missing, so a value ending in
                // "/api" becomes "/api/". apiVersionGenerator adds a leading v when one is
                // missing, so "2" becomes "v2" and "v2" stays as it is.
                Func<string, Uri> uriGenerator = uriString => uriString.EndsWith("/") ? new Uri(uriString) : new Uri(uriString + "/");
                Func<string, string> apiVersionGenerator = apiVersion => apiVersion.StartsWith("v") ? apiVersion : "v" + apiVersion;

                GlobalVariables.ArmadilloUri = uriGenerator((string)x[0]);
                GlobalVariables.ArmadilloApiVersion = apiVersionGenerator((string)x[1]);
                GlobalVariables.ArmadilloCertThumbprint = (string)x[2];

                Log.Write(Resources.LoggingExecuteCloudSyncMaintenance_Armadillo_GetPearlConfig);
                var armadilloClient = new ArmadilloGatewayClient(uriGenerator((string)x[0]), (string)x[2]);
                var armadilloResponse = armadilloClient.GetPearlConfig((Guid)x[3]);

                // GlobalVariables.BadgerUri keeps the response text exactly as given, while the
                // Badger client below gets the slash-terminated form.
                GlobalVariables.BadgerUri = new Uri(armadilloResponse.BadgerUri);
                GlobalVariables.SubscriptionKey = armadilloResponse.ApimKey;
                GlobalVariables.BadgerApiVersion = apiVersionGenerator(armadilloResponse.BadgerApiVersion);

                Log.Write(Resources.LoggingExecuteCloudSyncMaintenance_Badger_BulkUpdateProvider);
                var badgerClient = new BadgerGatewayClient(uriGenerator(armadilloResponse.BadgerUri), armadilloResponse.ApimKey);
                // The environment id from x[3] is used for both gateway calls.
                badgerClient.BulkUpdateProvider((Guid)x[3], (bool)x[4], (bool)x[5], (bool)x[6], (bool)x[7], (bool)x[8], TimeSpan.Zero);

                return true;
            }, "lib;lib\\System.Net.Http.4.3.3");
        }
    }
}
