/*
 * Turns one ConvertRequest into PDF bytes. CreatePdf first resolves an Unknown request type by
 * probing the content as a URL, which checks its format, the network security filter and a live
 * HTTP fetch; any failure makes the content HTML. CreatePdfInternal then sends the request to the
 * URL or HTML path. Each path sets ScriptsEnabled on the shared IPdfConverter, validates URLBase
 * and blocks on the converter's task. The HTML path can first replace iframe sources that fail the
 * same filter and fetch checks. The instance mutates its request's RequestType, so it serves one
 * request.
 */
using SourceCode.PdfConverter.Api.Controllers.Models;
using SourceCode.PdfConverter.Api.Converter;
using SourceCode.PdfConverter.Api.NetworkSecurity;
using SourceCode.PdfConverter.Api.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SourceCode.PdfConverter.Api.Properties;
using Serilog;
using System.Threading;
using System.Net.Http;
using System.Linq;
using Serilog.Enrichers;

namespace SourceCode.PdfConverter.Api.Services
{
    public class Converter : IConverter
    {
        private static readonly Regex s_iFrameSourceRegex =
         new Regex(@"(?<=<iframe[^<>]*?src\s*?=\s*?"")([^""]*?)(?=""[^<>]*?>)|(?<=<iframe[^<>]*?src\s*?=\s*?')([^']*?)(?='[^<>]*?>)",
             RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly ConvertRequest _convertRequest;
        private readonly IPdfConverter _pdfConverter;
        private readonly INetworkSecurityFilterProvider _networkSecurityFilterProvider;

        public Converter(IPdfConverter pdfConverter, ConvertRequest convertRequest, INetworkSecurityFilterProvider networkSecurityFilterProvider)
        {
            _convertRequest = convertRequest;
            _pdfConverter = pdfConverter;
            this._networkSecurityFilterProvider = networkSecurityFilterProvider;
        }

        public async Task<byte[]> CreatePdf(CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_convertRequest.RequestType == RequestType.Unknown)
            {
                // The probe makes a real network request. Unreachable, blocked or malformed URLs
                // all come back false, so their text is rendered as HTML.
                var isUrl = await IsValidUrlAsync(_convertRequest.Content);

                if (isUrl)
                {
                    _convertRequest.RequestType = RequestType.URL;
                }
                else
                {
                    _convertRequest.RequestType = RequestType.HTML;
                }
            }

            // With WarmUp set, rendering runs twice and the first result is discarded. Both runs
            // block synchronously inside this async method.
            if (_convertRequest.WarmUp)
            {
                CreatePdfInternal();
            }
            return CreatePdfInternal();
        }

        internal byte[] CreatePdfInternal()
        {
            byte[] pdfByteArray = null;
            var url = _convertRequest.Content;
            // Empty content is rejected before the switch. A request type other than HTML or URL
            // falls through and returns null.
            if (string.IsNullOrEmpty(url))
            {
                Log.Error("CreatePdfInternal content can not be empty");
                throw new KnownArgumentException(Resources.NoUrlOrHtmlSpecified);
            }

            switch (_convertRequest.RequestType)
            {
                case RequestType.HTML:
                    pdfByteArray = CreatePdfFromHtml(url);
                    break;
                case RequestType.URL:
                    pdfByteArray = CreatePdfFromUrl(url);
                    break;
                default:
                    break;
            }
            return pdfByteArray;
        }

        internal byte[] CreatePdfFromUrl(string url)
        {
            // Scripts are enabled for URL rendering and disabled for HTML strings; the flag is set
            // on the shared converter before each call.
            _pdfConverter.ScriptsEnabled = true;
            // checkOnlyScheme skips the well-formedness test, so only a non-http(s) absolute
            // scheme fails here. Relative strings pass.
            if (!IsValidUrlFormat(url, true))
            {
                throw new KnownArgumentException(string.Format(Resources.InvalidUrl, url));
            }
            // URLBase is optional. When present it must pass the same scheme check, or an
            // invalid-URL error naming it is thrown.
            if (string.IsNullOrEmpty(_convertRequest.URLBase))
            {
             return _pdfConverter.GetPdfBytesFromUrl(url, null).Result;
            }
            if (!IsValidUrlFormat(_convertRequest.URLBase, true))
            {
                throw new KnownArgumentException(string.Format(Resources.InvalidUrl, _convertRequest.URLBase));
            }
             return _pdfConverter.GetPdfBytesFromUrl(url, _convertRequest.URLBase).Result;
        }

        internal byte[] CreatePdfFromHtml(string html)
        {
            _pdfConverter.ScriptsEnabled = false;
            // The HTML is copied into a StringBuilder because CleanAllIframes edits it in place;
            // the cleaned text replaces html only when CleanIFrames is set.
            if (_convertRequest.CleanIFrames)
            {
                StringBuilder cleanedHTML = new StringBuilder(html);
                CleanAllIframes(cleanedHTML);
                html = cleanedHTML.ToString();
            }

            if (string.IsNullOrEmpty(_convertRequest.URLBase))
            {
                return _pdfConverter.GetPdfBytesFromHtmlString(html, null).Result;
            }
            if (!IsValidUrlFormat(_convertRequest.URLBase, true))
            {
                throw new KnownArgumentException(string.Format(Resources.InvalidUrl, _convertRequest.URLBase));
            }
             return _pdfConverter.GetPdfBytesFromHtmlString(html, _convertRequest.URLBase).Result;
        }

