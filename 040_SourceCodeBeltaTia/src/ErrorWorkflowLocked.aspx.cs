/*
 * Builds the message for a page shown when a workflow is locked by someone else. When an id query
 * value is present, it uses the injected process data provider, or resolves one from the
 * application's per-request Autofac lifetime scope if none was injected, and looks up the process.
 * If another user holds the checkout, it fills the public fields that the page reads. The message
 * is built from resource templates and includes the process name and the lock holder's display
 * name. When the holder has an Email property, it also includes an email address and subject.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Autofac;
using Autofac.Integration.Web;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Interfaces.Providers;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// Represents Error Workflow Locked webform page.
    /// </summary>
    public partial class ErrorWorkflowLocked : System.Web.UI.Page
    {
        /// <summary>
        /// Gets or sets ProcessDataProvider.
        /// </summary>
        public IProcessDataProvider processDataProvider { get; set; }

        /// <summary>
        /// Represents message string.
        /// </summary>
        public string message = string.Empty;

        /// <summary>
        /// Represents lockedByDisplayName string.
        /// </summary>
        public string lockedByDisplayName;

        /// <summary>
        /// Represents currentUserDisplayName string.
        /// </summary>
        public string currentUserDisplayName;

        /// <summary>
        /// Represents processDisplayName string.
        /// </summary>
        public string processDisplayName;

        /// <summary>
        /// Returns process and its information.
        /// </summary>
        /// <param name="sender">Indicates the source of event.</param>
        /// <param name="e">Represents event arguments.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Without an id, the page keeps an empty message and null name fields.
            if (!string.IsNullOrEmpty(Request.QueryString["id"]))
            {
                string contextUser = Utilities.GetContextUser();
                // Property injection may already have set the provider. Otherwise it is resolved
                // through the application instance, which must implement
                // IContainerProviderAccessor.
                if (processDataProvider == null)
                {
                  var app = (IContainerProviderAccessor)HttpContext.Current.ApplicationInstance;
                  var containerProvider = app.ContainerProvider;
                  processDataProvider = containerProvider.RequestLifetime.Resolve<IProcessDataProvider>();
                }
                // The id query value must parse as an int.
                IProcessInfo processInfo = processDataProvider.GetProcessInfo(int.Parse(Request.QueryString["id"]));
                // FullName is split on backslashes and the last segment is shown; for example,
                // "Folder\Sub\Approval" gives "Approval". Empty entries are dropped, so a trailing
                // backslash still yields the last name.
                string[] splitName = processInfo.FullName.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                processDisplayName = splitName[splitName.Length - 1];
                // A message is built only when the process is checked out and the holder differs
                // from the current user, compared case-insensitively. Otherwise the message stays
                // empty.
                if (!string.IsNullOrEmpty(processInfo.CheckedOutBy) && !string.Equals(processInfo.CheckedOutBy, contextUser, StringComparison.InvariantCultureIgnoreCase))
                {
                    lockedByDisplayName = ConnectionClass.GetUserDisplayName(processInfo.CheckedOutBy);
                    Dictionary<string, object> properties = ConnectionClass.GetUserProperties(processInfo.CheckedOutBy);
                    if (properties.ContainsKey("Email"))
                    {
                        // Placeholders are filled with string.Replace, so other braces in the
                        // template do not throw as they would with string.Format. Each inserted
                        // value is encoded for the HTML or attribute context it lands in. The
                        // subject template is filled with the encoded process name before it
                        // becomes {2}.
                        message = Resources.Resources.Workflow_Locked_Hyperlink_Text
                                        .Replace("{0}", HttpUtility.HtmlEncode(processDisplayName))
                                        .Replace("{1}", HttpUtility.HtmlAttributeEncode(properties["Email"].ToString()))
                                        .Replace("{2}", Resources.Resources.Workflow_Locked_Email_Subject.Replace("{0}", HttpUtility.HtmlAttributeEncode(processDisplayName)))
                                        .Replace("{3}", HttpUtility.HtmlEncode(lockedByDisplayName));
                    }
                    else
                    {
                        message = Resources.Resources.Workflow_Locked_Detailed_Text.Replace("{0}", HttpUtility.HtmlEncode(processDisplayName)).Replace("{1}", HttpUtility.HtmlEncode(lockedByDisplayName));
                    }
                }
            }
        }
    }
}
