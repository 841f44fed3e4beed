/*
 * Adds the MVC HandleErrorAttribute as a global filter, and throws ArgumentNullException first if
 * the collection passed in is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.Mvc;

namespace SmartObjectService.Web
{
  [ExcludeFromCodeCoverage]
  public static class FilterConfig
  {
    public static void RegisterGlobalFilters(GlobalFilterCollection filters)
    {
      if (filters == null)
      {
        throw new System.ArgumentNullException(nameof(filters));
      }

      filters.Add(new HandleErrorAttribute());
    }
  }
}
