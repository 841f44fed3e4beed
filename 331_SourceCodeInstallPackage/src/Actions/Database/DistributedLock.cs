/*
 * Serialises installs across machines through a token stored in the host server database. In Lock
 * mode, it polls until no other machine holds the token or a manual release flag is set, then
 * writes this machine's name and release version into the token. In Unlock mode, it clears the
 * token both in the database and in the local variable store. The stored value has the form
 * machine|version, and only the machine part is compared.
 */
namespace SourceCode.Install.Package.Actions.Database
{
    using System;
    using System.Threading;
    using SourceCode.Install.Logging;
    using SourceCode.Install.VariableStore;

    public class DistributedLock : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } =
            new TargetParameterCollection
        {
            new TargetParameter("ConnectionString", true)
            {
                Required = true,
                DefaultValue = "[HOSTSERVERCONNECTIONSTRING]",
                DesiredvalueType = DesiredValueType.K2ConnectionString
            },
            new TargetParameter("LockToken", true)
            {
                Required = true,
                DefaultValue = "SERVER_BUSY"
            },
            new TargetParameter("State", true)
            {
                Required = true, DefaultValue = State.Lock
            }
        };

        public enum State
        {
            Lock, Unlock
        }

        /// <inheritdoc />
        public override bool Execute(Targets.Target target)
        {
            Log.WriteIndent("Start WaitForDistributedInstall");

            // The token name is wrapped in brackets, so SERVER_BUSY becomes [SERVER_BUSY].
            var busyVariable =
                $"[{target.GetValue(TargetParameters["LockToken"])}]";
            var connectionString = target.GetValue(TargetParameters["ConnectionString"]);
            // Enum.Parse throws on anything other than Lock or Unlock, and nothing in this method
            // catches it.
            var desiredState =
                (State)Enum.Parse(typeof(State), target.GetValue(TargetParameters["State"]));
            
            Log.Write($"Locktoken: {busyVariable}");
            Log.Write($"desiredState: {desiredState}");

            if (desiredState == State.Lock)
            {
                string busyInfo;

                var timeoutCount = 0;

                // Loops every 500 ms while another machine holds the token. ReleaseLocks is reset
                // before breaking, so a later lock waits normally again.
                while (ComponentBusy(busyVariable, connectionString, out busyInfo))
                {
                    if (Settings.ReleaseLocks)
                    {
                        Log.Write("Manual lock release triggered, continue...");
                        Settings.ReleaseLocks = false;
                        break;
                    }

                    // The counter is reset at 10 and then incremented, so the message appears on
                    // the first pass and then every tenth pass, roughly every 5 seconds.
                    if (timeoutCount == 0 || timeoutCount == 10)
                    {
                        Log.Write($"Waiting for install to complete on : {busyInfo.Split('|')[0]}, press CTRL+F12 to manually release locks");
                        timeoutCount = 0;
                    }

                    timeoutCount++;

                    Thread.Sleep(500);
                }

                Log.Write($"No current locks found, locking under {busyVariable}");

                // Stores the machine name, a pipe and InternalVersion, which lets waiting machines
                // report who holds the lock.
                Package.VariableHelper.UpdateVariableInHostServerDb(busyVariable,
                    $"{Environment.MachineName}|{VersionData.ThisRelease.InternalVersion}",
                    connectionString);
            }
            else
            {
                Log.Write($"Release current lock for {busyVariable}");
                Package.VariableHelper.UpdateVariableInHostServerDb(busyVariable, string.Empty, connectionString);
                // The local store is cleared too, so this process's copy matches the emptied
                // database value.
                Store.SetVariable(busyVariable, string.Empty, VariableType.HostServerManaged);
            }

            Log.WriteIndent("End WaitForDistributedInstall");
            return true;
        }

        private static bool ComponentBusy(string busyVariable, string connectionString, out string busyInfo)
        {
            Log.Write($"Check if component is busy installing");
            Log.Write("busyVariable: {0}", busyVariable);
            
            busyInfo = Package.VariableHelper.GetVariableFromDb(busyVariable, connectionString);
            
            // A missing or empty value means no install holds the token.
            if (string.IsNullOrEmpty(busyInfo))
            {
                Log.Write("No busy variable found or no data. Assume configuration complete.");
                return false;
            }

            // A token left by this same machine counts as free, so a rerun does not wait on its
            // own lock.
            if (busyInfo.Split('|')[0].Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                Log.Write("Busy variable found matching the current machine, assume failure");
                return false;
            }

            return true;
        }

    }
}
