/*
 * Grants a user the SeServiceLogonRight privilege, which lets the account log on as a Windows
 * service, through LsaWrapper. Failures are logged and make Execute return false.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;

namespace SourceCode.Install.Package.Actions.Security
{
    public class SetServiceRights : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("User") { Required = true }
        };

        public override bool Execute(Targets.Target target)
        {
            var success = true;

            var userVariable = target.GetValue(TargetParameters["User"], true);

            Log.WriteIndent("Start Set Service Rights");

            try
            {
                // The wrapper is created for this one call and disposed once the right has been
                // set.
                var lsa = new LsaWrapper();
                lsa.SetRights(userVariable, "SeServiceLogonRight");
                lsa.Dispose();
            }
            catch (Exception ex)
            {
                Log.Write($"Could not  Set Service Rights: {ex}");
                success = false;
            }

            Log.WriteUnindent("End Set Service Rights");

            return success;
        }
    }
}
