// Stand-in for CefSharp's off-screen browser: a page of the machine's headless Chromium. Every request of the page
// passes the RequestHandler first; HTML given to LoadHtml is served at its base URL.
using System.Collections.Concurrent;
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using PuppeteerSharp;
using PuppeteerSharp.Media;

namespace CefSharp.OffScreen
{
    public class ChromiumWebBrowser : IWebBrowser
    {
        private readonly string _address;
        private readonly BrowserSettings _browserSettings;
        private readonly RequestContext _requestContext;
        private readonly DocumentState _browser = new DocumentState();
        private readonly ConcurrentDictionary<string, (string Html, bool OneTimeUse)> _htmlResources = new ConcurrentDictionary<string, (string, bool)>();
        private IPage _page;
        private Size _size;
        private Task _viewport = Task.CompletedTask;

        public ChromiumWebBrowser(string address = "", BrowserSettings browserSettings = null, IRequestContext requestContext = null, bool automaticallyCreateBrowser = true)
        {
            _address = address;
            _browserSettings = browserSettings ?? new BrowserSettings();
            _requestContext = requestContext as RequestContext ?? new RequestContext(null);
            if (automaticallyCreateBrowser)
            {
                CreateBrowser();
            }
        }

        public event EventHandler BrowserInitialized;

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public IRequestHandler RequestHandler { get; set; }

        public Size Size
        {
            get => _size;
            set
            {
                _size = value;
                if (_page != null)
                {
                    _viewport = _page.SetViewportAsync(new ViewPortOptions { Width = value.Width, Height = value.Height });
                }
            }
        }

        public bool CanExecuteJavascriptInMainFrame => _page != null && _browserSettings.Javascript != CefState.Disabled && _browser.HasDocument;

        public IBrowser GetBrowser()
        {
            return _browser;
        }

        public void CreateBrowser()
        {
            _ = CreateBrowserAsync();
        }

        private async Task CreateBrowserAsync()
        {
            try
            {
                var context = await _requestContext.GetContextAsync().ConfigureAwait(false);
                var page = await context.NewPageAsync().ConfigureAwait(false);
                await page.SetJavaScriptEnabledAsync(_browserSettings.Javascript != CefState.Disabled).ConfigureAwait(false);
                if (!string.IsNullOrEmpty(_requestContext.Settings.AcceptLanguageList))
                {
                    await page.SetExtraHttpHeadersAsync(new Dictionary<string, string> { ["Accept-Language"] = _requestContext.Settings.AcceptLanguageList }).ConfigureAwait(false);
                }

                page.Console += (s, e) => ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs(e.Message.Text));
                page.Request += OnRequest;
                await page.SetRequestInterceptionAsync(true).ConfigureAwait(false);
                _page = page;
            }
            catch (Exception e)
            {
                // CEF reports a browser that cannot start in its own log: the browser is never initialized.
                Console.Error.WriteLine("CefSharp stand-in: the browser could not be created: " + e.Message);
                return;
            }

            BrowserInitialized?.Invoke(this, EventArgs.Empty);
            if (!string.IsNullOrEmpty(_address))
            {
                Load(_address);
            }
        }

        public void Load(string url)
        {
            _ = NavigateAsync(url);
        }

        internal void LoadHtml(string html, string url, bool oneTimeUse)
        {
            _htmlResources[new Uri(url).AbsoluteUri] = (html, oneTimeUse);
            Load(url);
        }

