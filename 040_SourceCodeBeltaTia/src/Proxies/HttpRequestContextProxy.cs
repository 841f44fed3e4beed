/*
 * Gives callers URL content resolution through an interface. An injected URL helper is used when
 * one is given; otherwise a private wrapper forwards to the request's own URL helper.
 */
using System.Web;
using System.Web.Http.Controllers;
using SourceCode.BeltaTia.Interfaces;

namespace SourceCode.BeltaTia.Proxies
{
    internal class HttpRequestContextProxy : IHttpRequestContextProxy
    {
        private IUrlHelperProxy _url;
        private HttpRequestContext _request;

        public HttpRequestContextProxy(HttpRequestContext request, IUrlHelperProxy url)
        {
            _request = request;
            _url = url;
        }

        public IUrlHelperProxy Url
        {
            get
            {
                // With no injected helper, a fresh wrapper is built on each access and nothing is
                // stored, so two reads return different instances.
                if(_url == null)
                {
                    return new UrlHelperProxy(_request);
                }
                return _url;
            }
        }

        private class UrlHelperProxy : IUrlHelperProxy
        {
            private HttpRequestContext _request;

            public UrlHelperProxy(HttpRequestContext request)
            {
                _request = request;
            }

            public string Content(string path)
            {
                return _request.Url.Content(path);
            }
        }
    }
}
