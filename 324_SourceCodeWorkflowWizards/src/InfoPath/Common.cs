/*
 * Static helpers shared by the InfoPath wizard pages, covering form templates, validation,
 * dialogs, combo boxes and page lookup. Enabling a template retries after an HTTP 401 for as long
 * as the user supplies new credentials, and after a socket error it remaps SmartObjects and tries
 * once more. The Populate* methods keep a fixed number of leading combo box items, usually a
 * placeholder at index 0 that is shown or collapsed depending on whether real entries exist. Each
 * entry carries a key in its Tag, and GetDefaultItem later matches that key case-insensitively to
 * restore a selection. HasValidPages validates every visible page of the current wizard and moves
 * the wizard to the first page that fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using SourceCode.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Views;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.Wizards.InfoPath.Resources;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SO = SourceCode.SmartObjects.Management;
using WF = SourceCode.Workflow.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Wizards.Outcome;
using SourceCode.Workflow.Wizards.Notification;
using SourceCode.SmartObjects.Client;
using System.Windows;
using SourceCode.SharePoint.WebServices;
using System.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Net;
using SourceCode.Workflow.WizardFramework.Authentication;
using SourceCode.Workflow.Common.InfoPath;
using System.ComponentModel;
using System.Drawing;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Wizards.SmartObjectServices;
using SourceCode.Workflow.Management.InfoPath;
using ViewCollection = SourceCode.Workflow.Design.InfoPath.FormTemplate.Views.ViewCollection;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using DialogResult = System.Windows.Forms.DialogResult;
using Rectangle = System.Windows.Shapes.Rectangle;


namespace SourceCode.Workflow.Wizards.InfoPath
{
    /// <summary>
    /// This static class handles most of our InfoPath MiniWizards
    /// </summary>
    public static class Common
    {
        #region Internal Constants
        public static string InfoPathProcessPropertyWizardName = "InfoPath Process Property Wizard";
        public static string DefaultProcessWizardName = "Default Process Wizard";
        /// <summary>
        /// Base name handed to a new ResManager by InitializeResources, so every page's localized
        /// title and explanation text is looked up under this one resource set.
        /// </summary>
        public static string LocalizationResourcesBaseName = "SourceCode.Workflow.Wizards.InfoPath.Resources.Resource";
        public static string ConfigurationManagerFileName = "ConfigurationManager.config";
        #endregion




        #region Credentials

        /// <summary>
        /// Sets the credentials.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="credentials">The credentials.</param>
        public static void SetCredentials(FormTemplateCollection templates, CredentialCache credentials)
        {
            // A null or empty collection is a no-op rather than an error, so callers can pass
            // whatever collection they hold.
            if (templates == null || templates.Count <= 0)
            { return; }

            foreach (FormTemplateItem template in templates)
            {
                // Every template gets the credentials object passed in, so a later credentials
                // prompt for one template works against the same cache the others were given.
                template.Credentials = credentials;
            }
        }

        #endregion




        #region Behaviours After Wizard Close (OK)

        #region K2Enable (Process, Client, Server)

        public static void K2EnableFormTemplates(FormTemplateCollection templates)
        {
            // Defaults loadSmartObjects to true, so SmartObjects are loaded while each template is
            // enabled.
            K2EnableFormTemplates(templates, true);
        }

        /// <summary>
        /// Enables each template in turn, and stops at the first exception that gets past the retry
        /// handling. Templates processed before that exception stay enabled.
        /// </summary>
        public static void K2EnableFormTemplates(FormTemplateCollection templates, bool loadSmartObjects)
        {
            if (templates == null || templates.Count <= 0)
            { return; }

            foreach (FormTemplateItem template in templates)
            {
                // Runs once per template, outside the retry loop, so a credentials retry does not
                // repeat this update.
                template.UpdateSaveFormLocationForAllEvents();

                #region Credentials

                // None and Unused are starting values that fail the loop condition, so the loop
                // runs once unless the catch block records a 401 together with an OK from the
                // credentials dialog.
                DialogResult credentialsResult = DialogResult.None;
                HttpStatusCode credentialsStatusCode = HttpStatusCode.Unused;

                // The loop repeats the whole attempt, including the open check, only while the
                // last attempt ended in Unauthorized and the user confirmed new credentials with
                // OK.
                do
                {
                    
                    try
                    {
                        // The XSN is opened only when it is not open yet, so a retry after a
                        // credentials prompt reuses a file that was already opened.
                        if (!template.HasOpenXsn)
                        { template.InitializeXsn(true); }

                        template.WorkflowEnableFormTemplate(loadSmartObjects);

                        // After a success these two values are reset, because Continue is not
                        // Unauthorized and the loop condition then fails.
                        credentialsResult = DialogResult.None;
                        credentialsStatusCode = HttpStatusCode.Continue;
                    }
                    catch (WebException webex)
                    {
                        // A WebException without an HTTP response, such as a name-resolution
                        // failure, has no status code to act on and is rethrown unchanged.
                        HttpWebResponse response = webex.Response as HttpWebResponse;
                        if (response == null)
                        { throw; }

                        credentialsStatusCode = response.StatusCode;

                        // Only 401 leads to a credentials prompt; any other HTTP status is
                        // rethrown to the caller.
                        if (credentialsStatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The prompt is given the trimmed design-time path of the template,
                            // its current credentials and the failed response. Its result decides
                            // whether the loop tries again.
                            credentialsResult = Credentials.GetCorrectCredentials(template.Path.DesignTimeValue.Trim(), template.Credentials, response);

                            // Cancel rethrows the original 401 exception. Any result other than OK
                            // or Cancel ends the loop without a retry and without an exception.
                            if (credentialsResult == DialogResult.Cancel)
                            { throw; }
                        }
                        else
                        { throw; }
                    }
                    catch (System.Net.Sockets.SocketException)
                    {
                        // The InfoPath template is from a different environment. Remap the SmartObjects to the current environment.
                        template.RemapSmartObjectsToCurrentEnvironment();
                                                
                        // Now retry the workflow enable form template with the remapped SmartObjects
                        try
                        {
                            // Only one retry is made after remapping, and a failure here
                            // propagates. The loop flags are left as they were, so if this happens
                            // after a credentials prompt that returned OK, the loop condition
                            // still holds and the whole attempt runs again.
                            template.WorkflowEnableFormTemplate(loadSmartObjects);
                        }
                        catch (Exception)
                        {
                            throw;                            
                        }
                    }

                } while (credentialsResult == DialogResult.OK && credentialsStatusCode == HttpStatusCode.Unauthorized);   

                #endregion
            }
        }

        #endregion

        #region DeleteFormTemplates (Client, Server)

        /// <summary>
        /// Closes the open XSN of each template only; the collection and its items are not removed
        /// or changed in any other way.
        /// </summary>
        public static void DeleteFormTemplates(FormTemplateCollection templates)
        {
            if (templates == null || templates.Count <= 0)
            { return; }

            foreach (FormTemplateItem template in templates)
            {
                template.CloseXsn();
            }
        } 

        #endregion

        #endregion




        #region SmartObjects

        public static bool IsAccessDeniedError(string message)
        {
            // Both a null and an empty message throw ArgumentNullException, so callers must check
            // for a message before asking.
            if (string.IsNullOrEmpty(message))
            { throw new ArgumentNullException("message"); }

            // This is a very quick efficient way of determining whether the error was because of 'Access Denied'.
            if(message.ToLower().Contains("401") || message.ToLower().Contains("access denied"))
            { return true; }

            // The test is a lower-cased substring search, so "401" anywhere in the text counts.
            // For example, "The remote server returned an error: (401) Unauthorized." returns
            // true, and so does "ACCESS DENIED" after lower-casing.
            return false;
        }

        #endregion




        #region Message Boxes

        /// <summary>
        /// Shows a helper dialog with the OK button
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(System.Windows.Window parent,
                                                         ModalWindowIconTypes icon,
                                                         string message)
        {
            // Convenience overload that shows only an OK button; it forwards to the overload that
            // takes a button list.
            return ShowMessage(parent, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shows a helper dialog with the given buttons
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(System.Windows.Window parent,
                                                         ModalWindowIconTypes icon,
                                                         string message,
                                                         params ModalWindowButtonTypes[] buttons)
        {
            // The title is derived from the icon: Error, Information, Question and Warning each
            // have their own resource string, and any other value, including a no-icon value, gets
            // the neutral title.
            string title;
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    title = Resource.labelMessageTitleError;
                    break;
                case ModalWindowIconTypes.Information:
                    title = Resource.labelMessageTitleInformation;
                    break;
                case ModalWindowIconTypes.Question:
                    title = Resource.labelMessageTitleQuestion;
                    break;
                case ModalWindowIconTypes.Warning:
                    title = Resource.labelMessageTitleWarning;
                    break;
                default:
                    title = Resource.labelMessageTitleNone;
                    break;
            }
            // The hosting modal window is shown with the derived title, and the button the user
            // pressed is returned to the caller.
            return Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(icon, title, message, buttons);
        }

        /// <summary>
        /// Shows a helper dialog with the OK button
        /// </summary>
        /// <param name="parentWindowHandle"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle,
                                                         ModalWindowIconTypes icon,
                                                         string message)
        {
            // Same as the Window-based OK-only overload, but it owns the dialog through a native
            // window handle.
            return ShowMessage(parentWindowHandle, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shows a helper dialog with the given buttons
        /// </summary>
        /// <param name="parentWindowHandle"></param>
        /// <param name="icon"></param>
        /// <param name="message"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle,
                                                         ModalWindowIconTypes icon,
                                                         string message,
                                                         params ModalWindowButtonTypes[] buttons)
        {
            // The icon-to-title mapping is the same as in the Window overload, so a change to one
            // switch should be repeated in the other.
            string title;
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    title = Resource.labelMessageTitleError;
                    break;
                case ModalWindowIconTypes.Information:
                    title = Resource.labelMessageTitleInformation;
                    break;
                case ModalWindowIconTypes.Question:
                    title = Resource.labelMessageTitleQuestion;
                    break;
                case ModalWindowIconTypes.Warning:
                    title = Resource.labelMessageTitleWarning;
                    break;
                default:
                    title = Resource.labelMessageTitleNone;
                    break;
            }
            // The handle is passed through so the host can parent the modal window, and the
            // pressed button is returned.
            return Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, icon, title, message, buttons);
        }

        #endregion
        

       
        #region Validations

        /// <summary>
        /// Validates the SharePoint site URL.
        /// </summary>
        /// <param name="wizardPage">The wizard page.</param>
        /// <param name="control">The control.</param>
        /// <param name="validateDesignTimeValue">if set to <c>true</c> [validate design time value].</param>
        /// <param name="validateSiteExists">if set to <c>true</c> [validate site exists].</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns></returns>
        public static bool ValidateSPSiteUrl(WizardPage wizardPage,
                                             K2TextBox control,
                                             bool validateDesignTimeValue,
                                             bool validateSiteExists,
                                             CredentialCache credentials)
        {
            // Only wizardPage is checked for null; control is dereferenced without a check, so it
            // must not be null.
            if (wizardPage == null)
            { throw new ArgumentNullException("wizardPage"); }

            // Any earlier error on the control is cleared first, so each call reflects only the
            // current value and a passing check leaves no stale message.
            wizardPage.HideK2Error(control);

            // A disabled control always passes, before any other check runs.
            if (control.IsEnabled == false )
            { return true; }
            
            else if (control.IsEmpty)
            {
                wizardPage.ShowK2Error(control, Resource.errorSPSiteUrlEmpty);
                return false;
            }
            
            // An empty design-time part is an error only when validateDesignTimeValue is set;
            // otherwise validation continues with the formatted value.
            if (string.IsNullOrEmpty(control.DesignTimeValue.Trim()))
            {
                if (validateDesignTimeValue)
                {
                    wizardPage.ShowK2Error(control, Resource.errorDesignTimeValueEmpty);
                    return false;
                }
            }
            string message;
            // The control's K2Field is replaced by the formatted result before the message is
            // checked, so the field is updated even when an error is then shown.
            control.K2Field = Validation.StandardValidation.GetFormattedUri(control, out message);

            // Only an exactly empty message counts as success; any other value is shown as the
            // error text.
            if (string.Empty != message)
            {
                wizardPage.ShowK2Error(control, message);
                return false;
            } 

            if (validateDesignTimeValue && !Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(control.DesignTimeValue.Trim())), UriKind.Absolute))
            {
                wizardPage.ShowK2Error(control, Resource.errorInvalidUrl);
                return false;
            }

            // The network check runs last, after every cheap format check has passed, and only on
            // request.
            if (validateSiteExists)
            {
                // Credentials are required only when the site-exists check is asked for, so
                // callers may pass null otherwise.
                if (credentials == null)
                { throw new ArgumentNullException("credentials"); }

                // The Webs helper is built from the trimmed design-time URL and disposed by the
                // using block whatever Exists returns.
                using (SourceCode.Workflow.SharePoint.Common.Webs helper = new SourceCode.Workflow.SharePoint.Common.Webs(control.DesignTimeValue.Trim()))
                {
                    if (!helper.Exists(credentials))
                    {
                        wizardPage.ShowK2Error(control, Wizards.SharePoint.SPSharedResources.errorInvalidSite);
                        return false; 
                    }  
                }
            }

            // Reached only when every enabled check has passed, or when the control was disabled.
            return true;
        }

        /// <summary>
        /// Validates the name of the SharePoint library title.
        /// </summary>
        /// <param name="wizardPage">The wizard page.</param>
        /// <param name="control">The control.</param>
        /// <param name="validateDesignTimeValue">if set to <c>true</c> [validate design time value].</param>
        /// <returns></returns>
        public static bool ValidateSPLibraryTitle(WizardPage wizardPage,
                                                  K2TextBox control,
                                                  bool validateDesignTimeValue)
        {
            // Unlike ValidateSPSiteUrl, a disabled control does not return early; each check is
            // gated on IsEnabled instead, which has the same result that a disabled control
            // passes.
            if (wizardPage == null)
            { throw new ArgumentNullException("wizardPage"); }

            wizardPage.HideK2Error(control);

            // Empty and enabled fails with the library-specific message before the design-time
            // check is reached.
            if (control.IsEnabled && control.IsEmpty)
            {
                wizardPage.ShowK2Error(control, Resource.errorSPFormLibraryEmpty);
                return false;
            }
            
            // A blank design-time part fails only when the control is enabled and
            // validateDesignTimeValue is set.
            if (string.IsNullOrEmpty(control.DesignTimeValue.Trim()))
            {
                if (control.IsEnabled && validateDesignTimeValue)
                {
                    wizardPage.ShowK2Error(control, Resource.errorDesignTimeValueEmpty);
                    return false;
                }
            }
             
            // A disabled control, or one with content and an acceptable design-time part, passes.
            return true;
        }

        /// <summary>
        /// Validates the name of the SharePoint content type.
        /// </summary>
        /// <param name="wizardPage">The wizard page.</param>
        /// <param name="control">The control.</param>
        /// <param name="validateDesignTimeValue">if set to <c>true</c> [validate design time value].</param>
        /// <returns></returns>
        public static bool ValidateSPContentTypeName(WizardPage wizardPage,
                                                     K2TextBox control,
                                                     bool validateDesignTimeValue)
        {
            // Follows the same gating as ValidateSPLibraryTitle and differs only in the
            // empty-value message.
            if (wizardPage == null)
            { throw new ArgumentNullException("wizardPage"); }

            // Clears any earlier error so that a pass leaves the control unmarked.
            wizardPage.HideK2Error(control);

            if (control.IsEnabled && control.IsEmpty)
            {
                wizardPage.ShowK2Error(control, Resource.errorSPContentTypeName);
                return false;
            }

            // A blank design-time part fails only for an enabled control with
            // validateDesignTimeValue set.
            if (string.IsNullOrEmpty(control.DesignTimeValue.Trim()))
            {
                if (control.IsEnabled && validateDesignTimeValue)
                {
                    wizardPage.ShowK2Error(control, Resource.errorDesignTimeValueEmpty);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validates the form template combobox selection
        /// </summary>
        /// <param name="wizardPage">The wizard page.</param>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        public static bool ValidateFormTemplateName(WizardPage wizardPage,
                                                    ComboBox control)
        {
            if (wizardPage == null)
            { throw new ArgumentNullException("wizardPage"); }

            wizardPage.HideK2Error(control);

            // Index 0 holds the placeholder entry, so both no selection (-1) and the placeholder
            // (0) fail; the first real template is at index 1.
            if (control.SelectedIndex < 1)
            {
                wizardPage.ShowK2Error(control, Resource.errorFormTemplateEmpty);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates the name of the view.
        /// </summary>
        /// <param name="wizardPage">The wizard page.</param>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        public static bool ValidateViewName(WizardPage wizardPage,
                                            ComboBox control)
        {
            if (wizardPage == null)
            { throw new ArgumentNullException("wizardPage"); }

            wizardPage.HideK2Error(control);

            // The same placeholder rule applies: a view must be selected at index 1 or higher.
            if (control.SelectedIndex < 1)
            {
                wizardPage.ShowK2Error(control, Resource.errorFormTemplateViewEmpty);
                return false;
            }

            return true;
        }

        public static void CheckIfFormTemplateHasInvalidConnections(IntPtr parent, FormTemplateItem _tempFormTemplate)
        {
            // Runs only when the XSN's rule sets report invalid rules; otherwise the template is
            // left untouched and no dialog appears.
            if (_tempFormTemplate.Xsn.RuleSets.ContainsInvalidRules)
            {
                string missingDataSources = getMissingDataSourcesListString(_tempFormTemplate.Xsn);
                // The prompt text is the warning resource followed by the list of missing data
                // sources, which starts with two blank lines.
                var result = Common.ShowMessage(parent, ModalWindowIconTypes.Question, Resource.warningMissingDataSourcesRules+ missingDataSources, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);

                // Yes strips the invalid rules; No keeps them as they are.
                if (result == ModalWindowButtonTypes.Yes)
                { 
                    _tempFormTemplate.Xsn.RemoveInvalidRules(); 
                }

                // Update runs after either answer, so the XSN is written back even when the user
                // chose to keep the invalid rules.
                _tempFormTemplate.Xsn.Update();
            }
        }

        /// <summary>
        /// Builds the bullet list shown under the missing-data-source warning by walking rule sets,
        /// then rules, then actions.
        /// </summary>
        private static string getMissingDataSourcesListString(Solution solution)
        {
            var builder = new StringBuilder();
            // The two empty lines separate the list from the warning text it is appended to.
            builder.AppendLine("");
            builder.AppendLine("");

            foreach (RuleSet ruleset in solution.RuleSets)
            {
                // Rule sets and rules without invalid content are skipped without looking at their
                // actions.
                if (ruleset.Rules.HasInValidRules)
                {
                    foreach (Rule rule in ruleset.Rules)
                    {
                        if (rule.Actions.ContainsInvalidActions)
                        {
                            foreach (IRuleAction ruleAction in rule.Actions)
                            {
                                RuleAction currentAction = ruleAction as RuleAction;
                                // Only query actions whose dependent data connection is missing
                                // are listed; other invalid actions are not named.
                                if (currentAction is QueryAction && (currentAction as QueryAction).DependantDataConnectionIsMissing)
                                {
                                    // Each entry becomes a line such as "- MainQuery". The same
                                    // adapter used by two actions is listed twice, because nothing
                                    // removes duplicates.
                                    builder.AppendLine("- " + (currentAction as QueryAction).MissingAdapterReference);
                                }
                            }
                        }
                    }
                }
            }

            // With no matching actions the result holds just the two blank lines.
            return builder.ToString();
        }

        /// <summary>
        /// Callback type for a validation step; it takes no arguments and reports failure by
        /// throwing.
        /// </summary>
        internal delegate void validationBehavior();
        /// <summary>
        /// Runs a validation step under a wait cursor and shows any exception it throws as an error
        /// on the given control instead of letting it reach the caller.
        /// </summary>
        internal static void ExecuteValidationBehaviour(Object controlToValidate, validationBehavior validation, IWizardHostService iWizardHostService, WizardPage wizard)
        {
            try
            {
                iWizardHostService.ChangeMouseCursorToWaiting();
                validation();
            }
            catch (Exception ex)
            {
                // Only the exception's Message is shown; the exception is not rethrown, so the
                // caller cannot tell from this call that validation failed.
                wizard.ShowK2Error(controlToValidate, ex.Message);
            }
            finally
            {
                // The cursor is reset in finally, so it returns to normal after a success and
                // after a caught exception alike.
                iWizardHostService.ResetMouseCursor();
            }
        }

        #endregion




        #region UI Resources

        /// <summary>
        /// The localized resources for the title and explanation text
        /// </summary>
        /// <param name="page"></param>
        public static void InitializeResources(WizardPage page)
        {
            // A new ResManager is created on every call, with the base name defined at the top of
            // this class.
            ResManager resourceManager = new ResManager(LocalizationResourcesBaseName);
            resourceManager.InitializeResources(page);
        }

        #endregion




        #region Process Settings

        /// <summary>
        /// Initializes the process configuration.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <returns></returns>
        public static InfoPathProcessPropertyWizardDefinition InitializeProcessSettings(Process process)
        {
            // Returns the definition already attached to the process, or adds a new one when none
            // exists, so repeated calls do not create duplicates.
            InfoPathProcessPropertyWizardDefinition processSettings = InfoPathProcessPropertyWizardDefinition.GetOjbect(process);
            if (processSettings == null)
            {
                processSettings = InfoPathProcessPropertyWizardDefinition.Add(process);
            }
            return processSettings;
        }

        /// <summary>
        /// Maps a wizard type to its banner image; any type other than Process or Client falls back
        /// to the Server image.
        /// </summary>
        internal static Bitmap GetImageForWizard(WizardTypes wizardType)
        {
            switch (wizardType)
            {
                case WizardTypes.Process:
                    return SourceCode.Workflow.Wizards.Resources.InfoPathIntegrationWizardImage;
                case WizardTypes.Client:
                    return SourceCode.Workflow.Wizards.Resources.InfoPathClientEventWizardImage;
                case WizardTypes.Server:
                    return SourceCode.Workflow.Wizards.Resources.InfoPathSmartObjectIntegrationWizardImage;
                default:
                    return SourceCode.Workflow.Wizards.Resources.InfoPathSmartObjectIntegrationWizardImage;
            }
        }

        /// <summary>
        /// Fills the actions StackPanel
        /// </summary>
        /// <param name="actionsControl">The actions control.</param>
        /// <param name="type">The type.</param>
        /// <param name="pageType">Type of the page.</param>
        /// <param name="useShortDesc">if set to <c>true</c> [use short desc].</param>
        public static void GetActionsStackPanel(StackPanel actionsControl, WizardTypes type, WizardPageType pageType, bool useShortDesc)
        {   
            // The panel is required; the other arguments only choose which text is shown.
            if (actionsControl == null)
            {
                throw new ArgumentNullException("actionsControl");
            }

            // A single wrapping TextBlock, indented 5 units on the left, becomes the panel's only
            // child in both branches.
            TextBlock tblclock = new TextBlock();
            tblclock.Padding = new System.Windows.Thickness(5,0,0,0);
            tblclock.TextWrapping = System.Windows.TextWrapping.Wrap;

            // Only the Process welcome page gets a bulleted list; every other combination gets the
            // text as one block.
            if ((pageType == WizardPageType.Welcome) && (type == WizardTypes.Process))
            {
                // Setting Text to empty leaves the TextBlock with no text of its own before the
                // bullet lines are added as inlines.
                tblclock.Text = "";

                // Each non-empty line of the display text becomes its own bullet. For example,
                // text with three lines gives three bullets.
                foreach (string splittedMessage in splitLines(GetActionDisplayName(type, pageType, useShortDesc)))
                {
                    TextBlock categoryTextBlock = new TextBlock();
                    BulletDecorator decorator = new BulletDecorator();
                    Rectangle rectangle = new Rectangle();

                    // The bullet is a 2 by 2 rectangle filled with the TextBlock's foreground
                    // brush, so it takes the same colour as the text.
                    rectangle.Height = 2;
                    rectangle.Width = 2;
                    rectangle.Fill = tblclock.Foreground;

                    // The leading space keeps the text from touching the bullet.
                    categoryTextBlock.Text = ' ' + splittedMessage;
                    decorator.Bullet = rectangle;
                    decorator.Child = categoryTextBlock;

                    tblclock.Inlines.Add(decorator);
                }
                actionsControl.Children.Clear();
            }
            else
            {
                tblclock.Text = GetActionDisplayName(type, pageType, useShortDesc);
            }

            // The panel is cleared here in both branches, so whatever it held before is replaced
            // by the single TextBlock.
            actionsControl.Children.Clear();
            actionsControl.Children.Add(tblclock);
        }

        /// <summary>
        /// Chooses the resource text for the actions area from the wizard type, the page type and
        /// whether short text is wanted.
        /// </summary>
        private static string GetActionDisplayName(WizardTypes wizardType, WizardPageType wizardPageType, bool returnShortDescriptions)
        {
            // A Client summary page has no actions text, even when short descriptions are
            // requested.
            if (wizardType == WizardTypes.Client)
            {
                if (wizardPageType == WizardPageType.Summary)
                { return string.Empty; }
            }

            switch (wizardType)
            {
                case WizardTypes.Process:
                    // For Process the short text takes priority over the page type; the long text
                    // differs only between Summary and every other page type.
                    if (returnShortDescriptions)
                    { return Resource.labelshortConfigureProcessSettings; }
                    if (wizardPageType == WizardPageType.Summary)
                    {
                        return Resource.labellongConfigureProcessSettingsSummary;
                    }
                    else
                    {
                        return Resource.labellongConfigureProcessSettingsWelcome;
                    }
                case WizardTypes.Client:
                    if (returnShortDescriptions)
                    { return Resource.labelshortConfigureClientEvent; }
                    return Resource.labellongConfigureClientEvent;
                case WizardTypes.Server:
                    if (returnShortDescriptions)
                    { return Resource.labelshortConfigureServerEvent; }
                    return Resource.labellongConfigureServerEvent;
                // Any wizard type without its own case, including ones added later, shows the
                // no-actions label.
                default:
                    return Resource.labelNoActions;
            }
        }

        private static string[] splitLines(string p)
        {
            // Splits on Environment.NewLine and drops empty entries, so blank lines do not become
            // empty bullets. For example, "A\r\n\r\nB" gives ["A", "B"]. A null input throws.
            return p.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        #endregion




        #region Process Settings Wizard

        /// <summary>
        /// Initializes the process configuration.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        /// <param name="processSettings">The process configuration.</param>
        /// <param name="credentials">The credentials.</param>
        public static void AddInfoPathProcessSettingsPages(PropertyWizard wizard,
                                                           InfoPathProcessPropertyWizardDefinition processSettings,
                                                           CredentialCache credentials)
        {
            // Pages are added in a fixed order: form template management, start workflow, then
            // advanced settings. The first two share the same credentials object.
            ManageFormTemplatesPage formTemplatesPage = new ManageFormTemplatesPage(processSettings.FormTemplates, credentials);
            wizard.Pages.Add(formTemplatesPage);
            wizard.Pages.Add(new StartWorkflowPage(processSettings, credentials));
            // Advanced settings are edited through the field map built by GetAdvancedSettings,
            // which holds the process settings' server field and web service field.
            ManageAdvancedSettings advancedSettings = new ManageAdvancedSettings(Common.GetAdvancedSettings(processSettings), wizard);
            advancedSettings.Page.PageHelpIndex = "02008";
            wizard.Pages.Add(advancedSettings.Page);            
            // PreInitialize is called only after the page has been added to the wizard.
            advancedSettings.Page.PreInitialize();
        }

        /// <summary>
        /// Toggles the info path process settings pages.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        public static void ToggleInfoPathProcessSettingsPages(IPropertyWizard wizard)
        {
        }

        /// <summary>
        /// Toggles the info path process settings pages.
        /// </summary>
        /// <param name="wizard">The wizard.</param>
        public static void ToggleInfoPathProcessSettingsAdvancedPages(IPropertyWizard wizard)
        {
            // Advanced mode shows both the advanced settings page and the form templates page, and
            // any other mode hides both. Both pages must be in the wizard, because GetPage returns
            // null when a page is absent.
            if (wizard.WizardMode == WizardModes.Advanced)
            {
                AdvancedSettingsPage advancedSettings = GetPage<AdvancedSettingsPage>(wizard);
                ManageFormTemplatesPage manageFormTemplatesPage = GetPage<ManageFormTemplatesPage>(wizard);

                advancedSettings.Visible = true;
                manageFormTemplatesPage.Visible = true;
            }
            else
            {
                AdvancedSettingsPage advancedSettings = GetPage<AdvancedSettingsPage>(wizard);
                ManageFormTemplatesPage manageFormTemplatesPage = GetPage<ManageFormTemplatesPage>(wizard);

                advancedSettings.Visible = false;
                manageFormTemplatesPage.Visible = false;
            }
        }

        #endregion




        #region Client Event Wizard

        /// <summary>
        /// Adds the info path pages.
        /// </summary>
        /// <param name="pages">The pages.</param>
        /// <param name="clientEvent">The client event.</param>
        /// <param name="host">The host.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="isNewEvent">if set to <c>true</c> [is new event].</param>
        /// <param name="isNewActivity">if set to <c>true</c> [is new activity].</param>
        /// <param name="isPropertyWizard">if set to <c>true</c> [is property wizard].</param>
        /// <param name="InitializationArgs">The _initialization args.</param>
        public static void AddInfoPathClientEventPages(WizardPageCollection pages, InfoPathClientEvent clientEvent, IWizardHostService host, CredentialCache credentials,bool isNewEvent, bool isNewActivity, bool isPropertyWizard, InfoPathInitilzationArgs InitializationArgs)
        {
            // Non-null initialization arguments take a reduced page set: an action page built from
            // those arguments and an outcome page that is present but disabled.
            if (InitializationArgs != null)
            {
                InfoPathActionPropertyPage actionPage = new InfoPathActionPropertyPage(clientEvent, InitializationArgs);
                OutcomePropertyPage outcomePage = new OutcomePropertyPage(clientEvent);
                // The outcome page is turned off through Enabled, the WPF Visibility property and
                // the wizard's own Visible flag, so it is neither shown nor navigated to.
                outcomePage.Enabled = false;
                outcomePage.Visibility = System.Windows.Visibility.Hidden;
                outcomePage.Visible = false;
                               
                

                pages.Add(actionPage);
                pages.Add(outcomePage);

                // A destination page is added only if the activity needs one; that decision is
                // made by WizardHelper.
                WizardHelper.AddDestinationPageInWizardIfNeeded(clientEvent.Activity, pages);
            }
            else
            {
                // Without initialization arguments, the general, header and notification pages are
                // always added, in that order.
                pages.Add(new ClientEventGeneralPage(clientEvent, credentials, isNewEvent, isNewActivity));
                pages.Add(new EventHeaderPage(clientEvent.EventItem));
                pages.Add(new EventNotificationPage((Event)clientEvent, Resource.lblClientEventWizardHeader));

                // A property wizard stops after the three general pages; a full wizard also gets
                // action, outcome and destination pages.
                if (!isPropertyWizard)
                {
                    pages.Add(new ActionPropertyPage(clientEvent));
                    pages.Add(new OutcomePropertyPage(clientEvent));
                    WizardHelper.AddDestinationPageInWizardIfNeeded(clientEvent.Activity, pages);
                }
            }
        }

        /// <summary>
        /// Updates the save form settings.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="host">The host.</param>
        public static void UpdateSaveFormSettings(InfoPathClientEvent obj, IWizardHostService host)
        {
            // Continues only when the form is deployed to the SharePoint location and is not
            // browser-enabled; every other combination returns without changes.
            if ((obj.EventItem.FormTemplate.DeploymentLocation != FormTemplateLocations.SharePoint) ||
                (obj.EventItem.FormTemplate.DeploymentLocation == FormTemplateLocations.SharePoint &&
                obj.EventItem.FormTemplate.DeployBrowserEnable))
            {
                return;
            }
            // With no library title parts set yet, the save-form settings are copied without
            // asking.
            if (obj.EventItem.SaveFormDocumentLibraryTitle.Parts.Count < 1)
            {
                Common.UpdateSaveFormSettings(obj);
            }
            else
            {
                // When a library title already exists, the user must confirm with Yes before it is
                // overwritten; No keeps the existing settings.
                ModalWindowButtonTypes[] buttons = new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No };
                ModalWindowButtonTypes result = Common.ShowMessage(host.WindowHandle, ModalWindowIconTypes.Warning, Resource.warningUpdateSaveFormSettings, buttons);
                if (result == ModalWindowButtonTypes.Yes)
                {
                    Common.UpdateSaveFormSettings(obj);
                }
            }
        }

        /// <summary>
        /// Updates the save form settings.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public static void UpdateSaveFormSettings(InfoPathClientEvent obj)
        {
            // The save-form location is set from the deployment location, and the site URL and
            // library title fields get their own clones instead of sharing the deployment field
            // objects.
            obj.EventItem.SaveFormLocation = obj.EventItem.FormTemplate.DeploymentLocation;
            obj.EventItem.SaveFormSPSiteUrl = obj.EventItem.FormTemplate.DeploymentSPSiteUrl.Clone<K2Field>();
            obj.EventItem.SaveFormDocumentLibraryTitle = obj.EventItem.FormTemplate.DeploymentFormLibraryTitle.Clone<K2Field>();
        }

        #endregion




        #region IModalWindowHandleBinding

        /// <summary>
        /// Handles binding the WPF controls to the modal window.
        /// </summary>
        /// <param name="modalWindow">The modal window.</param>
        /// <param name="_pages">The _pages.</param>
        public static void IModalWindowHandleBinding(IModalWindow modalWindow, IWizardPage[] _pages)
        {
            // Every element is cast to WizardPage by the foreach, so all pages passed in must
            // derive from it.
            foreach (WizardPage page in _pages)
            {
                // The location page's four text boxes are parented to the modal window, which must
                // be a WPF Window because of the cast.
                if (page is FormTemplateLocationPage)
                {
                    (page as FormTemplateLocationPage).txtContentTypeName.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                    (page as FormTemplateLocationPage).txtFormLibraryTitle.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                    (page as FormTemplateLocationPage).txtPath.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                    (page as FormTemplateLocationPage).txtSPSiteUrl.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                }

                // The deployment page has no content type box, so only three of its text boxes are
                // parented.
                if (page is FormTemplateDeploymentPage)
                {
                    (page as FormTemplateDeploymentPage).txtFormLibraryTitle.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                    (page as FormTemplateDeploymentPage).txtPath.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                    (page as FormTemplateDeploymentPage).txtSPSiteUrl.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                }

                // On the SmartObject method page, only the server method box needs the parent
                // window.
                if (page is SmartObjectMethodSelectionPage)
                {
                    (page as SmartObjectMethodSelectionPage).txtSmartObjectServerMethod.ParentWindow = (Window)modalWindow.AvalonWindowObject;
                }
            }
        }

        #endregion




        #region Form Template Pages

        /// <summary>
        /// Formats the display text of a template's combo box entry; the entry's Tag always holds
        /// the template key, whatever text this returns.
        /// </summary>
        public delegate string formatFormTemplateEntryAction(FormTemplateItem item);
        /// <summary>
        /// Default formatter used by the shorter PopulateFormTemplates overloads; it shows the
        /// template's Name.
        /// </summary>
        private static readonly formatFormTemplateEntryAction justName = delegate(FormTemplateItem item) { return item.Name; };

        /// <summary>
        /// Gets the form template item pages.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="baseWizard">The base wizard.</param>
        public static IWizardPage[] GetFormTemplateItemPages(FormTemplateItem item, PropertyWizard baseWizard)
        {
            // The null check happens before the cursor changes, so a null wizard leaves the cursor
            // as it was.
            if (baseWizard == null)
            { throw new ArgumentNullException("baseWizard"); }

            // The wait cursor covers page construction, and finally resets it even if a page
            // constructor throws.
            baseWizard.Host.ChangeMouseCursorToWaiting();

            List<IWizardPage> pages = new List<IWizardPage>();
            FormTemplateLocationPage locationPage;

            try
            {
                // The location page is always built, even when it is left out of the list, because
                // the assignment below still needs it.
                locationPage = new FormTemplateLocationPage(item, baseWizard);

                // Templates stored in the Project location skip the location page, so the
                // deployment page comes first for them.
                if (item.Location != FormTemplateLocations.Project)
                { pages.Add(locationPage); }

                pages.Add(new FormTemplateDeploymentPage(item, baseWizard));

                // Only advanced mode adds the SmartObjects, task pane and open rules pages, in
                // that order.
                if (baseWizard.Host.CurrentWizard.WizardMode == WizardModes.Advanced)
                {
                    pages.Add(new FormTemplateSmartObjectsPage(item, baseWizard));
                    pages.Add(new FormTemplateTaskPanePage(item, baseWizard));
                    pages.Add(new FormTemplateOpenRulesPage(item, baseWizard));
                }
            }
            finally
            {
                baseWizard.Host.ResetMouseCursor();
            }

            // The location page is given the full page array, which includes itself only when it
            // was added above. The returned array is a separate copy with the same pages.
            locationPage.OtherMiniWizardPages = pages.ToArray();

            return pages.ToArray();
        }

        /// <summary>
        /// Toggles the info path client event pages.
        /// </summary>
        /// <param name="pages">The pages.</param>
        public static void ToggleFormTemplatePages(IWizardPage[] pages)
        {
            // Only the task pane page reacts to a toggle, and only when it is present. The lookup
            // matches the exact type.
            FormTemplateTaskPanePage taskPane = GetPage<FormTemplateTaskPanePage>(pages);
            if (taskPane != null)
            { taskPane.TogglePage(); }
        }

        /// <summary>
        /// Populates the form templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="control">The control.</param>
        /// <param name="permanentItems">The permanent items.</param>
        /// <param name="defaultItem">The default item.</param>
        /// <param name="containsNoFormTemplatesItem">if set to <c>true</c> [contains no form templates item].</param>
        public static void PopulateFormTemplates(FormTemplateCollection templates,
                                                 ComboBox control,
                                                 int permanentItems,
                                                 FormTemplateItem defaultItem,
                                                 bool containsNoFormTemplatesItem)
        { PopulateFormTemplates(templates, control, permanentItems, defaultItem, -1, containsNoFormTemplatesItem, justName, false); }

        /// <summary>
        /// Populates the form templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="control">The control.</param>
        /// <param name="permanentItems">The permanent items.</param>
        /// <param name="defaultItemIndex">Index of the default item.</param>
        /// <param name="containsNoFormTemplatesItem">if set to <c>true</c> [contains no form templates item].</param>
        public static void PopulateFormTemplates(FormTemplateCollection templates,
                                                 ComboBox control,
                                                 int permanentItems,
                                                 int defaultItemIndex,
                                                 bool containsNoFormTemplatesItem)
        { PopulateFormTemplates(templates, control, permanentItems, null, defaultItemIndex, containsNoFormTemplatesItem, justName, false); }

        /// <summary>
        /// Populates the form templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="control">The control.</param>
        /// <param name="permanentItems">The permanent items.</param>
        /// <param name="defaultItemIndex">Index of the default item.</param>
        /// <param name="containsNoFormTemplatesItem">if set to <c>true</c> [contains no form templates item].</param>
        /// <param name="action">The action.</param>
        public static void PopulateFormTemplates(FormTemplateCollection templates,
                                                 ComboBox control,
                                                 int permanentItems,
                                                 int defaultItemIndex,
                                                 bool containsNoFormTemplatesItem,
                                                 formatFormTemplateEntryAction action)
        { PopulateFormTemplates(templates, control, permanentItems, null, defaultItemIndex, containsNoFormTemplatesItem, action, false); }

        /// <summary>
        /// Populates the form templates.
        /// </summary>
        /// <param name="templates">The templates.</param>
        /// <param name="control">The control.</param>
        /// <param name="permanentItems">The permanent items.</param>
        /// <param name="defaultItemIndex">Index of the default item.</param>
        /// <param name="containsNoFormTemplatesItem">if set to <c>true</c> [contains no form templates item].</param>
        /// <param name="action">The action.</param>
        /// <param name="addItems">if set to <c>true</c> [add items].</param>
        public static void PopulateFormTemplates(FormTemplateCollection templates,
                                                 ComboBox control,
                                                 int permanentItems,
                                                 int defaultItemIndex,
                                                 bool containsNoFormTemplatesItem,
                                                 formatFormTemplateEntryAction action,
                                                 bool addItems)
        {PopulateFormTemplates(templates, control, permanentItems, null, defaultItemIndex, containsNoFormTemplatesItem, action, addItems);}

        /// <summary>
        /// All public PopulateFormTemplates overloads end here. A non-null defaultItem is selected
        /// by key, and otherwise a defaultItemIndex of zero or more is selected by position.
        /// </summary>
        private static void PopulateFormTemplates(FormTemplateCollection templates,
                                                  ComboBox control,
                                                  int permanentItems,
                                                  FormTemplateItem defaultItem,
                                                  int defaultItemIndex,
                                                  bool containsNoFormTemplatesItem,
                                                  formatFormTemplateEntryAction action,
                                                  bool addItems)
        {
            // Null templates or a null control returns silently and leaves the combo box
            // unchanged.
            if (templates == null || control == null)
            { return; }
          
            // addItems false trims the combo box back to its permanent leading items before new
            // entries are added; addItems true appends to what is already there.
            if(!addItems)
            { ClearComboBox(control, permanentItems); }

            // With no templates, the placeholder at index 0 is made visible if the box has one,
            // and index 0 is selected whether or not it does.
            if (templates.Count < 1)
            {
                if (containsNoFormTemplatesItem)
                {
                    ((ComboBoxItem)control.Items[0]).Visibility = Visibility.Visible;
                }
                control.SelectedIndex = 0;
                return;
            }
            else if (containsNoFormTemplatesItem)
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
            }


            List<FormTemplateItem> sortedFormTemplate = templates.SortedList;

            foreach (FormTemplateItem currentFormTemplate in sortedFormTemplate)
            {
                // Templates that fail IsValid get no entry, so the number of entries added can be
                // lower than templates.Count.
                if (currentFormTemplate.IsValid())
                {
                    // The Tag holds the template key, and the later default lookup compares
                    // against that key.
                    ComboBoxItem comboBoxItemToAdd = CreateComboBoxItem(action(currentFormTemplate), FormTemplateItem.GetKey(currentFormTemplate));
                    control.Items.Add(comboBoxItemToAdd);
                }
            }

            bool dontSelect = (defaultItem == null && defaultItemIndex < 0);
            if (dontSelect && templates.Count < 1)
            {
                control.SelectedIndex = 0;
                return;
            }

            // An explicit index is selected without checking it against the item count, and the
            // remaining fallbacks are skipped.
            bool selectIndex = (defaultItem == null && defaultItemIndex > -1);
            if (selectIndex)
            {
                control.SelectedIndex = defaultItemIndex;
                return;
            }

            // A default item that is in the collection is selected by its key, ignoring case. If
            // it was skipped as invalid, no entry matches and the code falls through to the
            // first-entry fallback.
            if (templates.Contains(defaultItem))
            {
                ComboBoxItem comboBoxItem = GetDefaultItem(control, defaultItem.Key);
                if (comboBoxItem != null)
                {
                    control.SelectedItem = comboBoxItem;
                    return;
                }
            }

            // The fallback selects the first entry after the permanent items. For example, with
            // permanentItems 1 and valid templates B and A, the box holds placeholder, A, B, and
            // index 1 (A) is selected. If no template was valid, nothing is selected here.
            if (control.Items.Count > permanentItems)
            {
                control.SelectedIndex = permanentItems;
                return;
            }
        }

        /// <summary>
        /// Fills a view combo box that keeps a placeholder at index 0. It needs an item whose XSN
        /// is open, or mustInitFormTemplate set to open it.
        /// </summary>
        public static void PopulateViews(FormTemplateItem item,
                                         ComboBox control,
                                         string defaultItem,
                                         bool mustInitFormTemplate)
        {
            if (control == null)
            { return; }

            ViewCollection views = null;            

            if (item != null)
            {
                // A null item leaves views null, which takes the empty branch below, so item is
                // not dereferenced further.
                views = GetViews(item, mustInitFormTemplate);
            }

            if (views == null || views.Count <= 0)
            {
                // No views, or an XSN that is not open, reduces the box to the placeholder, shows
                // it and selects it.
                Common.ClearComboBox(control, 1);
                ((ComboBoxItem)control.Items[0]).Visibility = Visibility.Visible;
                // UpdateLayout runs before selecting so the changed item visibility takes effect.
                control.UpdateLayout();
                
                control.SelectedIndex = 0;
                return;
            }

            // With views present, the placeholder stays at index 0 but is collapsed.
            Common.ClearComboBox(control, 1);
            ((ComboBoxItem)control.Items[0]).Visibility = Visibility.Collapsed;

            foreach (View view in views.SortedByName)
            {
                // Views are added as plain strings sorted by name, not as ComboBoxItem, so
                // GetDefaultItem cannot find them and selection is made through Text instead.
                control.Items.Add((string)view.Name);
            }
            control.UpdateLayout();


            // A defaultItem found in the views wins, then the template's own DefaultView, and
            // otherwise index 1, which is the first view in name order.
            if (views.Contains(defaultItem))
            {
                control.Text = defaultItem;
                return;
            }

            if (!string.IsNullOrEmpty(item.DefaultView))
            {
                control.Text = item.DefaultView;
                return;
            }

            control.SelectedIndex = 1;
        }

        /// <summary>
        /// Returns the item's views, or null when the XSN is not open and opening it was not
        /// requested.
        /// </summary>
        private static ViewCollection GetViews(FormTemplateItem item, bool mustInitializeFormTemplate)
        {
            if (item == null)
            { return null; }

            if (item.HasOpenXsn == false)
            {
                if (mustInitializeFormTemplate)
                {
                    // MustUpdate is cleared before the XSN is opened.
                    item.MustUpdate = false;
                    item.InitializeXsn(true);
                }
                else
                {
                    return null;
                }
            }

            return item.Xsn.Views;
        }

        
        /// <summary>
        /// Returns the combo box to its empty state: only the placeholder is kept, it is shown, and
        /// it is selected. Index 0 must be a ComboBoxItem.
        /// </summary>
        public static void ResetViews(ComboBox control)
        {
            if (control == null)
            { return; }

            ClearComboBox(control, 1);
            ComboBoxItem defaultItem = control.Items[0] as ComboBoxItem;
            defaultItem.Visibility = Visibility.Visible;
            control.SelectedIndex = 0;
        }

        /// <summary>
        /// Deletes the XML fields.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="updated">The updated.</param>
        public static void DeleteXmlFields(FormTemplateCollection original, FormTemplateCollection updated)
        {
            
            // Each template in original whose key is missing from updated has its XML field
            // deleted from the process of the original collection's parent. Templates in both
            // collections are left alone.
            foreach (FormTemplateItem item in original)
            {
                if (!updated.Contains(item.Key))
                {
                    item.DeleteXmlField(original.Parent.Process);  
                }
            }           
           
        }

        /// <summary>
        /// Adds the XML fields.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="updated">The updated.</param>
        public static void AddXmlFields(FormTemplateCollection original, FormTemplateCollection updated)
        {
            // The reverse of DeleteXmlFields: each template new in updated gets an XML field added
            // to original's parent process. Together the two methods bring the process fields in
            // line with the updated collection.
            foreach (FormTemplateItem currentFormTemplate in updated)
            {
                if (!original.Contains(currentFormTemplate.Key))
                {
                    currentFormTemplate.AddXmlField(original.Parent.Process, true);
                }
            }
        }

        #endregion




        #region SmartObject-related Pages

        /// <summary>
        /// Toggles the SO method pages.
        /// </summary>
        /// <param name="pages">The pages.</param>
        public static void ToggleSOMethodPages(IWizardPage[] pages)
        {
        }

        /// <summary>
        /// Populates the categories.
        /// </summary>
        /// <param name="categories">The categories.</param>
        /// <param name="control">The control.</param>
        /// <param name="defaultItemName">Name of the default item.</param>
        public static void PopulateCategories(DataRowCollection categories,
                                              ComboBox control,
                                              string defaultItemName)
        {
            // Unlike the other Populate* methods, this one leaves the placeholder's visibility as
            // it is.
            if (control == null)
            { return; }

            ClearComboBox(control, 1);

            // No categories leaves only the placeholder, which is then selected.
            if (categories == null || categories.Count < 1)
            {
                control.SelectedIndex = 0;
                return;
            }

            foreach (DataRow category in categories)
            {
                // Each row must have DisplayName and Name columns: DisplayName is shown and Name
                // becomes the Tag used to find the default.
                ComboBoxItem comboBoxItemToAdd = CreateComboBoxItem(category["DisplayName"].ToString(), category["Name"].ToString());
                control.Items.Add(comboBoxItemToAdd);
            }

            // A category whose Name matches defaultItemName, ignoring case, is selected; otherwise
            // the placeholder at index 0 is, and no real category is picked.
            ComboBoxItem comboBoxItem = GetDefaultItem(control, defaultItemName);
            if (comboBoxItem != null)
            {
                control.SelectedItem = comboBoxItem;
                return;
            }

            control.SelectedIndex = 0;
        }

        /// <summary>
        /// Populates the smart objects.
        /// </summary>
        /// <param name="smartObjects">The smart objects.</param>
        /// <param name="control">The control.</param>
        /// <param name="defaultItemGuid">The default item GUID.</param>        
        /// <param name="defaultItemName">Name of the default item.</param>
        public static void PopulateSmartObjects(List<SO.SmartObjectInfo> smartObjects,
                                                ComboBox control,
                                                string defaultItemGuid,
                                                string defaultItemName)
        {
            // The placeholder is collapsed when SmartObjects exist, and shown and selected when
            // the list is null or empty.
            if (control == null)
            { return; }

            ClearComboBox(control, 1);

            if (smartObjects != null && smartObjects.Count > 0)
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Visible;
                control.SelectedIndex = 0;
                return;
            }

            foreach (SO.SmartObjectInfo object_soi in smartObjects)
            {                
                // The Tag joins the GUID and name, so a default must match both. For example, a
                // GUID "1234" and name "Order" give "1234|Order". An object with an empty name
                // makes CreateSOTag throw and stops the filling.
                ComboBoxItem comboBoxItemToAdd = CreateComboBoxItem(object_soi.Metadata.DisplayName,
                                                                    CreateSOTag(object_soi.Guid.ToString(),
                                                                    object_soi.Name));
                control.Items.Add(comboBoxItemToAdd);
            }

            // A default is looked up only when both its GUID and name are given; otherwise, or
            // when nothing matches, the first SmartObject at index 1 is selected.
            ComboBoxItem comboBoxItem = GetSODefaultItem(control, defaultItemGuid, defaultItemName);
            if (comboBoxItem != null)
            {
                control.SelectedItem = comboBoxItem;
                return;
            }

            if (control.Items.Count > 1)
            {
                control.SelectedIndex = 1;
                return;
            }
        }

        /// <summary>
        /// Populates the SO methods.
        /// </summary>
        /// <param name="methods">The methods.</param>
        /// <param name="control">The control.</param>
        /// <param name="defaultItemName">Name of the default item.</param>
        public static void PopulateSOMethods(List<SmartListMethod> methods,
                                             ComboBox control,
                                             string defaultItemName)
        {
            // Same flow as PopulateSmartObjects, but the Tag is the method Name alone, so the
            // default is matched by name.
            if (control == null)
            { return; }

            ClearComboBox(control, 1);

            if (methods != null && methods.Count > 0)
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Visible;
                control.SelectedIndex = 0;
                return;
            }

            foreach (SmartListMethod method in methods)
            {
                // The method's display name is shown, and its Name is stored as the Tag for the
                // default lookup.
                ComboBoxItem comboBoxItemToAdd = CreateComboBoxItem(method.Metadata.DisplayName, method.Name);
                control.Items.Add(comboBoxItemToAdd);
            }

            ComboBoxItem comboBoxItem = GetDefaultItem(control, defaultItemName);
            if (comboBoxItem != null)
            {
                control.SelectedItem = comboBoxItem;
                return;
            }

            // Without a matching default, the first method at index 1 is selected; the count check
            // guards against an empty list.
            if (control.Items.Count > 1)
            {
                control.SelectedIndex = 1;
                return;
            }
        }

        /// <summary>
        /// Same as the SmartListMethod overload, but for SmartMethod lists; changes to the
        /// selection rules should be made in both.
        /// </summary>
        public static void PopulateSOMethods(List<SmartMethod> methods,
                                            ComboBox control,
                                            string defaultItemName)
        {
            if (control == null)
            { return; }

            ClearComboBox(control, 1);

            if (methods != null && methods.Count > 0)
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                ((ComboBoxItem)control.Items[0]).Visibility = System.Windows.Visibility.Visible;
                control.SelectedIndex = 0;
                return;
            }

            foreach (SmartMethod method in methods)
            {
                // The method's display name is shown, and its Name is stored as the Tag.
                ComboBoxItem comboBoxItemToAdd = CreateComboBoxItem(method.Metadata.DisplayName, method.Name);
                control.Items.Add(comboBoxItemToAdd);
            }

            // The default is matched against method names, ignoring case; without a match, index 1
            // is selected.
            ComboBoxItem comboBoxItem = GetDefaultItem(control, defaultItemName);
            if (comboBoxItem != null)
            {
                control.SelectedItem = comboBoxItem;
                return;
            }

            if (control.Items.Count > 1)
            {
                control.SelectedIndex = 1;
                return;
            }
        }

        /// <summary>
        /// Creates the combo box item.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        private static ComboBoxItem CreateComboBoxItem(string content, string tag)
        {
            // The Tag is the lookup key and Content is the shown text, so the two can differ.
            ComboBoxItem anItem = new ComboBoxItem();
            anItem.Tag = tag;
            anItem.Content = content;

            return anItem;
        }

        /// <summary>
        /// Creates the SO tag.
        /// </summary>
        /// <param name="guid">The GUID.</param>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <returns></returns>
        private static string CreateSOTag(string guid, string smartObjectName)
        {
            // Both parts are required; an empty GUID or name throws instead of producing a tag
            // like "|name".
            if (string.IsNullOrEmpty(guid))
            { throw new ArgumentNullException("guid"); }

            if (string.IsNullOrEmpty(smartObjectName))
            { throw new ArgumentNullException("smartObjectName"); }

            // The "guid|name" layout must match what GetSODefaultItem rebuilds, or saved defaults
            // are never found.
            return string.Format("{0}|{1}", guid, smartObjectName);
        }

        /// <summary>
        /// Gets the SO default item.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        private static ComboBoxItem GetSODefaultItem(ComboBox control, string guid, string name)
        {
            // Returns null instead of throwing when either part is missing, so callers fall back
            // to their own default selection.
            if (control == null)
            { throw new ArgumentNullException("control"); }

            if(String.IsNullOrEmpty(guid))
            {
                return null;
            }

            if(String.IsNullOrEmpty(name))
            {
                return null;
            }

            // The search tag is rebuilt in the same "guid|name" form that PopulateSmartObjects
            // stored.
            string tag = CreateSOTag(guid, name);

            return GetDefaultItem(control, tag);
        }

        /// <summary>
        /// Gets the default item.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="tag">The tag.</param>
        /// <returns></returns>
        public static ComboBoxItem GetDefaultItem(ComboBox control, string tag)
        {
            // A null control throws, while an empty tag just means no default and returns null.
            if (control == null)
            { throw new ArgumentNullException("control"); }

            if (string.IsNullOrEmpty(tag))
            { return null; }

            // Items that are not ComboBoxItem, such as the plain strings PopulateViews adds, are
            // skipped.
            foreach (object item in control.Items)
            {
                if (item is ComboBoxItem)
                {
                    // The comparison ignores case, and the first matching item in list order is
                    // returned, so duplicate tags resolve to the earliest entry.
                    if ((item as ComboBoxItem).Tag != null && string.Compare((item as ComboBoxItem).Tag.ToString(), tag, true) == 0)
                    {
                        return item as ComboBoxItem;
                    }
                }
            }

            return null;
        }

        #endregion



        #region Advanced Settings

        /// <summary>
        /// Gets the advanced settings.
        /// </summary>
        /// <param name="processSettings">The process settings.</param>
        /// <returns></returns>
        public static Dictionary<Type, K2Field> GetAdvancedSettings(InfoPathProcessPropertyWizardDefinition processSettings)
        {
            // The settings are keyed by field type, one entry each for the server field and the
            // web service field; Add would throw on a repeated type key.
            Dictionary<Type, K2Field> advancedSettings = new Dictionary<Type, K2Field>();
            advancedSettings.Add(typeof(WorkflowServerField), processSettings.K2Server);
            advancedSettings.Add(typeof(SourceCode.Workflow.Design.EnvironmentSettings.WebServiceField), processSettings.InfoPathWebServiceSiteUrl);
            return advancedSettings;
        }

        #endregion



        #region UI Behaviours

        /// <summary>
        /// Clears the combo box.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="leaveFirstNumberOfItems">The leave first number of items.</param>
        /// <remarks>
        /// Sometimes in a combo box, the first item is supposed to be stationary. 
        /// With this method, I created a way to leave the first numbers of items in a combobox.
        /// </remarks>
        public static void ClearComboBox(ComboBox control, int leaveFirstNumberOfItems)
        {
            // Nothing happens when the box already has no more items than are to be kept. For
            // example, 5 items with 1 kept removes indexes 4, 3, 2 and 1 and leaves the
            // placeholder.
            if (control != null && control.Items != null && control.Items.Count > leaveFirstNumberOfItems)
            {
                // Keeping zero items clears the whole list in one call.
                if (leaveFirstNumberOfItems == 0)
                {
                    control.Items.Clear();
                }
                else
                {
                    // Items are removed from the end, so the indexes of the items kept never shift
                    // during the loop.
                    while (control.Items.Count > leaveFirstNumberOfItems)
                    {
                        control.Items.RemoveAt(control.Items.Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Customizes the wizard headers.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="type">The type.</param>
        public static void CustomizeWizardHeaders(Label header, WizardTypes type)
        {
            // Only Process and Client set a header; Server and any other type leave the label's
            // content unchanged.
            if (header == null)
            { throw new ArgumentNullException("header"); }

            switch (type)
            {
                case WizardTypes.Process:
                    header.Content = Resource.lblProcessSettingsWizardHeader;
                    break;
                case WizardTypes.Client:
                    header.Content = Resource.lblClientEventWizardHeader;
                    break;
                case WizardTypes.Server:
                default:
                    break;
            }
        }        

        #endregion




        #region SharePoint

        /// <summary>
        /// Gets the document library types.
        /// </summary>
        /// <returns></returns>
        internal static K2SPListTemplateType[] GetDocumentLibraryTypes()
        {
            // A new two-element array, document library then XML form library, is built on every
            // call, so callers may change it without affecting each other.
            List<K2SPListTemplateType> documentLibraryTypes = new List<K2SPListTemplateType>();
            documentLibraryTypes.Add(K2SPListTemplateType.DocumentLibrary);
            documentLibraryTypes.Add(K2SPListTemplateType.XmlFormLibrary);
            return documentLibraryTypes.ToArray();
        }

        #endregion




        #region Wizard Pages

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="wizard">The wizard.</param>
        /// <returns></returns>
        public static T GetPage<T>(IPropertyWizard wizard) where T : class, IWizardPage
        {
            // Finds the first page whose runtime type is exactly T; a subclass of T does not
            // match. Returns null when no page matches.
            int index = Common.GetPageIndex<T>(wizard.Pages);
            if (index < 0)
            { return default(T); }

            return (T)wizard.Pages.GetValue(index);
        }

        /// <summary>
        /// Gets the page.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pages">The pages.</param>
        /// <returns></returns>
        public static T GetPage<T>(IWizardPage[] pages) where T : class, IWizardPage
        {
            // Array overload with the same exact-type rule; it returns null when no page matches.
            int index = GetPageIndex<T>(pages);
            if (index < 0)
            { return default(T); }

            return (T)pages.GetValue(index);
        }

        /// <summary>
        /// Gets the index of the page.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pages">The pages.</param>
        /// <returns></returns>
        public static int GetPageIndex<T>(IWizardPage[] pages) where T : class, IWizardPage
        {
            // -1 signals no match, which both GetPage overloads turn into null.
            int index = -1;
            for (int i = 0; i < pages.Length; i++)
            {
                // The check compares GetType() to typeof(T) exactly, rather than using "is", so
                // derived page types are not matched.
                if (pages.GetValue(i).GetType() == typeof(T))
                {
                    index = i;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Determines whether [has valid pages] [the specified host].
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>
        /// 	<c>true</c> if [has valid pages] [the specified host]; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasValidPages(IWizardHostService host)
        {
            // Validates every page of the current wizard and reports whether they all passed.
            if (host == null)
            { throw new ArgumentNullException("host"); }

            IWizardPage incorrectWizardPage = null;

            foreach (IWizardPage currentWizardPage in host.CurrentWizard.Pages)
            {
                // The advanced settings page is validated even when it is hidden. On failure the
                // wizard is switched to advanced mode, which needs the current wizard to be a
                // PropertyWizard.
                if (currentWizardPage is AdvancedSettingsPage)
                {
                    bool advValidated = currentWizardPage.Validate();
                    //set the wizard mode correctly
                    if (!advValidated)
                    {
                        ((PropertyWizard)host.CurrentWizard).SetWizardMode(WizardModes.Advanced);
                    }
                }

                // Only visible pages count toward the result, so the advanced page counts only
                // when it is visible, and it is then validated a second time.
                if (currentWizardPage.Visible == true)
                {
                    bool validated = currentWizardPage.Validate();
                    if (validated == false)
                    {
                        // Only the first failing page is remembered, but the loop keeps going so
                        // that every visible page runs its Validate.
                        if (incorrectWizardPage == null)
                        {
                            incorrectWizardPage = currentWizardPage;
                            //Do not return because we want all the incorrect ones marked - so that the use can see his mistakes.
                        }
                    }
                }
            }

            if (incorrectWizardPage != null)
            {
                // The wizard moves to the first page that failed, in page order.
                host.CurrentWizard.CurrentPage = incorrectWizardPage;
            }

            // True only when no visible page failed validation.
            return incorrectWizardPage == null;
        }

        #endregion




        #region Helper Methods

        /// <summary>
        /// Check whether the user actually clicked on a proper item header.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns>
        /// 	<c>true</c> if [clicked item] [the specified e]; otherwise, <c>false</c>.
        /// </returns>
        public static bool ClickedItem(MouseButtonEventArgs e)
        {
            // After grouping, the result is true when the target is a Border whose Child is a
            // GridViewRowPresenter, or any TextBlock. A TextBlock inside a row presenter already
            // counts through the final TextBlock test.
            bool isValid = (
                (e.Device != null && e.Device.Target != null &&
               (
                   ((e.Device.Target is TextBlock) && (((TextBlock)e.Device.Target).Parent is System.Windows.Controls.GridViewRowPresenter)) ||
                   ((e.Device.Target is System.Windows.Controls.Border) && ((System.Windows.Controls.Border)e.Device.Target).Child is System.Windows.Controls.GridViewRowPresenter)
               )) || (e.Device.Target is TextBlock)
                );

            return isValid;
        }

        /// <summary>
        /// Gets the index of the item.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="data">The data.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns></returns>
        public static int GetItemIndex(String value, DataSet data, String tableName, int columnIndex)
        {
            // Returns the position of the first row whose cell at columnIndex equals value, 0 when
            // no row matches, and -1 when value or tableName is missing or the table is absent or
            // empty.
            if (value == null || string.IsNullOrEmpty(tableName))
            {
                return -1;
            }
            else if (data != null && data.Tables.Contains(tableName) && data.Tables[tableName].Rows.Count > 0)
            {
                int currentRowIndex = 0;
                
                foreach (DataRow dr in data.Tables[tableName].Rows)
                {                    
                    // The match uses the cell object's Equals, so only string cells can equal the
                    // string value. For example, rows "A", "B", "C" and value "B" give 1, and
                    // value "Z" gives 0.
                    if (dr[columnIndex].Equals(value))
                    {
                        //if there is a match then we are done!
                        return currentRowIndex;
                    }
                    currentRowIndex++;
                }
                //we didn't match anything so we just pick the first one
                return 0;
            }
            return -1;
        }



        /// <summary>
        /// Gets the selected data set item.
        /// </summary>
        /// <param name="selectedItem">The selected item.</param>
        /// <param name="data">The data.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <returns></returns>
        public static object GetSelectedDataSetItem(object selectedItem, DataSet data, int columnIndex)
        {
            // Anything other than a DataRowView gives an empty string. A DBNull cell is not null,
            // so DBNull.Value is returned as it is.
            if (selectedItem == null || !(selectedItem is DataRowView) || (selectedItem as DataRowView).Row[columnIndex] == null)
            {
                return string.Empty;
            }
            return ((DataRowView)selectedItem).Row[columnIndex];
        }

        #endregion
    }
}
