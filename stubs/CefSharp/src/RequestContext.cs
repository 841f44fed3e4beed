// Stand-in for CefSharp's request context: an incognito context of the shared Chromium, with its own cookies and cache.
namespace CefSharp
{
    public class RequestContext : IRequestContext
    {
        private Task<PuppeteerSharp.IBrowserContext> _context;

        public RequestContext(RequestContextSettings settings)
        {
            Settings = settings ?? new RequestContextSettings();
        }

        internal RequestContextSettings Settings { get; }

        /// <summary>
        /// Made on first call, not at construction as in CefSharp; Dispose closes it only once
        /// made.
        /// </summary>
        internal Task<PuppeteerSharp.IBrowserContext> GetContextAsync()
        {
            return _context ??= CreateContextAsync();
        }

        private static async Task<PuppeteerSharp.IBrowserContext> CreateContextAsync()
        {
            var browser = await Cef.GetBrowserAsync().ConfigureAwait(false);
            return await browser.CreateBrowserContextAsync().ConfigureAwait(false);
        }

        public void Dispose()
        {
            if (_context != null && _context.IsCompletedSuccessfully)
            {
                _context.Result.CloseAsync().Wait(TimeSpan.FromSeconds(10));
            }
        }
    }
}
