/*
 * Builds the text of the unauthorized-access page. When the query string has a permission, it
 * formats the supplied message with the HTML-encoded user, permission, object name and object
 * type; the name is looked up from the objectid GUID and objecttype. Without a permission, it
 * formats a general resource message with the user alone.
 */
namespace SourceCode.Forms
{
    using System;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using SourceCode.Forms.AppFramework;

    public class UnauthorizedUser : Page
    {
        # region Web Form Designer generated code
        #endregion Web Form Designer generated code
        /// <summary>
        /// Page Load Event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// permissionMessage is a format string taking {0} user, {1} permission, {2} object name
        /// and {3} object type.
        /// </summary>
        public string BuildAuthorizationError(HttpContext context, string permissionMessage)
        {
            var user = HttpUtility.HtmlEncode(ConnectionClass.GetCurrentUser());
            // HtmlEncode returns null for null, so the check below treats a missing permission the
            // same as an empty one.
            var permission = HttpUtility.HtmlEncode(context.Request.QueryString["permission"]);

            if (permission != null && permission != "")
            {
                var objectIdString = context.Request.QueryString["objectid"];
                // "styleprofile" maps to the localized style profile name. Other types are shown
                // with their first letter capitalised, so "view" becomes "View".
                var objectType = context.Request.QueryString["objecttype"] == "styleprofile" ?
                    HttpUtility.HtmlEncode(Resources.DependencyObjects.StyleProfile) :
                    HttpUtility.HtmlEncode(UpperCaseFirstChar(context.Request.QueryString["objecttype"]));

                // Guid.Parse throws when objectid is missing or malformed.
                var objectId = Guid.Parse(objectIdString);
                var objectName = HttpUtility.HtmlEncode(GetObjectName(objectId, context.Request.QueryString["objecttype"]));

                permissionMessage = string.Format(permissionMessage,
                                                    user,
                                                    permission,
                                                    objectName,
                                                    objectType);

                return permissionMessage;
            }

            return string.Format(this.GetGlobalResourceObject("Default", "Page_View_ErrorDetails_Description_ln1").ToString(), user);
        }

        private string UpperCaseFirstChar(string input)
        {
            var result = "";
            if (input != null)
            {
                // Capitalises only the first character. An empty string makes First throw.
                result = input.First().ToString().ToUpper() + input.Substring(1);
            }

            return result;
        }

        private string GetObjectName(Guid objectId, string datatype)
        {
            var result = "";

            // Type names are matched case-insensitively. An unrecognised type yields an empty
            // name.
            if (string.Equals(datatype, "View", StringComparison.OrdinalIgnoreCase))
            {
                result = ConnectionClass.GetFormsManager().GetView(objectId).DisplayName;
            }
            else if (string.Equals(datatype, "Form", StringComparison.OrdinalIgnoreCase))
            {
                result = ConnectionClass.GetFormsManager().GetForm(objectId).DisplayName;
            }
            else if (string.Equals(datatype, "Smartobject", StringComparison.OrdinalIgnoreCase))
            {
                var formsManager = ConnectionClass.GetFormsManager();
                // SmartObjects take their Name from the SmartObject manager rather than a
                // DisplayName.
                result = ConnectionClass.GetSmartObjectManager().GetSmartObjectInfo(objectId).Name;
            }
            else if (string.Equals(datatype, "Styleprofile", StringComparison.OrdinalIgnoreCase))
            {
                result = ConnectionClass.GetFormsManager().GetStyleProfile(objectId).DisplayName;
            }

            return result;
        }
    }
}
