/*
 * Creates a named crypto key in a key container and grants a user access to it through
 * CryptoKeyConfiguration. The user is required, and the key and container names fall back to the
 * defaults declared in TargetParameters. Any exception during creation or permission setting is
 * logged and makes Execute return false; otherwise it returns true.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;

namespace SourceCode.Install.Package.Actions.Security
{
    public class SetCryptoKeyPermissions : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("User") { Required = true },
            new TargetParameter("KeyName") { DefaultValue = "K2Key", Required = true },
            new TargetParameter("KeyContainerName") { DefaultValue = "K2ConfigurationKeys", Required = true },
            new TargetParameter("KeyContainerDefaultFileName") { DefaultValue = "db8573807348096d6160652c022c7f1e", Required = true }
        };

        public override bool Execute(Targets.Target target)
        {
            var success = true;

            Log.WriteIndent("Start setting cryptokey permissions");

             var user = target.GetValue(TargetParameters["User"], true);
             var keyName = target.GetValue(TargetParameters["KeyName"], true);
             var containerName = target.GetValue(TargetParameters["KeyContainerName"], true);
             var containerDefaultFileName = target.GetValue(TargetParameters["KeyContainerDefaultFileName"], true);

            try
            {
               // The configuration is bound to the user first; the key is then created in the
               // container and given permissions in one call.
               var configuration = new CryptoKeyConfiguration(user);
               configuration.CreateKeyAndSetPermission(keyName, containerName);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not set cryptokey permissions: {ex}");
                success = false;
            }

            Log.WriteUnindent("End setting cryptokey permissions");

            return success;
        }
    }
}
