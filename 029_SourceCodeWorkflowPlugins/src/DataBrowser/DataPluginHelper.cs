/*
 * Static helpers shared by the data browser items. One helper gets a designer host from any object
 * that is an IServiceProvider, and another creates an undo transaction from that host only when
 * one was found. Callers pass the possibly-null transaction into a using block and commit or
 * cancel it. Two further helpers show error and warning message windows. The wizard-closed
 * callback stores its canceled flag in one static field, so that flag is shared by every caller in
 * the process.
 */
using System;
using System.Windows;
using SourceCode.Categories.Server.SmartObjectConfiguration;
using SourceCode.ClientServerManagementUtilities.SmartObjectsWizard.Interfaces;
using SourceCode.Framework.Design;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.SecurityManagementAPI;
using SourceCode.SharePoint.WebServices.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.SharePoint.Common;
using SourceCode.Workflow.SharePoint.Offline;
using SourceCode.Workflow.VisualDesigners;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Categories.Client;
using System.Linq;
using MessageBoxButton = System.Windows.MessageBoxButton;
using System.ComponentModel.Design;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.DataBrowser
{

	/// <exclude/>
	public partial class DataPluginHelper
	{
		/// <summary>
		/// Holds the canceled flag from the most recent wizard close; it is static, so each close
		/// overwrites the value for every caller.
		/// </summary>
		private static bool _showReferencesWizardCanceled = false;
		/// <summary>
		/// Matches the wizard host's closed-callback shape; the args array is ignored and only the
		/// canceled flag is kept.
		/// </summary>
		private static void WizardHostClosedDelegate_ShowReferencesWizard(WizardInitializeArgs[] args, bool canceled)
		{
			// store state
			_showReferencesWizardCanceled = canceled;
		}

        /// <summary>
        /// Returns null when obj is not an IServiceProvider (including null) or when the provider
        /// gives back something that is not an IDesignerHost.
        /// </summary>
        internal static IDesignerHost GetDesignerHostFromObject(object obj)
        {
            // attempt to retrieve the designer host from the processObject hierarchy
            var serviceProvider = obj as IServiceProvider;
            if (serviceProvider != null)
            {
                return serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
            }
            return null;
        }

        /// <summary>
        /// A null host yields a null transaction, so callers must null-check before Commit or
        /// Cancel.
        /// </summary>
        internal static DesignerTransaction CreateDesignerTransaction(IDesignerHost designerHost, string transactionDescription)
        {
            // create the transaction in order to support undo if there is a frame
            if (designerHost != null)
            {
                return designerHost.CreateTransaction(transactionDescription);
            }
            return null;
        }

		/// <summary>
		/// ErrorEx must not be null; the loop walks to the innermost exception so the root cause's
		/// message is shown, with its full ToString as the detail text.
		/// </summary>
		internal static ModalWindowButtonTypes ShowErrorMessage(IntPtr ParentWindow, string ErrorTitle, Exception ErrorEx)
		{
			// get the inner most exception
			while (ErrorEx.InnerException != null)
				ErrorEx = ErrorEx.InnerException;

			return WizardHost.ModalWindow.ShowMessage(ParentWindow, ErrorTitle, ErrorEx.Message, ErrorEx.ToString(), ModalWindowButtonTypes.OK);
		}

        /// <summary>
        /// Always uses the warning icon and only an OK button.
        /// </summary>
        internal static ModalWindowButtonTypes ShowWarningMessage(IntPtr ParentWindow, string warningTitle, string warningMessage)
        {
            return WizardHost.ModalWindow.ShowMessage(ParentWindow, ModalWindowIconTypes.Warning, warningTitle, warningMessage, ModalWindowButtonTypes.OK);
        }
	}
}
