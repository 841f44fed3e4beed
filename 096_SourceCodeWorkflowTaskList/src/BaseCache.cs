/*
 * Static helpers over the ASP.NET application cache of the current request, so each call needs
 * HttpContext.Current to be set. Both setters use Insert, which replaces any entry already stored
 * under the same name. Get returns null both when the key is missing and when the lookup throws.
 */
using System;
using System.Web.Caching;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI;

namespace SourceCode.Workflow.TaskList
{
    public class BaseCache
    {
        public static Cache Acessor
        {
            get { return HttpContext.Current.Cache; }
        }

        public static void SetSlidingExpiration(string name, object ds, TimeSpan timeSpan)
        {
            Acessor.Insert(name, ds, null, Cache.NoAbsoluteExpiration, timeSpan);
        }

        public static void AddAbsoluteExpiration(string name, object ds, DateTime dateTime)
        {
            Acessor.Insert(name, ds, null, dateTime, Cache.NoSlidingExpiration);
        }

        public static object Get(string Name)
        {
            try
            {
                return Acessor.Get(Name);
            }
            catch
            {
                return null;
            }
        }

       
       
    }
}