        private async Task NavigateAsync(string url)
        {
            await _viewport.ConfigureAwait(false);
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            try
            {
                await _page.GoToAsync(url, new NavigationOptions { Timeout = 0, WaitUntil = new[] { WaitUntilNavigation.Load } }).ConfigureAwait(false);
                _browser.HasDocument = true;
            }
            catch (Exception e) when (e is NavigationException || e is PuppeteerException)
            {
                var errorText = Regex.Match(e.Message, @"net::(ERR_[A-Z_]+)").Groups[1].Value;
                // Only a failed main navigation raises LoadError here, always with a main frame; a
                // sub-frame that fails to load raises nothing, unlike CefSharp, which reports
                // frame load errors too.
                LoadError?.Invoke(this, new LoadErrorEventArgs(new Frame(true), ToErrorCode(errorText), string.IsNullOrEmpty(errorText) ? e.Message : errorText, url));
            }

            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        private async void OnRequest(object sender, RequestEventArgs e)
        {
            var request = e.Request;
            try
            {
                var frame = new Frame(request.Frame == null || request.Frame.ParentFrame == null);
                var cefRequest = new Request(request.Url);
                var disableDefaultHandling = false;
                var handler = RequestHandler?.GetResourceRequestHandler(this, _browser, frame, cefRequest, request.IsNavigationRequest, false, null, ref disableDefaultHandling);
                // Only Cancel stops the request. The callback passed is null, so ContinueAsync is
                // treated like Continue, and the request goes on unchanged whatever the handler
                // does to cefRequest. CefSharp instead waits for the callback and sends the
                // modified request.
                if (handler != null && handler.OnBeforeResourceLoad(this, _browser, frame, cefRequest, null) == CefReturnValue.Cancel)
                {
                    await request.AbortAsync(RequestAbortErrorCode.Aborted).ConfigureAwait(false);
                    return;
                }

                var key = Uri.TryCreate(request.Url, UriKind.Absolute, out var uri) ? uri.AbsoluteUri : request.Url;
                if (_htmlResources.TryGetValue(key, out var resource))
                {
                    if (resource.OneTimeUse)
                    {
                        _htmlResources.TryRemove(key, out _);
                    }

                    await request.RespondAsync(new ResponseData { Status = HttpStatusCode.OK, ContentType = "text/html; charset=utf-8", Body = resource.Html }).ConfigureAwait(false);
                    return;
                }

                await request.ContinueAsync().ConfigureAwait(false);
            }
            catch (PuppeteerException)
            {
                // The page closed while the request was held.
            }
        }

        public async Task<int> ExecuteDevToolsMethodAsync(int messageId, string method, IDictionary<string, object> parameters = null)
        {
            // The DevTools result is dropped and messageId comes back as given, even 0. CefSharp
            // assigns the next ID for 0 and returns 0 when the message could not be sent, while a
            // failed call throws here instead.
            await _page.Client.SendAsync(method, parameters).ConfigureAwait(false);
            return messageId;
        }

        /// <summary>
        /// Prints the page to a PDF file: page size in microns, custom margins in points.
        /// </summary>
        public async Task<bool> PrintToPdfAsync(string path, PdfPrintSettings settings = null)
        {
            settings = settings ?? new PdfPrintSettings();
            var options = new PdfOptions { PrintBackground = settings.BackgroundsEnabled, Landscape = settings.Landscape };
            if (settings.PageWidth > 0 && settings.PageHeight > 0)
            {
                options.Width = settings.PageWidth / 1000m + "mm";
                options.Height = settings.PageHeight / 1000m + "mm";
            }

            if (settings.MarginType == CefPdfPrintMarginType.Custom)
            {
                options.MarginOptions = new MarginOptions { Top = Inches(settings.MarginTop), Bottom = Inches(settings.MarginBottom), Left = Inches(settings.MarginLeft), Right = Inches(settings.MarginRight) };
            }
            else if (settings.MarginType == CefPdfPrintMarginType.None)
            {
                options.MarginOptions = new MarginOptions { Top = "0", Bottom = "0", Left = "0", Right = "0" };
            }

            try
            {
                await _page.PdfAsync(path, options).ConfigureAwait(false);
                return true;
            }
            catch (PuppeteerException)
            {
                return false;
            }
        }

        internal async Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            try
            {
                var result = await _page.EvaluateExpressionAsync<System.Text.Json.JsonElement?>(script).ConfigureAwait(false);
                return new JavascriptResponse { Success = true, Result = ToObject(result) };
            }
            catch (EvaluationFailedException e)
            {
                return new JavascriptResponse { Success = false, Message = e.Message };
            }
        }

        public void Dispose()
        {
            _page?.CloseAsync().Wait(TimeSpan.FromSeconds(10));
            _page = null;
        }

        private static string Inches(int points)
        {
            return (points / 72m).ToString(System.Globalization.CultureInfo.InvariantCulture) + "in";
        }

        private static CefErrorCode ToErrorCode(string errorText)
        {
            // ERR_NAME_NOT_RESOLVED is NameNotResolved.
            var name = string.Concat(errorText.Replace("ERR_", string.Empty).Split('_', StringSplitOptions.RemoveEmptyEntries).Select(w => w[0] + w.Substring(1).ToLowerInvariant()));
            return Enum.TryParse<CefErrorCode>(name, out var code) ? code : CefErrorCode.Failed;
        }

        private static object ToObject(System.Text.Json.JsonElement? element)
        {
            // Numbers always come back as double and objects or arrays as their JSON text, whereas
            // CefSharp gives an int for whole numbers and lists or dictionaries for arrays and
            // objects.
            switch (element?.ValueKind)
            {
                case System.Text.Json.JsonValueKind.True:
                    return true;
                case System.Text.Json.JsonValueKind.False:
                    return false;
                case System.Text.Json.JsonValueKind.Number:
                    return element.Value.GetDouble();
                case System.Text.Json.JsonValueKind.String:
                    return element.Value.GetString();
                case null:
                case System.Text.Json.JsonValueKind.Null:
                case System.Text.Json.JsonValueKind.Undefined:
                    return null;
                default:
                    return element.Value.GetRawText();
            }
        }

        private sealed class DocumentState : IBrowser
        {
            public bool HasDocument { get; set; }
        }

        private sealed class Frame : IFrame
        {
            public Frame(bool isMain)
            {
                IsMain = isMain;
            }

            public bool IsMain { get; }
        }

        private sealed class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; }
        }
    }
}
