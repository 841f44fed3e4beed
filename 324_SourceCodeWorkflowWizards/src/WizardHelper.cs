using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Configuration;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Workflow.Common.Client;
using SourceCode.Workflow.Wizards.Controls;
using SourceCode.Workflow.Wizards.Outcome;

namespace SourceCode.Workflow.Wizards
{
    /// <summary>
    /// Static helpers shared by the wizard pages; the only instance state is the busy dialog used
    /// by ShowWizardIsBusy and CloseWizardIsBusy.
    /// </summary>
    public class WizardHelper
    {

        public WizardHelper()
        {

        }

        /// <summary>
        /// If an invalid page is found that is not the current page, it is made visible and a warning is shown
        /// </summary>
        /// <param name="wizardHost">Wizard Host</param>
        /// <param name="pages">Pages</param>
        /// <returns>Check for required pages and returns first invalid found</returns>
        public static WizardPage GetErrorPage(IWizardHostService wizardHost, WizardPageCollection pages)
        {
            WizardPage invalidPage = null;
            List<WizardPage> checkPages = new List<WizardPage>();

            // Action and outcome pages are held back and validated only when every other page
            // passes, so an error on an ordinary page is always reported first.
            foreach (WizardPage page in pages)
            {
                if ((page is ActionPropertyPage) || (page is OutcomePropertyPage))
                { //since 4.0
                    checkPages.Add(page);
                    continue;
                } //go to other check
                // Hidden pages are skipped unless their Tag reads "Required", which keeps
                // mandatory pages in the check even while hidden.
                if ( (!page.Visible) && (!(page.Tag != null && page.Tag.ToString() == "Required")) )
                    continue;

                // Any page of the same type as the last page does not stop the loop, so a later
                // failing page can replace it; other failing pages end the scan at once.
                if (page.GetType() == pages[pages.Count - 1].GetType())
                {

                    if (!((IWizardPage)page).Validate())
                    {
                        invalidPage = page;
                        continue;
                    }
                }
                else
                {
                    if (!((IWizardPage)page).Validate())
                    {
                        invalidPage = page;
                        break;
                    }
                }               
            }

            if (invalidPage == null)
            {
                foreach (WizardPage page in checkPages)
                {
                    if (!((IWizardPage)page).Validate())
                    {
                        invalidPage = page;
                        break;
                    }
                }
            }

            if (invalidPage != null)
            {
                // The warning and forced visibility apply only when the invalid page is not
                // already shown, so the user is not told about the page in front of them.
                if (invalidPage != wizardHost.CurrentWizard.CurrentPage)
                {
                    //must be visible for checks
                    invalidPage.Visible = true;
                    invalidPage.Enabled = true;
                    
                    ModalWindow.ShowMessage(wizardHost.WindowHandle, ModalWindowIconTypes.Warning, Resources.errorWindowTitle,
                                        Resources.errorPagesInWizardInValid,
                                        ModalWindowButtonTypes.Ok);
                }
            }

            
            checkPages.Clear();
            checkPages = null;

            // Null means every checked page passed.
            return invalidPage;
        }


        /// <summary>
        /// A Process parent gets a new default activity added to it with a not-applicable wizard
        /// status; an Activity parent is returned as is; any other parent gives null.
        /// </summary>
        public static Activity GetEventActivity(object parent)
        {
            Activity activity = null;
            if (parent is Process)
            {
                activity = new DefaultActivity();
                (parent as Process).Activities.Add(activity);

                activity.WizardDefinition = new DefaultActivityWizardDefinition(ConfigurationManager.Wizards["Default Activity Wizard"]);
                activity.WizardDefinition.Status = WizardStatus.NotApplicable;

                CheckForActivityDefaultDestinationRule(activity);
            }

            if (parent is Activity)
            {
                activity = (Activity)parent;
            }

            return activity;
        }

        /// <summary>
        /// Fix for SmartForms Client Event if not 1
        /// </summary>
        /// <param name="activity">Activity</param>
        public static void CheckForActivityDefaultDestinationRule(Activity activity)
        {
            // The slot count is always reset to 1, whatever value it held before.
            activity.Slots = 1;
        }

        public static void SetFocus(object sender)
        {
            if (sender != null && sender is UIElement)
            {
                (sender as UIElement).Focus();
            }
        }

