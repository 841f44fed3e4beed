using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Configuration;
using System.Drawing.Imaging;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Shared helpers for the association wizard
    /// </summary>
    public static class Common
    {
        #region Fields

        private static readonly string _localizationResourcesBaseName = @"SourceCode.Workflow.Wizards.Associations.Resources.Resources";
        #endregion

        #region Public Static Properties
        ///<summary>
        /// Resources file
        ///</summary>
        public static string LocalizationResourcesBaseName
        {
            get { return _localizationResourcesBaseName; }
        }

		/// <summary>
		/// Returns true only when every visible page validates; otherwise moves the wizard to the
		/// first visible page that failed and returns false. Throws when host is null.
		/// </summary>
		public static bool HasValidPages(IWizardHostService host)
		{
			//Check that all of the pages pass validation.
			if (host == null)
				throw new ArgumentNullException("host");

			// Stays null until a visible page fails, so only the earliest failing page in page
			// order is remembered.
			IWizardPage firstInvalidPage = null;

			//check each page to make sure they are valid
			foreach (IWizardPage p in host.CurrentWizard.Pages)
            {
                // Reset for each page, so a failure on one page never carries over to the next.
                bool valid = false;

                // special case:  AdvancedSettingsPage doesn't check 
                // Visible(will return true only be the first time)
                // in order to validate its values
                if (p as AdvancedSettingsPage != null)
                {
                    // An AdvancedSettingsPage is always validated, whether or not it is visible,
                    // and a failure switches the wizard into error mode. The cast assumes the
                    // current wizard is a PropertyWizard; any other wizard type makes this line
                    // throw.
                    valid = p.Validate();

                    if (!valid)
                        ((host.CurrentWizard as PropertyWizard)).SetWizardMode(WizardModes.Error);

                }
                
                // A visible AdvancedSettingsPage is validated a second time here; only this check
                // can make it the page the wizard jumps to.
                if (p.Visible)
				{
                    valid = p.Validate();

                    // Later failures are ignored, so the user lands on the earliest problem rather
                    // than the last one.
                    if (!valid && firstInvalidPage == null)
                        firstInvalidPage = p;
				}
			}

            if (firstInvalidPage != null)
                host.CurrentWizard.CurrentPage = firstInvalidPage;

            return firstInvalidPage == null;
		}


        #endregion

        #region Public Static Methods

        /// <summary>
        /// Customize the wizard background image
        /// </summary>
        /// <param name="page"></param>
        public static void CustomizeWizardBackgroundImage(WizardPage page)
        {
            if (page == null)
                throw new ArgumentNullException("page");
            
            // The embedded GIF is converted into a WPF bitmap so it can back an ImageBrush; each
            // call builds a new brush.
            page.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SmarObjectAssociationWizardImage, ImageFormat.Gif));
        }

        /// <summary>
        /// Gets an image from a bitmap
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
        {
            System.Windows.Controls.Image retVal = new System.Windows.Controls.Image();
            // Converts the Windows Forms bitmap through PNG so it can be the Source of a WPF Image
            // control.
            retVal.Source = CommonMethods.CreateBitmapFromSource(image, ImageFormat.Png);

            return retVal;
        }

        /// <summary>
        /// Initialize WizardPage with Resource strings
        /// </summary>
        /// <param name="page"></param>
        public static void InitializeResources(WizardPage page)
        {
            // The ResManager is disposed as soon as the page's strings are applied, so it never
            // outlives this call.
            using (ResManager resources = new ResManager(LocalizationResourcesBaseName))
            {
                resources.InitializeResources(page);
            }

        }

        /// <summary>
        /// Initialize Canvas with Resource strings
        /// </summary>
        /// <param name="canvas"></param>
        public static void InitializeResources(System.Windows.Controls.Canvas canvas)
        {
            using (ResManager resources = new ResManager(LocalizationResourcesBaseName))
            {
                resources.InitializeResources(canvas);
            }
        }

        /// <summary>
        /// Attach ResourceManager and show Modal Window
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, string message)
        {
            // Shorthand for a message with only an OK button; the caption is chosen by the
            // overload below.
            return ShowMessage(parent, icon, message, new ModalWindowButtonTypes[1] { ModalWindowButtonTypes.Ok });
        }

        /// <summary>
        /// Shows the modal message window.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, string message, ModalWindowButtonTypes[] buttons)
        {
            // The caption comes only from the icon type, so the caller supplies only the message
            // body.
            string caption = string.Empty;
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    {
                        caption = Resources.Resources.labelMessageTitleError;
                        break;
                    }
                case ModalWindowIconTypes.Information:
                    {
                        caption = Resources.Resources.labelMessageTitleInformation;
                        break;
                    }
                case ModalWindowIconTypes.Question:
                    {
                        caption = Resources.Resources.labelMessageTitleQuestion;
                        break;
                    }
                case ModalWindowIconTypes.Warning:
                    {
                        caption = Resources.Resources.labelMessageTitleWarning;
                        break;
                    }
                // Icon values without their own case share the None caption, so an unknown value
                // still gets a title.
                default:
                case ModalWindowIconTypes.None:
                    {
                        caption = Resources.Resources.labelMessageTitleNone;
                        break;
                    }
            }

            return SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(parent, icon, caption, message, buttons);
        }

        /// <summary>
        /// Attach ResourceManager and show Modal Window
        /// </summary>
        /// <param name="parentWindowHandle">The parent window handle.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message)
        {
            // Same OK-only shorthand as the Window overload, for callers that have only a native
            // window handle.
            return ShowMessage(parentWindowHandle, icon, message, new ModalWindowButtonTypes[1] { ModalWindowButtonTypes.Ok });
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="parentWindowHandle">The parent window handle.</param>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message, ModalWindowButtonTypes[] buttons)
        {
            // This caption mapping must stay in step with the Window overload, so both kinds of
            // caller see the same titles.
            string caption = string.Empty;
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    {
                        caption = Resources.Resources.labelMessageTitleError;
                        break;
                    }
                case ModalWindowIconTypes.Information:
                    {
                        caption = Resources.Resources.labelMessageTitleInformation;
                        break;
                    }
                case ModalWindowIconTypes.Question:
                    {
                        caption = Resources.Resources.labelMessageTitleQuestion;
                        break;
                    }
                case ModalWindowIconTypes.Warning:
                    {
                        caption = Resources.Resources.labelMessageTitleWarning;
                        break;
                    }
                default:
                case ModalWindowIconTypes.None:
                    {
                        caption = Resources.Resources.labelMessageTitleNone;
                        break;
                    }
            }

            return SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, icon, caption, message, buttons);
        }

        /// <summary>
        /// Opens the smart object association wizard.
        /// </summary>
        /// <param name="process">The process.</param>
        /// <param name="parentWindowHandle">The parent window handle.</param>
        /// <param name="association">The association.</param>
        public static void ShowAssociationsWizard(Process process, IntPtr parentWindowHandle, Association association)
        {
            try
            {
                // A process with no data fields has nothing to link, so the user is warned and the
                // wizard is never created.
                if (process.DataFields.Count <= 0)
                {
                    ShowMessage(parentWindowHandle, ModalWindowIconTypes.Warning, Resources.Resources.errorNoProcessDataFields);
                    return;
                }

                //Retrieve the wizard
                IWizard associationWizard = ConfigurationManager.CreateInstance(ConfigurationManager.Wizards["614898E4-7F97-47C4-8834-C84518F27626"]);

                //If this is a modify, the name needs to be set first 
                if (association != null)
                {
                    // The "as" cast gives null if the definition is another type, and then the
                    // next line throws.
                    AssociationsWizardDefinition associationDefinition = associationWizard.Definition as SourceCode.Workflow.Design.Associations.AssociationsWizardDefinition;
                    // The alias is set before the wizard runs, so the duplicate-name check can
                    // treat the association's own current name as allowed.
                    associationDefinition.ModifyAssociationName = association.AliasName; //used for the detect duplicate logic
                }

                //Initialize the wizard
                WizardInitializeArgs wizardInitArgs = new WizardInitializeArgs(process, false, 0);

                //Retrieve the wizard service and run the wizard
                IWizardService service = process.GetService(typeof(IWizardService)) as IWizardService;
                // If the process offers no IWizardService, the method returns quietly and no
                // wizard is shown.
                if (service != null)
                    service.RunWizard(parentWindowHandle, (IPropertyWizard)associationWizard, wizardInitArgs, (IServiceProvider)process, false, null);
            }
            catch
            {
                // Rethrowing keeps the original stack trace, so exceptions reach the caller
                // unchanged.
                throw;
            }
        }

        #endregion
    }
}
