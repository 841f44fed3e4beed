using System.Web;
using System.Security.Principal;
using System.Web.Security;
using SourceCode.Web;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.AppFramework;
using SourceCode.Security.Web;

namespace SourceCode.Forms.Runtime
{
  /// <summary>
  /// Serve resources, such as CSS and JavaScript, to the runtime site when
  /// the user isn't authenticated.
  /// </summary>
  public class AnonymousResources : BaseResourcesHandler
  {
    protected override string ProcessAdditionalMethods(string method, HttpContext context, HandlerCacheEntry entry)
    {
      string result = null;

      result = base.ProcessAdditionalMethods(method, context, entry);

      return result;
    }
  }
}
