using System;
using System.Reflection;
using System.Text.RegularExpressions;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Management;
using SourceCode.WebDesigner.FrameworkForms;
using SourceCode.WebDesigner.Utils;

namespace SourceCode.WebDesigner.Framework.Forms
{
    /// <summary>
    /// The members the other pieces of the web designer's server-side forms framework share: the framework base its
    /// methods hand on to, the error reply, and the user checks.
    /// </summary>
    public partial class Implementation
    {
        private readonly FrameworkBase frameworkBase = new FrameworkBase();

        private bool? isAnyFormsInCategory;

        private static string BuildErrorFromException(Exception exception)
        {
            return Methods.BuildErrorFromException(exception);
        }

        /// <summary>
        /// Keeps ASCII letters, digits and spaces.
        /// </summary>
        private static string RemoveSpecialCharacters(string text)
        {
            return text == null ? null : Regex.Replace(text, "[^a-z A-Z0-9]", string.Empty, RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Throws unless the user holds the host server's administration right.
        /// </summary>
        private void HasAdminPermissions()
        {
            var server = new WorkflowManagementServer { Connection = HostServerConnection };
            foreach (AdminPermission permission in server.GetAdminPermissions())
            {
                if (permission.Admin && permission.UserName.Equals(UserName, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            throw new UnauthorizedAccessException(UserName);
        }

        /// <summary>
        /// Shares a process the user has just saved from SharePoint with everyone, for editing, in the SharePoint
        /// context; the sharing list is the one GetProcessSharing reads back.
        /// </summary>
        private void ShareWithEveryone(string userName, int processId)
        {
            string result = frameworkBase.SaveProcessSharing(userName, processId, "<sharing><user type=\"edit\"><name>Everyone</name></user></sharing>", SqlConnectionString, "FormsSP");
            if (GeneralUtils.IsErrorResponse(result))
                throw new InvalidOperationException(result);
        }

        /// <summary>
        /// Runs the connection's further calls as the user (its label and name); the client keeps its impersonation
        /// internal, so it is called by name.
        /// </summary>
        private static void ImpersonateUser(string userFqn, BaseAPIConnection connection)
        {
            Type impersonationType = Assembly.GetAssembly(connection.GetType()).GetType("SourceCode.Hosting.Client.BaseAPI.ImpersonationType");
            MethodInfo impersonate = typeof(BaseAPIConnection).GetMethod("ImpersonateInternal", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            impersonate.Invoke(connection, new object[] { userFqn, Enum.Parse(impersonationType, "UserRequested", true), true });
        }
    }
}
