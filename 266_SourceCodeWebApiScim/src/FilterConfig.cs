/*
 * Registers MVC's HandleErrorAttribute globally; the private constructor prevents instantiation.
 */
using System.Web.Mvc;

namespace SourceCode.Web.Api.Scim
{
  public class FilterConfig
  {
    private FilterConfig()
    {
    }

    public static void RegisterGlobalFilters(GlobalFilterCollection filters)
    {
      filters.Add(new HandleErrorAttribute());
    }
  }
}
