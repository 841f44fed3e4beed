/*
 * Streams 50 object-like text fragments joined with no separators. After every even index it
 * flushes and pauses for a second, so the 25 pauses spread the response over about 25 seconds.
 */
using System.Web;

namespace SourceCode.BeltaTia.WebServices
{
    public class SearchHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            for (var i = 0; i < 50; i++)
            {
                context.Response.Write("{ 'item" + i + "': 'item " + i + "' }");
                if (i % 2 == 0)
                {
                    context.Response.Flush();
                    System.Threading.Thread.Sleep(1000);
                }
            }
        }
    }
}
