/*
 * Exposes the current HTTP context's server utilities behind an interface. Each call reads
 * HttpContext.Current when it runs, so it needs an active request.
 */
using System.IO;
using System.Web;
using SourceCode.BeltaTia.Interfaces;

namespace SourceCode.BeltaTia.Proxies
{
    internal class HttpServerUtilityProxy : IHttpServerUtilityProxy
    {
        public void Execute(string path, TextWriter writer, bool preserveForm)
        {
            HttpContext.Current.Server.Execute(path, writer, preserveForm);
        }

        public string MapPath(string path)
        {
            return HttpContext.Current.Server.MapPath(path);
        }
    }
}