        internal void CleanAllIframes(StringBuilder cleanedHTML)
        {
            Log.Information("CleanAllIframes Start");
            String HTML = cleanedHTML.ToString();
            // All matches are taken from one snapshot of the text before any edit, so their Index
            // values refer to the unedited HTML.
            MatchCollection allIFrames = s_iFrameSourceRegex.Matches(HTML);
            List<Task<bool>> testIFrameTasks = new List<Task<bool>>();
            List<Match> testIFrames = new List<Match>();

            foreach (Match iFrame in allIFrames)
            {
                // Empty sources and about:blank in any case are skipped, so an already blanked
                // iframe is never checked again.
                if (!string.IsNullOrEmpty(iFrame.Value) && !iFrame.Value.Equals("ABOUT:BLANK", StringComparison.OrdinalIgnoreCase))
                {
                    // Each iframe is checked on its own long-running task so the network probes
                    // run in parallel. A URL blocked by the filter is logged with only its host at
                    // Error level; the full URL goes to Debug.
                    Func<bool> iframeValidationFunction = () =>
                    {
                        var result = _networkSecurityFilterProvider.IsRequestUrlAllowed(iFrame.Value);
                        if (!result.IsSuccess)
                        {
                            Log.Error("Blocking loading of iFrame due to rule:{rule} and value:{value}. Host blocked:{host}",
                                result.ErrorLocation,
                                result.ErrorValue,
                                LogSanitizer.GetHostFromUrl(iFrame.Value));
                            Log.Debug("Full url of blocked iFrame: {url}", iFrame.Value);
                            return false;
                        }
                        return IsValidUrlAsync(iFrame.Value).Result;
                    };

                    testIFrameTasks.Add((Task.Factory.StartNew(iframeValidationFunction, TaskCreationOptions.LongRunning)));
                    // testIFrames is filled in step with testIFrameTasks, so index i in both lists
                    // refers to the same iframe.
                    testIFrames.Add(iFrame);
                }
            }

            // Edits run from the last match to the first, so replacing a source never shifts the
            // Index of a match not yet handled. For example, swapping a 20-character src at index
            // 100 for the 11-character ABOUT:BLANK moves only the text after it.
            for (int i = testIFrameTasks.Count - 1; i > -1; i--)
            {
                Match iFrame = testIFrames[i];
                // Result blocks until that iframe's check finishes; a false result replaces the
                // src value in the builder.
                if (!testIFrameTasks[i].Result)
                {
                    cleanedHTML = cleanedHTML.Remove(iFrame.Index, iFrame.Length);
                    cleanedHTML.Insert(iFrame.Index, "ABOUT:BLANK");
                }
            }
            Log.Information("CleanAllIframes End");
        }

        internal static bool IsValidUrlFormat(string url, bool checkOnlyScheme = false)
        {
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var urlToTest))
            {
                if (checkOnlyScheme || urlToTest.IsWellFormedOriginalString())
                {
                    if (!urlToTest.IsAbsoluteUri || urlToTest.Scheme == Uri.UriSchemeHttp || urlToTest.Scheme == Uri.UriSchemeHttps)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal async Task<bool> IsValidUrlAsync(string url)
        {
            // This is the strict format check, followed by the network security filter, before any
            // request is sent.
            var isValidUrl = IsValidUrlFormat(url);

            if (isValidUrl)
            {
                if (!_networkSecurityFilterProvider.IsRequestUrlAllowed(url).IsSuccess)
                {
                    return false;
                }
                try
                {
                    var cookieContainer = new System.Net.CookieContainer();
                    Uri uriResult;
                    Uri.TryCreate(url, UriKind.Absolute, out uriResult);
                    using (var httpWebResponse =
                        await PingUrlHtmlHelper.GetHtmlStreamFromUri(uriResult, cookieContainer))
                    {
                        // The URL counts as reachable only when the helper returns a response
                        // object; the response is disposed right away.
                        return httpWebResponse != null;
                    }
                }
                catch (System.Net.WebException webEx)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat("IsValidUrlAsync webException occured, render url as HTML string instead: {0}", Environment.NewLine);
                    sb.AppendFormat("Error validating url: {1}{0}", Environment.NewLine, url);
                    sb.AppendFormat("Error Message: {1}{0}", Environment.NewLine, webEx.Message);
                    // For HTTP error statuses the server's response body is added to the log
                    // message; the response and stream are disposed after reading.
                    if (webEx.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        using (var httpResponse = (System.Net.HttpWebResponse)webEx.Response)
                        {
                            using (var responseStream = httpResponse.GetResponseStream())
                            {
                                if (responseStream != null)
                                {
                                    using (var sr = new System.IO.StreamReader(responseStream))
                                    {
                                        sb.AppendFormat("Response:{0}{1}{0}", Environment.NewLine, sr.ReadToEnd());
                                    }
                                }

                            }
                        }

                    }
                    Log.Error(sb.ToString());
                }
                catch (Exception ex)
                {
                    Log.Error("IsValidUrlAsync unexpected exception occured when accessing {url}, render url as HTML string instead, exception details: {@ex}", url, ex);
                }
            }
            // Every failure path, including logged exceptions, ends here, and the caller treats
            // the content as HTML.
            return false;
        }
    }
}
