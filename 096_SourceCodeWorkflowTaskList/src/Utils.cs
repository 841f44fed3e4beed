/*
 * Helpers that read the current HTTP request's identity. They decide whether the request is
 * Windows or claims authenticated and build the user string sent to workflow servers, reading
 * claims by reflection. Two small builders wrap a label text or any control in a one-cell table
 * row. Every identity helper reads HttpContext.Current, so it must run inside a request.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Reflection;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.TaskList.Configuration;

namespace SourceCode.Workflow.TaskList
{
    public class Utils
    {
        public static string GetCurrentUser(TaskListConfigurationProperties props)
        {
            return GetCurrentUser(props.SecurityLabel, props.ConnectionString);
        }

        /// <summary>
        /// The connection string only chooses the format. An empty one gives label:user, for
        /// example K2 and user1 give K2:user1, while any other value gives the bare user name. A
        /// null connection string throws on Equals.
        /// </summary>
        public static string GetCurrentUser(string securityLabel, string connectionString)
        {
            string strSecureLabel = "";
            if (connectionString.Equals(string.Empty))
            {
                if (IsClaimsAuthentication())
                {
                    // Claims users are named by the value of their first nameidentifier claim
                    // rather than Identity.Name. The result is empty when no such claim exists,
                    // giving K2: in the example above.
                    string userId = GetClaimsNameFromIdentity(HttpContext.Current.User.Identity, "nameidentifier");

                    strSecureLabel = string.Format("{0}:{1}", securityLabel, userId);
                }
                else
                    strSecureLabel = string.Format("{0}:{1}", securityLabel, HttpContext.Current.User.Identity.Name);
            }
            else
            {
                if (IsClaimsAuthentication())
                {
                    strSecureLabel = GetClaimsNameFromIdentity(HttpContext.Current.User.Identity, "nameidentifier");
                }
                else
                    strSecureLabel = HttpContext.Current.User.Identity.Name;
            }

            return strSecureLabel;
        }

        public static bool IsWindowsAuthentication()
        {
            // This is an exact type comparison, so an identity of a class derived from
            // WindowsIdentity counts as not Windows.
            if (HttpContext.Current.User.Identity.GetType() == typeof(WindowsIdentity))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads Claims, then each claim's ClaimType and Value, by reflection, so any identity type
        /// exposing those members works. The first claim whose type contains valueType, ignoring
        /// case, wins; for example, a type ending in /nameidentifier matches nameidentifier.
        /// Returns an empty string when the identity has no Claims property or no claim matches.
        /// </summary>
        public static string GetClaimsNameFromIdentity(System.Security.Principal.IIdentity identity, string valueType)
        {
            string name = string.Empty;

            if (identity.GetType().GetProperty("Claims") != null)
            {
                object claims = identity.GetType().GetProperty("Claims").GetGetMethod().Invoke(identity, null);

                IEnumerator en = claims.GetType().GetMethod("GetEnumerator").Invoke(claims, null) as IEnumerator;

                while (en.MoveNext())
                {
                    object claim = en.Current;
                    Type t = claim.GetType();
                    MethodInfo gctm = t.GetMethod("get_ClaimType");
                    MethodInfo gvm = t.GetMethod("get_Value");

                    object type = gctm.Invoke(claim, null);
                    object value = gvm.Invoke(claim, null);

                    if (type.ToString().ToLower().Contains(valueType.ToLower()))
                    {
                        name = value.ToString();
                        break;
                    }
                }
            }

            return name;
        }

        //This checks to see if the Current request is using claims authentication
        //We assume the Identities are all the same on the User object so we only need to check the current identity - not all claims.
        public static bool IsClaimsAuthentication()
        {
            return HttpContext.Current.User != null && IsClaimsIdentity(HttpContext.Current.User.Identity);
        }

        //Check to see if the identity is a claims based identity
        private static bool IsClaimsIdentity(IIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            // Claims authentication here means an AuthenticationType of Federation, in any letter
            // case, on an identity that is not a WindowsIdentity.
            return ((identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase)) && !(identity is WindowsIdentity));
        }

        /// <summary>
        /// Builds a row with a single cell holding a label with the given text.
        /// </summary>
        public static TableRow CreateStringValueRow(string labelText)
        {
            TableRow tr = new TableRow();
            TableCell cell1 = new TableCell();
            Label lbl1 = new Label();
            lbl1.Text = labelText;
            cell1.Controls.Add(lbl1);
            tr.Cells.Add(cell1);
            return tr;
        }

        public static TableRow CreateControlRow(System.Web.UI.Control ctrl)
        {
            TableRow tr = new TableRow();
            TableCell cell = new TableCell();
            cell.Controls.Add(ctrl);
            tr.Cells.Add(cell);
            return tr;
        }
    }
}
