// Stand-in for CefSharp's global browser settings.
namespace CefSharp
{
    public abstract class CefSettingsBase
    {
        public string CachePath { get; set; }

        public string Locale { get; set; }

        public string LogFile { get; set; }

        public LogSeverity LogSeverity { get; set; }

        public bool IgnoreCertificateErrors { get; set; }

        /// <summary>
        /// The browser program; by default the Chromium on the PATH.
        /// </summary>
        public string BrowserSubprocessPath { get; set; }

        /// <summary>
        /// Chromium switches, without their leading dashes; an empty value gives a switch alone.
        /// </summary>
        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }
}
