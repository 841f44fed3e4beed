using SourceCode.Install.Windows.InstallChecking;
using SourceCode.Install.Logging;
using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell
{
    /// <summary>
    /// A static class to initialize the install checking and logging sections.
    /// </summary>
    public static class Init
    {
        static bool _loaded = false;

        /// <summary>
        /// Loads all sections once.
        /// </summary>
        public static void All()
        {
            // Every cmdlet calls All first, so this guard keeps repeated calls in one session
            // cheap.
            if (!_loaded)
            {
                InstallChecker();
                Logging();
            }
            // The flag is set only after both calls return. If either throws, _loaded stays false
            // and the next call tries again.
            _loaded = true;
        }

        /// <summary>
        /// Installs the install checker that is used for verification.
        /// </summary>
        public static void InstallChecker()
        {
            InstallCheckingService.Instantiate(new InstallChecker());
        }

        /// <summary>
        /// Sets up logging without writing to the console.
        /// </summary>
        public static void Logging()
        {
            Log.Instantiate(new ConsoleLogger());
            // Console logging is off so log lines do not mix with the objects written to the
            // pipeline.
            Log.LogToConsole = false;
            Settings.DiagnosticMode = false;
        }
    }
}
