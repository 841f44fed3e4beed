/*
 * Serves a named file from an isolated file store over HTTP GET, returning its bytes with the
 * store's MIME type, or a 400 with a plain-text message when the file is missing. The lookup runs
 * between two EnsureThreadIdentity calls: the principal returned by the first is passed back to
 * the second in a finally block, so it is restored even when the store throws. The store is
 * injected through the internal constructor or created lazily on first use.
 */
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Text;
using System.Web.Http;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Pipeline.Http;
using SourceCode.BeltaTia.Properties;

namespace SourceCode.BeltaTia.Controllers
{
#pragma warning disable CS0618 // Type or member is obsolete
    [AuthorizeK2]
#pragma warning restore CS0618 // Type or member is obsolete
    public class IsolatedStorageController : ApiController
    {
        private IIsolatedFileStore _store;

        public IsolatedStorageController()
        {
        }

        internal IsolatedStorageController(IIsolatedFileStore store)
        {
            _store = store;
        }

        [HttpGet]
        [Route("api/isolatedstorage/getfile")]
        [ActionName("GetFile")]
        [Description("Gets the specified file from isolated storage.")]
        public HttpResponseMessage GetFile(string name)
        {
            HttpResponseMessage response = null;
            // Stays null if the first EnsureThreadIdentity call throws, so the finally block then
            // passes null.
            IPrincipal elevatedPrincipal = null;
            try
            {
                elevatedPrincipal = Utilities.EnsureThreadIdentity(null);
                if (Store.FileExists(name))
                {
                    var content = Store.GetContent(name);
                    response = new HttpResponseMessage(HttpStatusCode.OK);
                    response.Content = new ByteArrayContent(content);
                    // _store is already set here, because reading Store at the FileExists check
                    // assigns it.
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue(_store.GetMimeType(name));
                }
                else
                {
                    response = new HttpResponseMessage(HttpStatusCode.BadRequest);
                    response.Content = new ByteArrayContent(Encoding.UTF8.GetBytes(Properties.Exceptions.IsolatedStorageController_FileNotFound));
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                }
            }
            finally
            {
                Utilities.EnsureThreadIdentity(elevatedPrincipal);
            }
            return response;
        }

        private IIsolatedFileStore Store
        {
            get
            {
                // The parameterless constructor leaves this null, so the default store is created
                // here once and then reused.
                if (_store == null)
                {
                    _store = new IsolatedFileStore();
                }
                return _store;
            }
        }
    }
}
