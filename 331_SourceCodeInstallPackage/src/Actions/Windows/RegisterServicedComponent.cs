/*
 * Registers a serviced (COM+) component assembly through RegistrationHelper and retries on
 * failure. Populate must run first: it loads AssemblyPath from the target into InputTokens, which
 * Execute then reads. The parameter metadata comes from the Tokens class rather than a hand-built
 * list.
 */
using System;
using System.EnterpriseServices;
using System.Threading;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions.Windows
{
    public class RegisterServicedComponent : SimpleAction
    {
        public Tokens InputTokens = new Tokens();

        public class Tokens : TokenPayload
        {
            [InputParameter("AssemblyPath")]
            [Required]
            public string AssemblyPath { get; set; }
        }

        public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

        public override bool Execute()
        {
            Log.Write($"Register assembly: {InputTokens.AssemblyPath}");

            string applicationID = null;
            string applicationName = null;

            int count = 0;
            // Makes at most five attempts, with a five-second pause after each of the first four
            // failures. A steady failure therefore costs about 20 seconds before returning false.
            // The first success breaks out of the loop and returns true.
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    var helper = new RegistrationHelper();
                    // Passing null applicationID and applicationName with
                    // FindOrCreateTargetApplication lets the helper find or create the target
                    // application.
                    helper.InstallAssembly(InputTokens.AssemblyPath, ref applicationID, ref applicationName, InstallationFlags.FindOrCreateTargetApplication);

                    Log.Write($"Assembly register success: {InputTokens.AssemblyPath}");
                }
                catch (Exception ex)
                {
                    count++;
                    if (count == 5)
                    {
                        Log.WriteError($"EventBus register failed, please register assemblies manually: {InputTokens.AssemblyPath}: {ex.Message}");
                        return false;
                    }

                    Thread.Sleep(5000);
                    continue;
                }

                break;
            }

            return true;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
    }
}
