using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Collections.Generic;
using System.Linq;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
	/// <summary>
	/// Displays the Templates and allows to pick a process template
	/// </summary>
	public partial class SaveProcessTemplateControl : UserControl, IDisposable
	{
		/// <summary>
		/// -1 means no existing template is selected, so the save creates a new one; any other
		/// value is the id of the template that will be overwritten.
		/// </summary>
		int _selectedId = -1;

		/// <summary>
		/// Empty until SetProcessXml is called; DoSave then falls back to the XML of the process
		/// currently open in the application.
		/// </summary>
		string _processXml = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public SaveProcessTemplateControl()
		{
			InitializeComponent();

			Text1.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateControl_Text1;
			MainFrame.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateControl_Text2;
			Text3.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateControl_Text3;
			Text4.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateControl_Text4;
			Text5.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateControl_Text5;
			OKButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_OK;
			CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Cancel;

			// One item per known template; TemplateNameAlreadyExists and SelectProcess read the
			// templates back through these children, so only SaveProcessTemplateItemControl may be
			// added to TemplatesStack.
			foreach (var template in MainApplication.MainApplicationControl.TopRibbon.ProcessTemplates)
			{
				SaveProcessTemplateItemControl itemControl = new SaveProcessTemplateItemControl(this, template);

				TemplatesStack.Children.Add(itemControl);
			}
		}

		#region Events

		/// <summary>
		/// Invoked when this dialog has been closed
		/// </summary>
		public event EventHandler Closed;

		/// <summary>
		/// Invoked when the OK Button has been clicked
		/// Check if a template has been selected, if so prompts a dialog box asking to override
		/// Otherwise, if the template name is empty, prompts a dialog box
		/// Otherwise, saves the process template
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Checks run in order (empty name, name characters, description characters, overwrite
			// or duplicate) and each failure returns, so at most one message box is shown per
			// click.
			if (string.IsNullOrEmpty(TemplatesNameText.Text))
			{
				MessageBoxControl messageBox = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateEmptyName, false);
				EventHandler messageBoxClosed = null;
				// The handler is declared before it is assigned so the lambda can refer to itself
				// and detach from the message box before disposing it.
				messageBoxClosed = (a, b) =>
				{
					TemplatesNameText.Focus();
					messageBox.Closed -= messageBoxClosed;
					messageBoxClosed = null;
					messageBox.Dispose();
					messageBox = null;
				};
				messageBox.Closed += messageBoxClosed;
				return;
			}
			// The name uses the extensive character set while the description below uses only the
			// simple set.
			var s = MVCBaseObject.GetInvalidChars(ValidationTypes.ExtensiveValidation, TemplatesNameText.Text);
			if (!string.IsNullOrEmpty(s))
			{ 
				MessageBoxControl messageBox = Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateName_InvalidChars, s, MVCBaseObject.ExtensiveInvalidCharacters), false);
				EventHandler messageBoxClosed = null;
				messageBoxClosed = (a, b) =>
				{
					TemplatesNameText.Focus();
					messageBox.Closed -= messageBoxClosed;
					messageBoxClosed = null;
					messageBox.Dispose();
					messageBox = null;
				};
				messageBox.Closed += messageBoxClosed;
				return;
			}
			s = MVCBaseObject.GetInvalidChars(ValidationTypes.SimpleValidation, DescriptionText.Text);
			if (!string.IsNullOrEmpty(s))
			{ 
				MessageBoxControl messageBox = Page.MainPage.ShowMessage(string.Format(Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateDescription_InvalidChars, s, MVCBaseObject.SimpleInvalidCharacters), false);
				EventHandler messageBoxClosed = null;
				messageBoxClosed = (a, b) =>
				{
					DescriptionText.Focus();
					messageBox.Closed -= messageBoxClosed;
					messageBoxClosed = null;
					messageBox.Dispose();
					messageBox = null;
				};
				messageBox.Closed += messageBoxClosed;
				return;
			}

			//An id other than -1 means that an existing template has been selected
			if (_selectedId != -1)
			{
				MessageBoxControl messageBox = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateMessageOverride, true);

				messageBox.YesClicked += DoOverrideExisting;
				messageBox.NoClicked += DoNotOverrideExisting;

				return;
			}
			else
			{
				// The duplicate check only applies to new templates; when an existing one is
				// selected its own name would always match.
				if (TemplateNameAlreadyExists(TemplatesNameText.Text))
				{
					MessageBoxControl messageBox = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.SaveProcessTemplateNameExists, false);
					EventHandler messageBoxClosed = null;
					messageBoxClosed = (a, b) =>
					{
						// Focus goes to the description box here, not the name box.
						DescriptionText.Focus();
						messageBox.Closed -= messageBoxClosed;
						messageBoxClosed = null;
						messageBox.Dispose();
						messageBox = null;
					};
					messageBox.Closed += messageBoxClosed;
					return;
				}

				DoSave();
			}
		}

		/// <summary>
		/// Returns true if a template of Name TemplateName already exists and False otherwise
		/// </summary>
		/// <param name="TemplateName"></param>
		/// <returns></returns>
		private bool TemplateNameAlreadyExists(string TemplateName)
		{
			// The comparison ignores case using the current culture, so "Approval" and "approval"
			// count as the same name.
			bool result = false;

			foreach (SaveProcessTemplateItemControl item in TemplatesStack.Children)
			{
				if (string.Compare(TemplateName, item.ProcessTemplate.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Invoked when the No button has been clicked on the override dialog box
		/// Only detaches the handlers from the dialog box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DoNotOverrideExisting(object sender, EventArgs e)
		{
			(sender as MessageBoxControl).NoClicked -= DoNotOverrideExisting;
			(sender as MessageBoxControl).YesClicked -= DoOverrideExisting;
		}

		/// <summary>
		/// Saves the process Template
		/// </summary>
		private void DoSave()
		{
			//Controls whether the loader is displayed
			WhiteOut.Visibility = Visibility.Visible;
			LoaderAnimation.StartAnimation();

			try
			{
				FrameworkInteropSoapClient client = Page.GetFrameworkInteropSoapClient();
				// A new handler is attached for each save, on the client returned here.
				client.SaveProcessTemplateCompleted += new EventHandler<SaveProcessTemplateCompletedEventArgs>(c_SaveProcessTemplateCompleted);

				//if there was no process loaded / the user only modified the templates, get the process from the current app
				string processXmlSave = string.IsNullOrEmpty(_processXml) ? MainApplication.MainApplicationControl.Process.GetXml(false) : _processXml;

				// The process XML is passed twice; the last argument comes back as e.UserState and
				// becomes the XML stored with the template in the local list.
				client.SaveProcessTemplateAsync(_selectedId,
												TemplatesNameText.Text,
												DescriptionText.Text,
												processXmlSave,
												MainApplication.MainApplicationControl.ContextType,
												MainApplication.MainApplicationControl.QueryString,
												processXmlSave);
			}
			catch (Exception ex)
			{
				// The failure is routed through the completion handler so the loader and white
				// overlay are hidden again; because Error is set there, the handler shows a second
				// message and returns.
				Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + ex.Message, false);
				c_SaveProcessTemplateCompleted(null, new SaveProcessTemplateCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
			}
		}

		/// <summary>
		/// Invoked when the Yes button has been clicked on the override dialog box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DoOverrideExisting(object sender, EventArgs e)
		{
			(sender as MessageBoxControl).NoClicked -= DoNotOverrideExisting;
			(sender as MessageBoxControl).YesClicked -= DoOverrideExisting;
			DoSave();
		}

		/// <summary>
		/// Invoked when the template has beens saved
		/// Closes this view and calls the MainApplication.AddProcessTemplate(...) method to refresh the view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void c_SaveProcessTemplateCompleted(object sender, SaveProcessTemplateCompletedEventArgs e)
		{
			//hide the loader and the white layer on top
			LoaderAnimation.StopAnimation();
			// The overlay is hidden before the error check so the dialog stays usable after a
			// failure.
			WhiteOut.Visibility = Visibility.Collapsed;

			if (e.Error != null)
			{
				Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress() + "\r" + e.Error.Message, false);
				return;
			}

			//tells the parent to remove this view
			if (Closed != null)
				Closed(this, EventArgs.Empty);

			//Retrieves the id, name and description of the process Template
			if (!string.IsNullOrEmpty(e.Result))
			{
				// An empty result closes the dialog without touching the local template list.
				XDocument doc = XDocument.Parse(e.Result);

				// Both casings are accepted because the service can report an error under either
				// root name.
				if (doc.Root.Name == "error" || doc.Root.Name == "Error") //error is lower case in BPM and upper case in SmartObjects
				{
					Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToSaveProcessTemplate + " - " + Page.GetErrorMessage(doc), false);
					return;
				}
				else
				{
					var IEnumerable = doc.Root.Attributes();

					bool found = false;

					// Single throws if TemplateName or TemplateId is missing or repeated, and
					// int.Parse throws on a non-numeric id.
					string newProcessName = IEnumerable.Single(tmp => tmp.Name == "TemplateName").Value;
					int newProcessID = int.Parse(IEnumerable.Single(tmp => tmp.Name == "TemplateId").Value);

					// An overwritten template is updated in place by id; only an unknown id adds a
					// new entry, so the list gets no duplicates.
					foreach (var processTemplate in MainApplication.MainApplicationControl.TopRibbon.ProcessTemplates)
					{
						if (processTemplate.Id == newProcessID)
						{
							found = true;
							processTemplate.Update(doc.Root, (string)e.UserState);
							break;
						}
					}

					if (!found)
					{						
						// The creation time is the local client clock, not a value from the
						// service response.
						ProcessTemplate processTemplate = new ProcessTemplate(DateTime.Now, newProcessID, newProcessName, IEnumerable.Single(tmp => tmp.Name == "Description").Value, e.UserState as string);
						MainApplication.MainApplicationControl.TopRibbon.AddProcessTemplate(processTemplate);
					}
				}


			}
		}

		/// <summary>
		/// Invoked when the Cancelled button has been clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			//remove this view
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		#endregion // Events


		/// <summary>
		/// Invoked when the Help link has been clicked
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void InfoButton_Click(object sender, RoutedEventArgs e)
		{
			MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.SaveTemplate));
		}

		/// <summary>
		/// Invoked when the Dispose method is called
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Invoked when a template has been selected
		/// Hides the other iems' selection rectangles
		/// </summary>
		/// <param name="saveProcessTemplateItemControl"></param>
		internal void SelectProcess(SaveProcessTemplateItemControl saveProcessTemplateItemControl)
		{
			// Clicking the item that is already selected finds its rectangle visible, so
			// everything is cleared and the selection toggles off, setting _selectedId back to -1.
			_selectedId = -1;
			TemplatesNameText.Text = "";
			DescriptionText.Text = "";
			foreach (SaveProcessTemplateItemControl item in TemplatesStack.Children)
			{
				// At most one item ends up selected; every other item's rectangle is collapsed.
				if (item == saveProcessTemplateItemControl
					&& item.SelectionRectangle.Visibility == Visibility.Collapsed)
				{
					_selectedId = item.ProcessTemplate.Id;
					item.SelectionRectangle.Visibility = Visibility.Visible;
					TemplatesNameText.Text = item.ProcessTemplate.Name;
					DescriptionText.Text = item.ProcessTemplate.Description;
				}
				else
				{
					item.SelectionRectangle.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Invoked when a new, valid process has been loaded
		/// </summary>
		/// <param name="processXml">the raw xml</param>
		internal void SetProcessXml(string processXml)
		{
			// No validation is done here; an empty string makes DoSave use the open process
			// instead.
			_processXml = processXml;
		}
	}
}
