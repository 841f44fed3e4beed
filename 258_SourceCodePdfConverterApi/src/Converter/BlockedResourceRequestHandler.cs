using CefSharp;
using CefSharp.Handler;
using Serilog;
using Serilog.Enrichers;
using SourceCode.PdfConverter.Api.NetworkSecurity;

namespace SourceCode.PdfConverter.Api.Converter
{
    /// <summary>
    /// Cancels a request that the network security filter refused, logging the rule that refused it.
    /// </summary>
    public class BlockedResourceRequestHandler : ResourceRequestHandler
    {
        private readonly NetworkSecurityFilterResult _filterResult;

        public BlockedResourceRequestHandler(NetworkSecurityFilterResult filterResult)
        {
            _filterResult = filterResult;
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            Log.Error("Blocking request due to rule:{rule} and value:{value}. Host blocked:{host}", _filterResult.ErrorLocation, _filterResult.ErrorValue, request.Url.GetHostFromUrl());
            Log.Debug("Full url of blocked request: {url}", request.Url);
            return CefReturnValue.Cancel;
        }
    }
}
