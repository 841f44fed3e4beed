namespace SourceCode.Install.Windows {
    using System;
    using System.EnterpriseServices;
    using System.Threading;

    using SourceCode.Install.Logging;

    /// <summary>
    /// Registers and unregisters the serviced components of an assembly in COM+.
    /// </summary>
    public class ServiceRegister {
        /// <summary>
        /// Unregister the serviced components of the assembly from COM+.
        /// </summary>
        /// <param name="assemblyPath">The path of the assembly to be unregistered</param>
        public static void UnRegisterServicedComponent(string assemblyPath)
        {
            Log.Write("Unregister assembly: {0}", assemblyPath);
            // Exceptions never leave this method; failure shows only in the log.
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    var rh = new RegistrationHelper();
                    rh.UninstallAssembly(assemblyPath, null);
                }
                catch (Exception ex)
                {
                    Log.WriteError("EventBus unregister failed: " + assemblyPath + ": " + ex.Message);
                    // i of 4 is the fifth and last attempt, so the manual-step message is written
                    // once.
                    if (i >= 4)
                    {
                        Log.WriteError("EventBus unregister failed, please register assemblies manually: " + assemblyPath + ": " + ex.Message);
                    }
                    // Each failed attempt waits five seconds, up to about 25 seconds over five
                    // attempts.
                    Thread.Sleep(5000);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Register the serviced components of the assembly in COM+.
        /// </summary>
        /// <param name="assemblyPath">The path of the assembly to be registered</param>
        public static void RegisterServicedComponent(string assemblyPath)
        {
            Log.Write("Register assembly: {0}", assemblyPath);
            string refApplication = null;
            string refApplicationPartition = null;
            int count = 0;
            for (var i = 0; i < 5; i++)
            {
                try
                {
                    var rh = new RegistrationHelper();
                    // Null application and partition let FindOrCreateTargetApplication pick or
                    // create the COM+ application itself.
                    rh.InstallAssembly(assemblyPath, ref refApplication, ref refApplicationPartition, InstallationFlags.FindOrCreateTargetApplication);
                    Log.Write("EventBus register success: " + assemblyPath);
                }
                catch (Exception ex)
                {   
                    count++;
                    // count matches i + 1 here, so it reaches 5 only on the fifth failure and the
                    // manual-step message is logged once.
                    if (count == 5)
                    {
                        Log.WriteError("EventBus register failed, please register assemblies manually: " + assemblyPath + ": " + ex.Message);
                    }
                    Thread.Sleep(5000);
                    continue;
                }

                // Only reached when registration did not throw.
                break;
            }
        }
    }
}
