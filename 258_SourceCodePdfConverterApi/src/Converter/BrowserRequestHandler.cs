/*
 * Decides for each resource request whether the browser may fetch it. The request URL goes to the
 * network security filter provider. An allowed URL returns null, which leaves CefSharp's default
 * handling in place. Any other result is handed to a BlockedResourceRequestHandler built from that
 * result.
 */
using System;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using CefSharp;
using CefSharp.Handler;
using Serilog;
using SourceCode.PdfConverter.Api.Properties;

namespace SourceCode.PdfConverter.Api.Converter
{
    public class BrowserRequestHandler : RequestHandler
    {
        /// <summary>
        /// Filter consulted for every resource request this handler sees.
        /// </summary>
        private readonly INetworkSecurityFilterProvider _networkSecurityFilterProvider;

        public BrowserRequestHandler(INetworkSecurityFilterProvider networkSecurityFilterProvider)
        {
            _networkSecurityFilterProvider = networkSecurityFilterProvider;
        }        

        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            var allowRequestResult = _networkSecurityFilterProvider.IsRequestUrlAllowed(request.Url);

            if (allowRequestResult.IsSuccess)
            {
                // Returning null here, will allow the request by default.
                return null;
            }

            return new BlockedResourceRequestHandler(allowRequestResult);
        }
    }
}