        /// <summary>
        /// Creates a simple destination rule when none exists and adds the destination users page
        /// only when the rule has no set, or one set with no destinations; non-simple rules are
        /// left untouched.
        /// </summary>
        public static void AddDestinationPageInWizardIfNeeded(Activity activity, WizardPageCollection pages)
        {
            //Add checks in case this has not been set
            if (activity.DestinationRule == null)
            {
                activity.DestinationRule = new SimpleDestinationRule(); //since 4.0
            }

            //Only add this if it is Simple
            if (activity.DestinationRule is SimpleDestinationRule)
            {
                SimpleDestinationRule simpleRule = (SimpleDestinationRule)activity.DestinationRule;
                bool addPage = false;

                if (simpleRule.DestinationSets.Count == 0)
                {
                    // The new set becomes index 0, which the page added below depends on.
                    simpleRule.DestinationSets.Add(new DestinationSet("Default"));
                    addPage = true;
                }
                else if (simpleRule.DestinationSets.Count == 1)
                {
                    if (simpleRule.DestinationSets[0].Destinations.Count == 0)
                    {
                        addPage = true;
                    }
                }

                if (addPage)
                {
                    pages.Add(new SourceCode.Workflow.Wizards.SimpleRules.AddDestSetUsersPage(activity, simpleRule.DestinationSets[0]));
                }
            }
        }

        /// <summary>
        /// Only one client event is allowed per activity; an activity with no events returns true.
        /// </summary>
        public static bool CanClientEventBeAddedToActivity(Activity activity)
        {
                foreach (Event localEvent in activity.Events)
                {
                    if (localEvent.Type == EventTypes.Client)
                    {
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Throws instead of returning null when the provider or designer host is missing, so
        /// callers always get a transaction or an exception.
        /// </summary>
        public static DesignerTransaction GetDesignerTransaction(IServiceProvider serviceProvider, string transactionDescription)
        {
            DesignerTransaction transaction = null;
            if (serviceProvider != null)
            {
                IDesignerHost host = (serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost);
                if (host != null)
                {
                    transaction = host.CreateTransaction(transactionDescription);
                }
                else
                {
                    throw new Exception("IDesignerHost service not found in Service Provider. Unable to create Designer Transaction.");
                }
            }
            else
            {
                throw new Exception("Service Provider is null. Unable to create Designer Transaction.");
            }
            return transaction;
        }

        public static SourceCode.Framework.IHelpService GetHelpService(IServiceProvider serviceProvider)
        {
            if (serviceProvider != null)
            {
                return (serviceProvider.GetService(typeof(SourceCode.Framework.IHelpService)) as SourceCode.Framework.IHelpService);
            }
            return null;
        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors at all.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when any property wizard definition on the process has a registered item whose name
        /// is in items; null process or definitions give false.
        /// </summary>
        public static bool RegisteredItemExists(Process process, List<string> items)
        {
            if (process != null && process.WizardDefinition != null && process.WizardDefinition.PropertyWizardDefinitions != null)
            {
                foreach (PropertyWizardDefinition definition in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (definition.RegisteredItem != null && items.Contains(definition.RegisteredItem.Name))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if Process is InfoPath and contains TemplateSets (local or managed)
        /// </summary>
        /// <param name="process">Process to check</param>
        /// <returns>Has default or managed templates</returns>
        internal static bool HasInfoPathTemplateConfigured(Process process)
        {
            // A missing wizard definition is created here as a side effect before the search.
            if (process != null)
            {
                if (process.WizardDefinition == null)
                    process.WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);

                foreach (PropertyWizardDefinition definition in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (definition is SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition)
                    {
                        SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition ip = definition as SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition;

                        if (ip.FormTemplates.Count > 0)
                            return true;
                    }
                }
            }
            return false;
        }

        public static void TestConnection(PropertyWizard propertyWizard, string siteURL, CredentialCache credCache)
        {
            TestServerConnectionDialog sharePointConnectionDialog = new TestServerConnectionDialog();
            sharePointConnectionDialog.Show(propertyWizard, ConnectionType.SharePointServer, siteURL, credCache);
        }

        private WizardIsBusyDialog wizardIsBusy;
        /// <summary>
        /// Only one busy dialog is tracked; calling this twice loses the first reference, and
        /// CloseWizardIsBusy needs a prior call to this method.
        /// </summary>
        public void ShowWizardIsBusy(PropertyWizard propertyWizard, string message)
        {
            wizardIsBusy = new WizardIsBusyDialog();
            wizardIsBusy.Show(propertyWizard, message);
        }

        public void CloseWizardIsBusy()
        {
            wizardIsBusy.Close();
        }

    }
}
