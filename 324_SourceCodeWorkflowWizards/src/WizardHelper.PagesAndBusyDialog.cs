/*
 * Holds helpers for property wizards. They check whether a process has InfoPath form templates,
 * open a SharePoint connection test, find the first wizard page that fails validation, add a
 * destination users page when an activity's simple destination rule is empty, and show or close a
 * busy dialog. GetErrorPage validates pages in collection order, but it holds action and outcome
 * pages back until every other page passes. The busy dialog is kept in an instance field, so
 * CloseWizardIsBusy belongs after ShowWizardIsBusy on the same helper.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.Outcome;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Wizards.Controls;
using System.Net;
using System.Collections.Generic;

namespace SourceCode.Workflow.Wizards
{
    public partial class WizardHelper
    {
        /// <summary>
        /// Checks if Process is InfoPath and contains TemplateSets (local or managed)
        /// </summary>
        /// <param name="process">Process to check</param>
        /// <returns>Has default or managed templates</returns>
        internal static bool HasInfoPathTemplateConfigured(Process process)
        {
            if (process != null)
            {
                // A process without a wizard definition gets one built from the "Default Process
                // Wizard" configuration, so this check also writes to the process.
                if (process.WizardDefinition == null)
                    process.WizardDefinition = new DefaultWizardDefinition(ConfigurationManager.Wizards["Default Process Wizard"]);

                foreach (PropertyWizardDefinition definition in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (definition is SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition)
                    {
                        SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition ip = definition as SourceCode.Workflow.Design.InfoPath.InfoPathProcessPropertyWizardDefinition;

                        // The first InfoPath property definition with at least one form template
                        // gives true; a null process, or none found, gives false.
                        if (ip.FormTemplates.Count > 0)
                            return true;
                    }
                }
            }
            return false;
        }

        public static void TestConnection(PropertyWizard propertyWizard, string siteURL, CredentialCache credCache)
        {
            // The dialog tests a SharePoint server connection to the given site URL with the given
            // credentials, shown over the wizard.
            TestServerConnectionDialog sharePointConnectionDialog = new TestServerConnectionDialog();
            sharePointConnectionDialog.Show(propertyWizard, ConnectionType.SharePointServer, siteURL, credCache);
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

            foreach (WizardPage page in pages)
            {
                // Action and outcome pages go to a second pass, which runs only when no other page
                // has failed.
                if ((page is ActionPropertyPage) || (page is OutcomePropertyPage))
                { //since 4.0
                    checkPages.Add(page);
                    continue;
                } //go to other check
                // Hidden pages are skipped unless their Tag text is "Required".
                if ( (!page.Visible) && (!(page.Tag != null && page.Tag.ToString() == "Required")) )
                    continue;

                // A failing page of the same type as the last page does not stop the scan; it is
                // recorded and the loop goes on, so a later failure replaces it. A failing page of
                // any other type ends the scan at once.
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
                // The warning appears only when the failing page is not the one on screen, and
                // that page is forced visible and enabled first.
                if (invalidPage != wizardHost.CurrentWizard.CurrentPage)
                {
                    //must be visible for checks
                    invalidPage.Visible = true;
                    invalidPage.Enabled = true;
                    
                    VisualDesigners.WizardHost.ModalWindow.ShowMessage(wizardHost.WindowHandle, ModalWindowIconTypes.Warning, Resources.errorWindowTitle,
                                        Resources.errorPagesInWizardInValid,
                                        ModalWindowButtonTypes.Ok);
                }
            }

            
            checkPages.Clear();
            checkPages = null;

            // Null means every page checked here validated.
            return invalidPage;
        }

        public static void AddDestinationPageInWizardIfNeeded(Activity activity, WizardPageCollection pages)
        {
            //Add checks in case this has not been set
            if (activity.DestinationRule == null)
            {
                // A missing rule becomes a new simple rule, so the check below still runs for it.
                activity.DestinationRule = new SimpleDestinationRule(); //since 4.0
            }

            //Only add this if it is Simple
            if (activity.DestinationRule is SimpleDestinationRule)
            {
                SimpleDestinationRule simpleRule = (SimpleDestinationRule)activity.DestinationRule;
                bool addPage = false;

                // Example: a rule with no sets gets a "Default" set and the page; one set with
                // zero destinations gets the page; one set with destinations, or two or more sets,
                // gets none.
                if (simpleRule.DestinationSets.Count == 0)
                {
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
                    // The page edits the first set, which in the empty case is the "Default" set
                    // just added.
                    pages.Add(new SourceCode.Workflow.Wizards.SimpleRules.AddDestSetUsersPage(activity, simpleRule.DestinationSets[0]));
                }
            }
        }

        /// <summary>
        /// Set by ShowWizardIsBusy and read by CloseWizardIsBusy; it is null until the first Show.
        /// </summary>
        private WizardIsBusyDialog wizardIsBusy;
        public void ShowWizardIsBusy(PropertyWizard propertyWizard, string message)
        {
            wizardIsBusy = new WizardIsBusyDialog();
            wizardIsBusy.Show(propertyWizard, message);
        }

        public void CloseWizardIsBusy()
        {
            // Closes the dialog from the most recent ShowWizardIsBusy call.
            wizardIsBusy.Close();
        }
    }
}
