using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Activities;
using SourceCode.Workflow.Design.Assemblies;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.OutputPanel;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.Workflow.Design.ToolboxActivities;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Wizards.AdvancedSettings;
using SourceCode.Workflow.Wizards.Assemblies;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Design.References;
using System.Windows.Media;
using System.Windows.Media.Effects;

using Bitmap = System.Drawing.Bitmap;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Contains common methods used by wizards
	/// </summary>
	public static class Common
	{
		#region - Class Members -

		#region - Constant -

		/// <summary>
		/// This is base the name of the Resources.resx that will be 
		/// used by Wizards
		/// </summary>
		private const string _cLocalizationResourcesBaseName =
			"SourceCode.Workflow.Wizards.References.Project.Resources.Resources";

		#endregion //Constant

		#region - Properties -

		/// <summary>
		/// Gets the LocalizationResourcesBaseName
		/// </summary>
		public static string LocalizationResourcesBaseName
		{
			get
			{
				return _cLocalizationResourcesBaseName;
			}
		}

		#endregion //Properties

		#endregion //Class Members

		#region - Class Methods -

		/// <summary>
		/// Check if all pages of wizard has been validated.
		/// </summary>
		/// <param name="host">Wizard host services to use when retriveing the wizard</param>
		/// <returns>Retrieve a boolean if all pages are valid or not</returns>
		public static bool HasValidPages(IWizardHostService host)
		{
			if (host == null)
				throw new ArgumentNullException("host");

			// Check validity of all pages.
			IWizardPage invalidPage = null;
			foreach (IWizardPage page in host.CurrentWizard.Pages)
			{
				bool isValid = false;

				// Advanced settings are always validated even when hidden. On failure the wizard
				// switches to show all modes, so the page can appear.
				if (page is AdvancedSettingsPage)
				{
					isValid = page.Validate();
					if (!isValid)
					{
						(host.CurrentWizard as PropertyWizard).SetWizardMode(WizardModes.All);
					}
				}
				// Only visible pages decide the result; the first invalid one is kept.
				if (page.Visible)
				{
					isValid = page.Validate();
					if (!isValid && invalidPage == null)
					{
						invalidPage = page;
					}
				}
			}

			if (invalidPage != null)
			{ //*At this point, we had found an invalid page, set the CurrentPage to the invalid page
				// The wizard moves to the first invalid page so the user sees what to fix.
				host.CurrentWizard.CurrentPage = invalidPage;
			}

			return invalidPage == default(IWizardPage);
		}

		/// <summary>
		/// Retrieves an image control based on the supplied parameter
		/// </summary>
		/// <param name="image">Bitmap image to be put into the image control</param>
		/// <returns></returns>
		public static Image GetImage(Bitmap image)
		{
			Image imageControl = new Image();
            imageControl.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
			return imageControl;
		}

		/// <summary>
		/// Initialize the resources associated to the page. Controls do not have to be in the visual tree
		/// in order to have its binding resources initialized. Resources should be defined as property 
		/// in the resources file with the following pattern 	
		/// </summary>
		/// <param name="page">Page to initialize binding resources for</param>
		/// <seealso cref="ResourceTagAttribute"/> 
		public static void InitializeResources(WizardPage page)
		{
			ResManager resManager = new ResManager(Common.LocalizationResourcesBaseName);
			resManager.InitializeResources(page);
		}

		/// <summary>
		/// Initialize the resources associated to the canvas. Controls do not have to be in the visual tree
		/// in order to have its binding resources initialized. Resources should be defined as property 
		/// in the resources file with the following pattern 	
		/// </summary>
		/// <param name="canvas">Canvas to initialize binding resources for</param>
		/// <seealso cref="ResourceTagAttribute"/> 
		public static void InitializeResources(System.Windows.Controls.Canvas canvas)
		{
			ResManager resManager = new ResManager(Common.LocalizationResourcesBaseName);
			resManager.InitializeResources(canvas);
		}

		/// <summary>
		/// Shows a modal window with the specified message and icon with all predefined buttons to select from.
		/// </summary>
		/// <param name="parent">Parent control of the modal window. If the parent is null, then a modeless window is displayed.</param>
		/// <param name="icon">Icon to display on the modal window.</param>
		/// <param name="message">Message to display on the modal window.</param>
		/// <returns>ModalWindowButtonTypes which describes which button was pressed to close the modal window.</returns>
		public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, string message)
		{
			return ShowMessage(parent, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
		}

		/// <summary>
		/// Shows a modal window with the specified message and icon and the specified buttons.
		/// </summary>
		/// <param name="parent">Parent control of the modal window. If the parent is null, then a modeless window is displayed.</param>
		/// <param name="icon">Icon to display on the modal window.</param>
		/// <param name="message">Message to display on the modal window.</param>
		/// <param name="buttons">Buttons to display on the modal window.</param>
		/// <returns>ModalWindowButtonTypes which describes which button was pressed to close the modal window.</returns>
		public static ModalWindowButtonTypes ShowMessage(Window parent, ModalWindowIconTypes icon, string message, ModalWindowButtonTypes[] buttons)
		{
			string iconCaption = string.Empty;
			switch (icon)
			{
				case ModalWindowIconTypes.Error:
					iconCaption = Resources.Resources.labelMessageTitleError;
					break;
				case ModalWindowIconTypes.Information:
					iconCaption = Resources.Resources.labelMessageTitleInformation;
					break;
				case ModalWindowIconTypes.Question:
					iconCaption = Resources.Resources.labelMessageTitleQuestion;
					break;
				case ModalWindowIconTypes.Warning:
					iconCaption = Resources.Resources.labelMessageTitleWarning;
					break;
				case ModalWindowIconTypes.None:
				default:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
			}

			// This uses the static WizardHost; it throws if Execute has not yet given it a host.
			return VisualDesigners.WizardHost.ModalWindow.ShowMessage(parent, icon, iconCaption, message, buttons);
		}

		/// <summary>
		/// Shows a modal window with the specified message and icon with all predefined buttons to select from with more detailed message.
		/// </summary>
		/// <param name="parentWindowHandle">Parent control of the modal window. If the parent is null, then a modeless window is displayed.</param>
		/// <param name="icon">Icon to display on the modal window.</param>
		/// <param name="message">Message to display on the modal window.</param>
		/// <param name="additionalInfo">Detailed message to display on the modal window.</param>
		/// <returns>ModalWindowButtonTypes which describes which button was pressed to close the modal window.</returns>
		public static ModalWindowButtonTypes ShowDetailedMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message, string additionalInfo)
		{
			string iconCaption = string.Empty;
			// Every branch selects the "None" caption, so the icon is the only thing that changes
			// between detailed messages.
			switch (icon)
			{
				case ModalWindowIconTypes.Error:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
				case ModalWindowIconTypes.Information:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
				case ModalWindowIconTypes.Question:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
				case ModalWindowIconTypes.Warning:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
				case ModalWindowIconTypes.None:
				default:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
			}

			return VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, icon, iconCaption, message, additionalInfo, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
		}

		/// <summary>
		/// Shows a modal window with the specified message and icon with all predefined buttons to select from.
		/// </summary>
		/// <param name="parentWindowHandle">Parent control of the modal window. If the parent is null, then a modeless window is displayed.</param>
		/// <param name="icon">Icon to display on the modal window.</param>
		/// <param name="message">Message to display on the modal window.</param>
		/// <returns>ModalWindowButtonTypes which describes which button was pressed to close the modal window.</returns>
		public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message)
		{
			return ShowMessage(parentWindowHandle, icon, message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
		}

		/// <summary>
		/// Shows a modal window with the specified message and icon and the specified buttons.
		/// </summary>
		/// <param name="parentWindowHandle">Parent control of the modal window. If the parent is null, then a modeless window is displayed.</param>
		/// <param name="icon">Icon to display on the modal window.</param>
		/// <param name="message">Message to display on the modal window.</param>
		/// <param name="buttons">Buttons to display on the modal window.</param>
		/// <returns>ModalWindowButtonTypes which describes which button was pressed to close the modal window.</returns>
		public static ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, ModalWindowIconTypes icon, string message, ModalWindowButtonTypes[] buttons)
		{
			string iconCaption = string.Empty;
			switch (icon)
			{
				case ModalWindowIconTypes.Error:
					iconCaption = Resources.Resources.labelMessageTitleError;
					break;
				case ModalWindowIconTypes.Information:
					iconCaption = Resources.Resources.labelMessageTitleInformation;
					break;
				case ModalWindowIconTypes.Question:
					iconCaption = Resources.Resources.labelMessageTitleQuestion;
					break;
				case ModalWindowIconTypes.Warning:
					iconCaption = Resources.Resources.labelMessageTitleWarning;
					break;
				case ModalWindowIconTypes.None:
				default:
					iconCaption = Resources.Resources.labelMessageTitleNone;
					break;
			}

			return VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, icon, iconCaption, message, buttons);
		}

		/// <summary>
		/// This method shows the modal window with Project items (Assemblies, COM, Web, Project) as contents
		/// </summary>
		/// <param name="parentWindowHandle">The parent window</param>
		/// <param name="referenceCanvas"></param>
		internal static void ShowReferencesCanvas(IntPtr parentWindowHandle, ProjectReferenceCanvas referenceCanvas)
		{
			try
			{
				IModalWindow theModalWindow = null;
				// The window is sized to the canvas's Width and Height, so both must be set before
				// this call.
				theModalWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(parentWindowHandle, referenceCanvas,
					new Size(referenceCanvas.Width, referenceCanvas.Height), false);

				theModalWindow.SetTitle(referenceCanvas.PopupTitleString);
				theModalWindow.CreateButtonArea(true);
				theModalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
				theModalWindow.ShowButton(ModalWindowButtonTypes.OK);

				//Add Event Handlers 
				theModalWindow.OKClicked += new EventHandler<ModalWindowButtonClickEventArgs>(referenceCanvas.CanvasModalWindow_OKClicked);
				theModalWindow.CancelClicked += new EventHandler<ModalWindowButtonClickEventArgs>(referenceCanvas.CanvasModalWindow_CancelClicked);

				// The canvas is refreshed after the buttons and handlers exist, so its lists are
				// filled before the window shows.
				referenceCanvas.Refresh();

				//Cache modal window to be use lateron
				referenceCanvas.CanvasModalWindow = theModalWindow;		
				// Show is treated as blocking; the window is disposed straight after it returns.
				theModalWindow.Show();
				theModalWindow.Dispose();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(parentWindowHandle, ModalWindowIconTypes.Error, ex.Message.ToString());
			}
		}

		#endregion //Class Methods
	}
}
