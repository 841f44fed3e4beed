/*
 * Shared helpers for the SmartObject references wizard. They check all wizard pages before
 * finishing, set page backgrounds and images from embedded bitmaps, and load localized strings
 * into pages and canvases from one resource base name. They also show modal messages whose title
 * follows the icon type, and find a process dependency by name. The wizard calls HasValidPages
 * from its finish step, FindDependency during initialization to locate the reference being edited,
 * and ShowMessage to report errors.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;


using SourceCode.Workflow.Wizards.References.Resources;
using SourceCode.Workflow.Wizards.References;
#region Other
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.VisualDesigners.WizardHost.ProcessValidation;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Wizards.References.SmartObject.Resources;
using SourceCode.SmartObjects.Client;
#endregion Other

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    public static class Common
    {
        /// <summary>
        /// Resource base name that both InitializeResources overloads pass to a new ResManager.
        /// </summary>
        private const string _cLocalizationResourcesBaseName = "SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources";

        public static string LocalizationResourcesBaseName
        {
            get { return _cLocalizationResourcesBaseName; }
        }

        /// <summary>
        /// Validates the wizard's pages and moves the wizard to the first visible page that fails.
        /// Returns true only when no visible page fails, and throws ArgumentNullException for a
        /// null host.
        /// </summary>
        public static bool HasValidPages(IWizardHostService host)
        {
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }

            // Keeps only the first failing visible page, so the user is sent to the earliest error
            // in page order rather than the last.
            IWizardPage invalidPage = null;
            foreach (IWizardPage page in host.CurrentWizard.Pages)
            {
                bool isValid = true;

                // The advanced settings page is validated even when hidden, and a failure switches
                // the wizard to windowed mode. A hidden failure does not set invalidPage, so it
                // does not change the return value.
                if (page is SourceCode.Workflow.Wizards.AdvancedSettings.AdvancedSettingsPage)
                {
                    isValid = page.Validate();
                    if (isValid == false)
                    {
                        (host.CurrentWizard as SourceCode.Workflow.WizardFramework.PropertyWizard).SetWizardMode(WizardModes.Windowed);
                    }
                }

                // Only visible pages count toward the result; a visible advanced settings page is
                // validated a second time here.
                if (page.Visible)
                {
                    isValid = page.Validate();
                    if (isValid == false && invalidPage == null)
                    {
                        invalidPage = page;
                    }
                }
            }

            if (invalidPage != null)
            {
                // Setting CurrentPage navigates the wizard so the user sees the page that failed.
                host.CurrentWizard.CurrentPage = invalidPage;
            }

            return invalidPage == null;
        }

        /// <summary>
        /// Main Wizard background
        /// </summary>
        public static void CustomizeWizardBackgroundImage(SourceCode.Workflow.WizardFramework.WizardPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            // Decodes the embedded wizard image as GIF and paints it as the page background; a
            // null page throws ArgumentNullException first.
            page.Background = new ImageBrush(CommonMethods.CreateBitmapFromSource(SourceCode.Workflow.Wizards.Resources.SmartObjectMethodRefWizardImage, System.Drawing.Imaging.ImageFormat.Gif));
        }

        /// <summary>
        /// General Image from bitmap 
        /// </summary>
        public static Image GetImage(System.Drawing.Bitmap image)
        {
            // Wraps the bitmap in a new WPF Image, converting it through PNG; each call returns a
            // separate control.
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);

            return img;
        }

        /// <summary>
        /// Intializes the localized resources in the page.
        /// </summary>
        /// <param name="page"></param>
        public static void InitializeResources(SourceCode.Workflow.WizardFramework.WizardPage page)
        {
            // A new ResManager is built on every call, and it fills the page's localized text from
            // the shared base name.
            ResManager manager = new ResManager(LocalizationResourcesBaseName);
            manager.InitializeResources(page);
        }

        /// <summary>
        /// Intializes the localized resources in the canvas.
        /// </summary>
        /// <param name="canvas"></param>
        public static void InitializeResources(Canvas canvas)
        {
            ResManager manager = new ResManager(LocalizationResourcesBaseName);
            manager.InitializeResources(canvas);
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, String message)
        {
            // Convenience overload that shows a single OK button.
            return ShowMessage(parent, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, String message, ModalWindowButtonTypes[] buttons)
        {
            String title = String.Empty;
            // The title follows the icon: for example, Warning gives the warning title, while None
            // and any other value fall back to the None title.
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleError;
                    break;
                case ModalWindowIconTypes.Information:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleInformation;
                    break;
                case ModalWindowIconTypes.Question:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleQuestion;
                    break;
                case ModalWindowIconTypes.Warning:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleWarning;
                    break;
                case ModalWindowIconTypes.None:
                default:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleNone;
                    break;
            }

            // Passes back the ModalWindowButtonTypes value returned by ModalWindow.ShowMessage.
            return SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(parent, icon, title, message, buttons);
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, String message)
        {
            // Handle-based overload for callers that only have a native window handle, such as
            // host.WindowHandle or IntPtr.Zero.
            return ShowMessage(parentWindowHandle, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
        }

        /// <summary>
        /// Shows the message.
        /// </summary>
        /// <param name="icon">The icon.</param>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <returns></returns>
        public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, String message, ModalWindowButtonTypes[] buttons)
        {
            String title = String.Empty;
            // Same icon-to-title mapping as the Window overload; a change to one switch should be
            // made in both.
            switch (icon)
            {
                case ModalWindowIconTypes.Error:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleError;
                    break;
                case ModalWindowIconTypes.Information:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleInformation;
                    break;
                case ModalWindowIconTypes.Question:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleQuestion;
                    break;
                case ModalWindowIconTypes.Warning:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleWarning;
                    break;
                case ModalWindowIconTypes.None:
                default:
                    title = SourceCode.Workflow.Wizards.References.SmartObject.Resources.Resources.labelMessageTitleNone;
                    break;
            }

            return SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, icon, title, message, buttons);
        }

        /// <summary>
        /// Finds the dependency by name.
        /// </summary>
        /// <param name="dependencyName">Name of the dependency.</param>
        /// <returns></returns>
        public static SourceCode.Workflow.Authoring.ProcessDependency FindDependency(String dependencyName, SourceCode.Workflow.Authoring.Process process)
        {
            // Returns the first dependency whose name matches, or null when none does. Because the
            // match ignores case, "Orders" finds a dependency named "ORDERS".
            SourceCode.Workflow.Authoring.ProcessDependency dependency = null;

            foreach (SourceCode.Workflow.Authoring.ProcessDependency processDependency in process.Dependencies)
            {
                // need to use the InvariantCultureIgnoreCase so that the string comparison is culture insensitive
                if (processDependency.Name.Equals(dependencyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    dependency = processDependency;
                    break;
                }
            }

            return dependency;
        }
    }
}
