/*
 * Implements a dialog for six boolean designer settings. RefreshLayout reads them through
 * MainApplicationControl.GetBooleanApplicationSetting and sets the radio pairs and check boxes.
 * Apply writes the controls into IsolatedStorageSettings.ApplicationSettings, then shows or hides
 * guides and redraws the designer. Reset writes defaults to storage and reloads the controls.
 * Closing is left to the host through the Closed event, and Enter applies and closes while Escape
 * only closes.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer
{
	public partial class OptionsControl : UserControl, IDisposable
	{
		public OptionsControl()
		{
			InitializeComponent();
			MainHeading.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_MainHeading;
			SubHeading.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_SubHeading;
			DisplayWelcomeScreenLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_DisplayWelcomeScreenLabel;
			DisplayCanvasSettingsLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_DisplayCanvasSettingsLabel;
			ScreenLayoutLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ScreenLayoutLabel;
			LineSettingsLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_LineSettingsLabel;
			ProcessStepSettingsLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ProcessStepSettingsLabel;
			ProcessGuidesLabel.Text = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ProcessGuidesLabel;
			DisplayWelcomeScreenOn.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_OnSetting;
			DisplayWelcomeScreenOff.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_OffSetting;
			ProcessGuidesOn.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_OnSetting;
			ProcessGuidesOff.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_OffSetting;
			CenteredLayout.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_CenteredLayout;
			RelativeLayout.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_RelativeLayout;
			ShowLineLabels.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ShowLineLabels;
			ShowActivityName.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ShowActivityName;
			ShowParticipants.Content = Sourcecode.WebDesigner.Designer.Resources.OptionsControl_ShowParticipants;
			ApplyButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Apply;
			CancelButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Close;
			ResetButton.Content = Sourcecode.WebDesigner.Designer.Resources.Button_Reset;
			// Fills the controls from the current settings before the dialog is shown.
			RefreshLayout();
		}

		/// <summary>
		/// Each on/off pair is set both ways, so exactly one of its two buttons is checked.
		/// </summary>
		private void RefreshLayout()
		{
			if (MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowWelcomeScreen"))
			{
				DisplayWelcomeScreenOn.IsChecked = true;
				DisplayWelcomeScreenOff.IsChecked = false;
			}
			else
			{
				DisplayWelcomeScreenOn.IsChecked = false;
				DisplayWelcomeScreenOff.IsChecked = true;
			}

			if (MainApplication.MainApplicationControl.GetBooleanApplicationSetting("CenteredLayout"))
			{
				CenteredLayout.IsChecked = true;
				RelativeLayout.IsChecked = false;
			}
			else
			{
				CenteredLayout.IsChecked = false;
				RelativeLayout.IsChecked = true;
			}

			if (MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowProcessGuides"))
			{
				ProcessGuidesOn.IsChecked = true;
				ProcessGuidesOff.IsChecked = false;
			}
			else
			{
				ProcessGuidesOn.IsChecked = false;
				ProcessGuidesOff.IsChecked = true;
			}
			ShowLineLabels.IsChecked = MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowLineLabels");
			ShowActivityName.IsChecked = MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowActivityName");
			// The "ShowParticipants" box is stored under the key "ShowActivityDestinations".
			ShowParticipants.IsChecked = MainApplication.MainApplicationControl.GetBooleanApplicationSetting("ShowActivityDestinations");
		}

		/// <summary>
		/// Empty: the control holds nothing to release.
		/// </summary>
		public void Dispose()
		{
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is bool?, so .Value needs each control to hold true or false, as
			// RefreshLayout sets them.
			IsolatedStorageSettings.ApplicationSettings["ShowWelcomeScreen"] = DisplayWelcomeScreenOn.IsChecked.Value;
			IsolatedStorageSettings.ApplicationSettings["CenteredLayout"] = CenteredLayout.IsChecked.Value;
			IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = ProcessGuidesOn.IsChecked.Value;
			IsolatedStorageSettings.ApplicationSettings["ShowLineLabels"] = ShowLineLabels.IsChecked.Value;
			IsolatedStorageSettings.ApplicationSettings["ShowActivityName"] = ShowActivityName.IsChecked.Value;
			IsolatedStorageSettings.ApplicationSettings["ShowActivityDestinations"] = ShowParticipants.IsChecked.Value;

			// Reads back the value just stored to choose between showing and hiding the guides.
			if ((Boolean)IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"])
				MainApplication.MainApplicationControl.ShowGuides();
			else
				MainApplication.MainApplicationControl.HideGuides(false);
			// Redraws so the label, name and participant settings take effect.
			MainApplication.MainApplicationControl.Designer.Refresh();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is closed here; the host listening to Closed removes the dialog.
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		private void InfoButton_Click(object sender, RoutedEventArgs e)
		{
			// Opens the help topic for the designer options screen.
			MainApplication.MainApplicationControl.OpenHelp(MainApplication.MainApplicationControl.GetHelpId(HelpIdScreens.DesignerOptions));
		}

		/// <summary>
		/// Shared by every KeyDown handler below, so all of them behave the same.
		/// </summary>
		private void OnKeyPress(Key key)
		{
			if (key == Key.Enter)
			{
				// Enter applies, then closes; null arguments are passed because neither handler
				// reads them.
				ApplyButton_Click(null, null);
				CancelButton_Click(null, null);
			}
			else if (key == Key.Escape)
				CancelButton_Click(null, null);
		}

		private void InfoButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void ApplyButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void CancelButton_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			OnKeyPress(e.Key);
		}

		/// <summary>
		/// Defaults: welcome screen shown, relative layout, and guides, line labels, activity names
		/// and participants on. They are written at once without Apply, and the designer is redrawn
		/// only on Apply.
		/// </summary>
		private void ResetButton_Click(object sender, RoutedEventArgs e)
		{
			IsolatedStorageSettings.ApplicationSettings["ShowWelcomeScreen"] = true;
			IsolatedStorageSettings.ApplicationSettings["CenteredLayout"] = false;
			IsolatedStorageSettings.ApplicationSettings["ShowProcessGuides"] = true;
			IsolatedStorageSettings.ApplicationSettings["ShowLineLabels"] = true;
			IsolatedStorageSettings.ApplicationSettings["ShowActivityName"] = true;
			IsolatedStorageSettings.ApplicationSettings["ShowActivityDestinations"] = true;

			// Re-reads through GetBooleanApplicationSetting so the controls show the stored
			// defaults.
			RefreshLayout();
		}

		/// <summary>
		/// Raised by the Close button, by Escape, and by Enter after applying.
		/// </summary>
		public event EventHandler Closed;
	}
}
