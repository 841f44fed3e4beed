/*
 * Calls GetLoggedInUserName on a framework object through reflection with an identity and query
 * string, returning the result as text or throwing when that text carries an error marker.
 */
using System;
using System.Reflection;

using System.Web.Security;
using System.Security.Principal;
using System.Web.UI;
using SourceCode.WebDesigner.WebForms;

namespace SourceCode.WebDesigner.WebForms
{
    class Common
    {
        internal static string GetLoggedInUserName(IIdentity currentUserIdentity, string queryString, object WDFramework)
        {
            MethodInfo mi = ReflectionUtils.GetMethodByType(WDFramework.GetType(), "GetLoggedInUserName");
            object[] parameters = new object[2];
            object envelopeElement = null;
            try
            {
                // Converting to the value's own runtime type hands it back unchanged; a null
                // identity fails here on GetType.
                parameters[0] = Convert.ChangeType(currentUserIdentity, currentUserIdentity.GetType());
                parameters[1] = Convert.ChangeType(queryString, typeof(string));
                envelopeElement = mi.Invoke(WDFramework, parameters).ToString();
                // The whole returned text becomes the exception message.
                if (envelopeElement.ToString().IndexOf("<Error>") != -1) { throw new Exception(envelopeElement.ToString()); };
                return envelopeElement.ToString();
            }
            finally
            {
                WDFramework = null; mi = null; parameters = null; envelopeElement = null;
            }
        }
    }
}
