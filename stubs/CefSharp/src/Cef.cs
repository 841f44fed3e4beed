// Stand-in for CefSharp's global Cef class: Initialize keeps the settings, and the first browser launches the
// machine's Chromium, headless, with them.
using PuppeteerSharp;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly object s_lock = new object();
        private static CefSettingsBase s_settings;
        private static Task<PuppeteerSharp.IBrowser> s_browser;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Both trailing arguments are ignored and true is always returned; a second call just
        /// replaces the settings, and a call after Shutdown works again, whereas CefSharp allows
        /// one Initialize per process.
        /// </summary>
        public static bool Initialize(CefSettingsBase cefSettings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            s_settings = cefSettings ?? throw new ArgumentNullException(nameof(cefSettings));
            IsInitialized = true;
            return true;
        }

        public static void Shutdown()
        {
            Task<PuppeteerSharp.IBrowser> browser;
            lock (s_lock)
            {
                browser = s_browser;
                s_browser = null;
                IsInitialized = false;
            }

            if (browser != null && browser.IsCompletedSuccessfully)
            {
                browser.Result.CloseAsync().Wait(TimeSpan.FromSeconds(10));
            }
        }

        internal static Task<PuppeteerSharp.IBrowser> GetBrowserAsync()
        {
            lock (s_lock)
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException("Cef.Initialize must be called before a browser is created.");
                }

                if (s_browser == null || s_browser.IsFaulted)
                {
                    s_browser = Puppeteer.LaunchAsync(GetLaunchOptions(s_settings));
                }

                return s_browser;
            }
        }

        private static LaunchOptions GetLaunchOptions(CefSettingsBase settings)
        {
            // Chromium refuses to run as root inside its sandbox; CEF's browser process runs unsandboxed too.
            var args = new List<string> { "--no-sandbox" };
            if (!string.IsNullOrEmpty(settings.Locale))
            {
                args.Add("--lang=" + settings.Locale);
            }

            if (settings.LogSeverity != LogSeverity.Disable && !string.IsNullOrEmpty(settings.LogFile))
            {
                args.Add("--enable-logging");
                args.Add("--log-file=" + settings.LogFile);
            }

            args.AddRange(settings.CefCommandLineArgs.Select(a => string.IsNullOrEmpty(a.Value) ? "--" + a.Key : "--" + a.Key + "=" + a.Value));

            return new LaunchOptions
            {
                Headless = true,
                ExecutablePath = string.IsNullOrEmpty(settings.BrowserSubprocessPath) ? FindChromium() : settings.BrowserSubprocessPath,
                AcceptInsecureCerts = settings.IgnoreCertificateErrors,
                UserDataDir = string.IsNullOrEmpty(settings.CachePath) ? null : settings.CachePath,
                Args = args.ToArray()
            };
        }

        private static string FindChromium()
        {
            var paths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator);
            return new[] { "chromium", "chromium-browser", "google-chrome" }
                .SelectMany(name => paths.Select(path => Path.Combine(path, name)))
                .FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("No Chromium was found on the PATH (Debian: apt-get install chromium).");
        }
    }
}
