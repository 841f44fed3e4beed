/*
 * Renders a URL or an HTML string to PDF bytes with an off-screen Chromium browser. Each
 * conversion builds its own request context and browser, then runs in a fixed order: load the page
 * and wait for loading to end, switch CSS media to print, wait an optional delay, run an optional
 * ready check, and print to a temporary file. That file is read back and deleted unless configured
 * to be kept. Each browser wait goes through a task completion source with a timeout, and browser
 * events are handled on thread-pool tasks. A static counter shared by all instances tracks
 * conversions in progress for a load warning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.Handler;
using CefSharp.Internals;
using CefSharp.OffScreen;
using CefSharp.Web;
using Serilog;
using Serilog.Enrichers;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using SourceCode.PdfConverter.Api.Properties;
using SourceCode.PdfConverter.Api.Services;

namespace SourceCode.PdfConverter.Api.Converter
{
    public class CefPdfConverter : IPdfConverter
    {
        /// <summary>
        /// Default timeouts in milliseconds; the constructor can override each of these three from
        /// configuration.
        /// </summary>
        private const int BROWSER_INITIALIZE_TIMEOUT = 60000; //60secs per docs
        private const int BROWSER_LOAD_TIMEOUT = 60000; //60secs per docs
        private const int BROWSER_PRINTPDF_TIMEOUT = 60000; //60secs per docs
        /// <summary>
        /// Used by PageReadyCheck when its Delay or Timeout settings are missing or not integers.
        /// </summary>
        private const int SMARTFORMS_READYCHECK_DELAY = 100;
        private const int SMARTFORMS_READYCHECK_TIMEOUT = 60000;
        /// <summary>
        /// Conversions in progress across all instances; changed only through Interlocked, read
        /// without it for the load warning.
        /// </summary>
        private static int s_numberOfConcurrentBrowser;
        /// <summary>
        /// Poll interval and cap for the HasDocument wait after loading ends; neither comes from
        /// configuration. BROWSER_HAS_DOCUMENT_TIMEOUT is also the per-unit multiplier for
        /// ConversionDelay.
        /// </summary>
        private const int BROWSER_HAS_DOCUMENT_INTERVAL = 100;
        private const int BROWSER_HAS_DOCUMENT_TIMEOUT = 1000;
        private const int MICRONS_PER_MILLIMETER = 1000;
        /// <summary>
        /// 96 pixels per inch divided by 25.4 millimetres per inch, used to turn the printable
        /// width into a browser viewport width.
        /// </summary>
        private const double PIXELS_PER_MILLIMETER = 3.7795275590551185;
        /// <summary>
        /// False unless Configuration:PreserveTemporaryPdf parses as true; when true, the temporary
        /// PDF stays on disk.
        /// </summary>
        private readonly bool _preserveTemporaryPdf;

        /// <summary>
        /// Empty until FilePath is first read; afterwards it holds the generated path.
        /// </summary>
        private string _filePath = string.Empty;
        private readonly IConfiguration _configuration;
        private readonly int _browserInitializeTimeout = BROWSER_INITIALIZE_TIMEOUT;
        private readonly int _browserLoadTimeout = BROWSER_LOAD_TIMEOUT;
        private readonly int _browserPrintPdfTimeout = BROWSER_PRINTPDF_TIMEOUT;
        private readonly int _browserLoadHasDocumentInterval = BROWSER_HAS_DOCUMENT_INTERVAL;
        private readonly int _browserLoadHasDocumentTimeout = BROWSER_HAS_DOCUMENT_TIMEOUT;
        private readonly ILocaleService _localeService;
        /// <summary>
        /// Passed to the delays, the linked load token and the read-back; cancelling it cuts those
        /// waits short.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly INetworkSecurityFilterProvider _networkSecurityFilterProvider;

        /// <summary>
        /// Shared by every browser this instance creates: it is attached in InitializeBrowser and
        /// detached in GetPdfBytes.
        /// </summary>
        private readonly EventHandler<ConsoleMessageEventArgs> _consoleMessageHandler = (s, e) =>
        {
            //Intentionally async, to not block the UI Thread
            Task.Factory.StartNew(() =>
                {
                    Log.Debug("CefBrowser console message received: " + e.Message);
                }, CancellationToken.None, TaskCreationOptions.None,
                TaskScheduler.Default);
        };
        /// <summary>
        /// More than this many in-flight conversions triggers the heavy-load warning; it is also
        /// passed as the second argument when the PDF is read back.
        /// </summary>
        private const int REQUESTS_THRESHOLD = 10;
        /// <summary>
        /// Base URL given to LoadHtml when the caller's baseUrl is null or empty.
        /// </summary>
        public const string EMPTY_BASEURL = "http://nobaseurl.html";

        /// <summary>
        /// A missing or non-integer timeout value keeps the constant default; for example, a
        /// BrowserLoadTimeout of "abc" leaves 60000 ms.
        /// </summary>
        public CefPdfConverter(IConfiguration config, ILocaleService localeService, PrintSettings printSettings, CancellationToken cancellationToken, INetworkSecurityFilterProvider networkSecurityFilterProvider)
        {
            Log.Information("CefPdfConverter ctor");
            _configuration = config;
            _localeService = localeService;
            _cancellationToken = cancellationToken;
            _networkSecurityFilterProvider = networkSecurityFilterProvider;

            var browserInitializeTimeout = _configuration["Configuration:BrowserInitilizationTimeout"];
            if (int.TryParse(browserInitializeTimeout, out var timeout))
            {
                _browserInitializeTimeout = timeout;
            }
            var browserLoadTimeout = _configuration["Configuration:BrowserLoadTimeout"];
            if (int.TryParse(browserLoadTimeout, out timeout))
            {
                _browserLoadTimeout = timeout;
            }
            var browserPrintPdfTimeout = _configuration["Configuration:BrowserPrintPdfTimeout"];
            if (int.TryParse(browserPrintPdfTimeout, out timeout))
            {
                _browserPrintPdfTimeout = timeout;
            }

            var preserveTemporaryPdfConfig = _configuration["Configuration:PreserveTemporaryPdf"];
            if (!bool.TryParse(preserveTemporaryPdfConfig, out _preserveTemporaryPdf))
            {
                _preserveTemporaryPdf = false;
            }

            // Converted once here; GetBrowserPixelWidth and PrintPdf both read these settings, so
            // assigning the property changes later conversions.
            PdfPrintSettings = printSettings.ConvertToPdfPrintSettings();

            // Scripts are on by default; InitializeBrowser reads this flag to enable or disable
            // JavaScript in each new browser.
            ScriptsEnabled = true;
        }

        /// <summary>
        /// Extra wait after loading, in units of BROWSER_HAS_DOCUMENT_TIMEOUT: a value of 3 gives
        /// Task.Delay(1000 * 3) = 3000 ms, while zero or a negative value skips the wait.
        /// </summary>
        public int ConversionDelay { get; set; }
        public bool ScriptsEnabled { get; set; }
        public PdfPrintSettings PdfPrintSettings { get; set; }
        /// <summary>
        /// Lazily generated temp path of the form &lt;guid&gt;.pdf, created on first read and then
        /// reused by every later conversion on the same instance.
        /// </summary>
        internal string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_filePath))
                {
                    _filePath = Path.Combine(Path.GetTempPath(), string.Format("{0}.pdf", Guid.NewGuid()));
                }
                return _filePath;
            }
        }

        /// <summary>
        /// Loads by navigation and always passes PageReadyCheck, which returns at once unless the
        /// check is enabled in configuration.
        /// </summary>
        public async Task<byte[]> GetPdfBytesFromUrl(string url, string baseUrl = null)
        {
            // Read before this call is counted, so the warning fires when 11 or more others are
            // already running.
            if (s_numberOfConcurrentBrowser > REQUESTS_THRESHOLD)
            {
                Log.Warning("Heavy load detected with number of reqests to process={NumberOfConcurrentBrowser}, some request may be timed-out.", s_numberOfConcurrentBrowser);
            }
            try
            {
                // The finally decrements even when the conversion throws, keeping the shared count
                // balanced.
                Interlocked.Increment(ref s_numberOfConcurrentBrowser);
                var result = await GetPdfBytes(
                    (browser, content, _) => { browser.Load(content); },
                    browser => PageReadyCheck(browser),
                    url,
                    baseUrl);
                return result;
            }
            finally
            {
                Interlocked.Decrement(ref s_numberOfConcurrentBrowser);
            }
        }

        /// <summary>
        /// Loads the HTML directly. The ready check is used only when SmartFormsReadyCheck:Enabled
        /// parses as true and DisableForHtml does not. Otherwise readyCheck is null and GetPdfBytes
        /// skips that step.
        /// </summary>
        public async Task<byte[]> GetPdfBytesFromHtmlString(string html, string baseUrl = null)
        {            
            if (s_numberOfConcurrentBrowser > REQUESTS_THRESHOLD)
            {
                Log.Warning("Heavy load detected with number of reqests to process={NumberOfConcurrentBrowser}, some request may be timed-out.", s_numberOfConcurrentBrowser);
            }
            try
            {
                Interlocked.Increment(ref s_numberOfConcurrentBrowser);
                var configEnable = _configuration["Configuration:SmartFormsReadyCheck:Enabled"];
                var smartFormsReadyCheckEnabled = bool.TryParse(configEnable, out var enableValue) && enableValue;

                var configReady = _configuration["Configuration:SmartFormsReadyCheck:DisableForHtml"];
                var smartFormsReadyCheckDisabledForHtml = bool.TryParse(configReady, out var disableValue) && disableValue;

                // The cast gives the conditional expression a type for its null branch.
                var readyCheck = smartFormsReadyCheckEnabled && !smartFormsReadyCheckDisabledForHtml ? browser => PageReadyCheck(browser) : (Func<ChromiumWebBrowser, Task>)null;

                var result = await GetPdfBytes(
                    (browser, content, baseUrlInternal) =>
                    {
                        var baseUrlInternalUsed =
                            string.IsNullOrEmpty(baseUrlInternal) ? EMPTY_BASEURL : baseUrlInternal;
                        browser.LoadHtml(content, baseUrlInternalUsed, Encoding.UTF8, true);
                    },
                    readyCheck,
                    html,
                    baseUrl);
                return result;
            }
            finally
            {
                Interlocked.Decrement(ref s_numberOfConcurrentBrowser);
            }
        }

        /// <summary>
        /// Creates the browser on a thread-pool task with automatic creation turned off, so the
        /// request handler is attached before CreateBrowser runs. The result arrives when
        /// BrowserInitialized fires, or the wait cancels at the initialization timeout.
        /// </summary>
        private async Task<ChromiumWebBrowser> InitializeBrowser(RequestContext requestContext)
        {
            Log.Information("CefBrowser Initializing");

            // File URLs get neither cross-file nor universal access; JavaScript follows
            // ScriptsEnabled.
            var settings = new BrowserSettings
            {
                FileAccessFromFileUrls = CefState.Disabled,
                UniversalAccessFromFileUrls = CefState.Disabled,
                Javascript = ScriptsEnabled ? CefState.Enabled : CefState.Disabled
            };

            var tcs = new TaskCompletionSource<ChromiumWebBrowser>();
            try
            {
                // A TaskCanceledException from this source is treated below as the initialization
                // timeout.
                tcs.WithTimeout(TimeSpan.FromMilliseconds(_browserInitializeTimeout));
                Task.Factory.StartNew(() =>
                {
                    var browser = new ChromiumWebBrowser(string.Empty, settings, requestContext, false);
                    // If the source ends canceled, the caller never receives this browser, so it
                    // is disposed here.
                    tcs.Task.ContinueWith(_ => browser.Dispose(), TaskContinuationOptions.OnlyOnCanceled);
                    browser.ConsoleMessage += _consoleMessageHandler;

                    EventHandler browserInitialized = null;
                    browserInitialized = (s, e) =>
                    {
                        // Width follows the printable page width; height is fixed at 1080. For
                        // example, a page width of 210000 microns with zero margins gives 793
                        // pixels.
                        browser.Size = new Size(GetBrowserPixelWidth(), 1080);
                        tcs.TrySetResultAsync(browser);
                        // The handler removes itself, so it completes the source only once.
                        browser.BrowserInitialized -= browserInitialized;
                    };

                    browser.BrowserInitialized += browserInitialized;

                    // Every resource request from this browser is screened by the network security
                    // filter.
                    browser.RequestHandler = new BrowserRequestHandler(_networkSecurityFilterProvider);
                    browser.CreateBrowser();
                });
                var result = await tcs.Task;
                Log.Information($"CefBrowser Initialized, size set to {result.Size.Width}x{result.Size.Height}, script enabled is {ScriptsEnabled}");

                return result;
            }
            catch (TaskCanceledException ex)
            {
                Log.Error("CefBrowser Initialize timed-out in {BrowserInitializeTimeout}ms\n{@ex}", _browserInitializeTimeout, ex);
                // Both catches only add a log entry and rethrow the original exception.
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("CefBrowser Initialize failed with exception error \n{@ex}", ex);
                throw;
            }
        }

        /// <summary>
        /// loadAction decides how content reaches the browser; readyAction may be null. The locale
        /// service supplies the Accept-Language list for a fresh RequestContext. The browser is
        /// disposed first, then the context, and both are gone before the file is read back.
        /// </summary>
        [SuppressMessage("ReSharper", "FunctionNeverReturns")]
        internal async Task<byte[]> GetPdfBytes(Action<ChromiumWebBrowser, string, string> loadAction, Func<ChromiumWebBrowser, Task> readyAction, string urlOrHtml, string baseUrl = null)
        {
            var localeSetting = _localeService.GetBrowserLocale();
            var requestContextSettings = new RequestContextSettings()
            {
                AcceptLanguageList = localeSetting
            };
            using (var requestContext = new RequestContext(requestContextSettings))
            using (var browser = await InitializeBrowser(requestContext))
            {
                try
                {
                    await LoadPage(browser, loadAction, urlOrHtml, baseUrl);
                    // Runs after the load, so the page's print styles apply before the ready check
                    // and printing.
                    await SetPrintMedia(browser);
                    if (ConversionDelay > 0)
                    {
                        await Task.Delay(BROWSER_HAS_DOCUMENT_TIMEOUT * ConversionDelay, _cancellationToken);
                    }
                    if (readyAction != null)
                    {
                        await readyAction.Invoke(browser);
                    }
                    await PrintPdf(browser);                
                }
                finally
                {
                    // Detached even on failure, because the same handler instance is shared across
                    // this converter's browsers.
                    browser.ConsoleMessage -= _consoleMessageHandler;
                }
            }

            // Reached only after a successful print; any earlier exception skips both the read and
            // the deletion below.
            var result = await RecentlyWrittenFile.ReadAllBytesAsync(FilePath, REQUESTS_THRESHOLD, _cancellationToken);

            if (!_preserveTemporaryPdf)
            {
                try
                {
                    // A failed delete only logs a warning; the bytes are still returned.
                    File.Delete(FilePath);
                }
                catch
                {
                    Log.Warning("Temporary file could not be removed {FilePath}", FilePath);
                }
            }
            else
            {
                Log.Debug("Pdf generated to temporary file: {FilePath}", FilePath);
            }

            return result;
        }

        /// <summary>
        /// Subscribes both handlers and runs loadAction on a thread-pool task, then waits for one
        /// of three outcomes. Loading ends, followed by a short HasDocument poll. A main-frame
        /// error fails the wait. Or the load timeout cancels the wait, which is rethrown as a
        /// KnownLoadException naming the timeout.
        /// </summary>
        [SuppressMessage("ReSharper", "PossiblyImpureMethodCallOnReadonlyVariable")]
        private async Task LoadPage(
            ChromiumWebBrowser browser,
            Action<ChromiumWebBrowser, string, string> loadAction,
            string urlOrHtml,
            string baseUrl = null)
        {
            // Only encoded copies reach the log; the raw values go to loadAction.
            var safeUrlOrHtml = LogSanitizer.EncodeText(urlOrHtml);
            var safebaseUrl = LogSanitizer.EncodeText(baseUrl);
            Log.Information("CefBrowser LoadPage begin [{urlOrHtml} with baseUrl={baseUrl}]", safeUrlOrHtml, safebaseUrl);

            // Set by the polling task when no document appeared; it leads only to a warning, not a
            // failure.
            var missingDocument = false;

            // Linked to the converter's token and cancelled in the inner finally, which stops the
            // HasDocument poll and any queued error task once LoadPage is done.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(_cancellationToken);
            try
            {

                var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                tcs.WithTimeout(TimeSpan.FromMilliseconds(_browserLoadTimeout));

                EventHandler<LoadingStateChangedEventArgs> loadHandler = null;
                EventHandler<LoadErrorEventArgs> loadErrorHandler = null;
                loadHandler = (s, e) =>
                {
                    // Acts only on the change to not loading, and unsubscribes so it runs once.
                    if (!e.IsLoading)
                    {
                        browser.LoadingStateChanged -= loadHandler;

                        // Intentionally async, to not block the UI Thread
                        Task.Factory.StartNew(async () =>
                        {
                            var watch = new Stopwatch();
                            watch.Start();
                            // Checks every 100 ms for up to 1000 ms; a document that appears at
                            // 250 ms ends the loop at the check near 300 ms.
                            while (!browser.GetBrowser().HasDocument &&
                                    watch.ElapsedMilliseconds < _browserLoadHasDocumentTimeout)
                            {
                                await Task.Delay(_browserLoadHasDocumentInterval, cts.Token);
                            }

                            watch.Stop();
                            if (!browser.GetBrowser().HasDocument)
                            {
                                missingDocument = true;
                            }

                            // Completes the wait whether or not a document was found.
                            tcs.TrySetResultAsync(true);
                        }, cts.Token, TaskCreationOptions.RunContinuationsAsynchronously, TaskScheduler.Default);
                    }
                };

                //** SMELL - due to subscription, not guaranteed to return
                loadErrorHandler = (s, e) =>
                {
                    // Only a main-frame error stops listening; sub-frame errors leave both
                    // handlers attached, so the load wait goes on.
                    if (e.Frame.IsMain)
                    {
                        browser.LoadError -= loadErrorHandler;
                        browser.LoadingStateChanged -= loadHandler;
                    }

                    // Error code, text and frame flag are copied into locals before the work is
                    // queued; the main-frame path uses these copies.
                    var errorCode = e.ErrorCode;
                    var errorText = e.ErrorText.Clone();
                    var isMainFrame = e.Frame.IsMain;

                    Task.Factory.StartNew(() =>
                    {

                        // A failure in a sub-frame does not fail the conversion: the load
                        // wait continues and it only logs.
                        if (!isMainFrame)
                        {
                            Log.Error(
                                "Load error occured for host: {host}. Error code:{errorCode} with error text:{errorText}",
                                e.FailedUrl.GetHostFromUrl(), e.ErrorCode, e.ErrorText);
                            Log.Debug(
                                "Load error occured for url: {failedUrl}. Error code:{errorCode} with error text:{errorText}",
                                e.FailedUrl, e.ErrorCode, e.ErrorText);
                            return;
                        }

                        Exception exception = null;
                        // NameNotResolved and Aborted become a KnownLoadException with a resource
                        // message. Any other code becomes a plain Exception such as "Load_Error
                        // (n) - text", carrying the numeric code.
                        switch (errorCode)
                        {
                            case CefErrorCode.NameNotResolved:
                                exception = new KnownLoadException(Resources.ErrorNameNotResolved);
                                tcs.TrySetException(exception);
                                break;
                            case CefErrorCode.Aborted:
                                exception = new KnownLoadException(Resources.ErrorBlockedOrSsl);
                                tcs.TrySetException(exception);
                                break;
                            default:
                                exception = new Exception(string.Format("Load_Error ({0}) - {1}", (int)errorCode,
                                    errorText));
                                tcs.TrySetException(exception);
                                break;
                        }
                    }, cts.Token, TaskCreationOptions.RunContinuationsAsynchronously, TaskScheduler.Default);
                };

                try
                {
                    // Subscribing and loading happen on the same task, so both handlers are
                    // attached before loadAction starts the load.
                    Task.Factory.StartNew(() =>
                    {
                        browser.LoadingStateChanged += loadHandler;
                        browser.LoadError += loadErrorHandler;

                        loadAction.Invoke(browser, urlOrHtml, baseUrl);
                    }, cts.Token, TaskCreationOptions.RunContinuationsAsynchronously, TaskScheduler.Default);

                    // Completes once loaded, throws for main-frame errors, and
                    // cancels on the load timeout.
                    await tcs.Task;
                    Log.Information("CefBrowser LoadingStateChanged to true indicating the browser is loaded");

                    if (missingDocument)
                    {
                        Log.Warning("The browser didn't load any document and exceeded the _browserLoadHasDocumentTimeout");
                    }
                }
                catch (TaskCanceledException ex)
                {
                    Log.Error("CefBrowser LoadPage failed with exception \n{@ex}", ex);
                    // With the default, this reads "The page load timed-out after 60000 ms".
                    throw new KnownLoadException(string.Format("The page load timed-out after {0} ms", _browserLoadTimeout), ex);
                }
                catch (Exception ex)
                {
                    Log.Error("CefBrowser LoadPage failed with exception \n{@ex}", ex);
                    throw;
                }
                finally
                {
                    // Stops the HasDocument poll and any pending error tasks that would outlive
                    // the wait.
                    cts.Cancel();

                    // Don't forget to remove the event handlers
                    browser.LoadingStateChanged -= loadHandler;
                    browser.LoadError -= loadErrorHandler;
                }
            }
            finally
            {
                cts?.Dispose();
            }
            Log.Information("CefBrowser LoadPage end");
        }

        /// <summary>
        /// Switches CSS media emulation to print through the DevTools protocol, so the loaded page
        /// is styled by its print rules.
        /// </summary>
        private async Task SetPrintMedia(ChromiumWebBrowser browser)
        {
            Log.Information("CefBrowser SetPrintMedia begin EmulatedMedia");
            var frameId = 0;

            var dict = new Dictionary<string, object>();
            dict["media"] = "print";

            await browser.ExecuteDevToolsMethodAsync(frameId, "Emulation.setEmulatedMedia", dict);
            Log.Information("CefBrowser SetPrintMedia end EmulatedMedia");
        }

        /// <summary>
        /// Writes the PDF to FilePath. The bool from PrintToPdfAsync is forwarded through a timed
        /// completion source, and false becomes an exception. A timeout surfaces as a
        /// TaskCanceledException, which is logged with the path and settings and rethrown.
        /// </summary>
        private async Task PrintPdf(ChromiumWebBrowser browser)
        {
            Log.Information("CefBrowser PrintPdf begin");
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            tcs.WithTimeout(TimeSpan.FromMilliseconds(_browserPrintPdfTimeout));
            try
            {
                browser.PrintToPdfAsync(FilePath, PdfPrintSettings).ContinueWith(printPdfTask =>
                {
                    tcs.TrySetResultAsync(printPdfTask.Result);
                });

                var result = await tcs.Task;

                if (!result)
                {
                    throw new Exception("CefBrowser PrintPdf failed");
                }
            }
            catch (TaskCanceledException ex)
            {
                Log.Error(
                    "CefBrowser PrintPdf timed-out in {BrowserPrintPdfTimeout}ms\nFilePath:{FilePath}\n{@printSetting}\n{@ex}",
                    _browserPrintPdfTimeout, FilePath, PdfPrintSettings, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(
                    "CefBrowser PrintPdf failed with exception error\nFilePath:{FilePath}\n{@printSetting}\n{@ex}",
                    FilePath, PdfPrintSettings, ex);

                throw;
            }
            Log.Information("CefBrowser PrintPdf end");
        }

        /// <summary>
        /// Polls the main frame with a script until it reports ready or the timeout passes. Only
        /// the exact string True in SmartFormsReadyCheck:Enabled turns polling on here; any other
        /// value, lowercase true included, returns true immediately.
        /// </summary>
        internal async Task<bool> PageReadyCheck(ChromiumWebBrowser browser)
        {                        
            var config = _configuration["Configuration:SmartFormsReadyCheck:Enabled"];
            if (config != "True") //We're not configured to enable check, so return true to means "We don't need to wait"
            {
                return true;
            }
            //We configured, so workout the delay
            config = _configuration["Configuration:SmartFormsReadyCheck:Delay"];
            // Delay and Timeout fall back to 100 ms and 60000 ms when missing or not integers.
            if (!int.TryParse(config, out var delay))
            {
                delay = SMARTFORMS_READYCHECK_DELAY;
            }

            //And the timeout
            config = _configuration["Configuration:SmartFormsReadyCheck:Timeout"];
            if (!int.TryParse(config, out var timeout))
            {
                timeout = SMARTFORMS_READYCHECK_TIMEOUT;
            }
           
            Log.Information($"PageReadyCheck perform check, delay: {delay}ms, timeout: {timeout}ms");
            var isReady = false;
            var neededToWait = false;
            var watch = new System.Diagnostics.Stopwatch();

            watch.Start();
            // With the defaults, the loop checks about every 100 ms for up to 60 s; time spent
            // evaluating the script also counts toward the timeout.
            while (!isReady && watch.Elapsed.TotalMilliseconds < timeout)
            {

                if (browser.CanExecuteJavascriptInMainFrame)
                {
                    // The same timeout is passed as the script timeout; the response's Result is
                    // converted with Convert.ToBoolean.
                    var response = await browser.EvaluateScriptAsync("(function () {var ready = document.getElementById('__runtimeStatus'); return (ready === null || ready.innerText === 'initialized') && document.readyState == 'complete' })", timeout);
                    isReady = Convert.ToBoolean(response.Result);
                }
                else
                {
                    Log.Information("PageReadyCheck CanExecuteJavascriptInMainFrame is false");
                }

                if (!isReady)
                {
                    neededToWait = true;
                    await Task.Delay(delay, _cancellationToken);
                }
                else
                {
                    // If the page had to be waited for, readiness is followed by one more delay
                    // before returning.
                    if (neededToWait)
                    {
                        Log.Information("PageReadyCheck waited for the page to be ready");
                        await Task.Delay(delay, _cancellationToken);
                    }
                }
            }

            // A timeout throws only when ErrorOnTimeout parses as true. Otherwise false is
            // returned, and GetPdfBytes, which awaits the check as a plain Task, goes on to print.
            if (!isReady)
            {
                Log.Error($"PageReadyCheck timed out after {timeout} milliseconds");
                var errorOnTimeoutConfig = _configuration["Configuration:SmartFormsReadyCheck:ErrorOnTimeout"];
                _ = bool.TryParse(errorOnTimeoutConfig, out var errorOnTimeout);
                if (errorOnTimeout)
                {
                    throw new KnownLoadException($"PageReadyCheck timed out after {timeout} milliseconds");
                }
            }
            else
            {
                Log.Information("PageReadyCheck runtime page is ready");
            }
            return isReady;
        }

        /// <summary>
        /// PageWidth in microns minus both margins, which are converted from points, is turned into
        /// millimetres and then pixels. Example: 210000 microns with zero margins is 210 mm, and
        /// 210 × 3.7795 ≈ 793.7, floored to 793.
        /// </summary>
        public int GetBrowserPixelWidth()
        {
            var marginLeftMicrons =
                PrintSettings.GetMicronsFromPoints(PdfPrintSettings.MarginLeft);
            var marginRightMicrons =
                PrintSettings.GetMicronsFromPoints(PdfPrintSettings.MarginRight);

            var widthMicrons = PdfPrintSettings.PageWidth - marginLeftMicrons - marginRightMicrons;
            var widthMillimeters = widthMicrons / MICRONS_PER_MILLIMETER;
            var widthPixels = widthMillimeters * PIXELS_PER_MILLIMETER;
            //use the floor to be sure we don't have a 1px width difference
            return (int)Math.Floor(widthPixels);
        }
    }
}
