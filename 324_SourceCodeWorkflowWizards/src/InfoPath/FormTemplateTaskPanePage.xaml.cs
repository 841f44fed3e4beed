/*
 * Shows and stores task pane settings for an InfoPath form template held in the page's
 * FormTemplateItem: whether a task pane is used, whether a view-process-flow link is shown, and
 * whether that flow is cached or real-time. OnInitialized sets up the item captions and loads the
 * stored values into the controls. The Loaded handler then enables or disables the page from the
 * template's format and deployment options. Control events keep the link and flow options enabled
 * and exclusive. The values are written back when the page is deactivated or validated.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.WizardFramework;

#endregion

namespace SourceCode.Workflow.Wizards.InfoPath
{
	public partial class FormTemplateTaskPanePage
	{
		#region Private Variables

		/// <summary>
		/// Set in OnInitialized. Until then, UseTaskPane returns false and the toggle methods
		/// return without touching any control.
		/// </summary>
		private bool _isInitialized;

		#endregion

		#region Public Constructors

		/// <summary>
		/// <see cref="FormTemplateTaskPanePage"/> constructor.
		/// </summary>
		/// <param name="dataObject"></param>
		public FormTemplateTaskPanePage(FormTemplateItem dataObject) : base(dataObject)
		{
			InitializeComponent();
		}

		/// <summary>
		/// <see cref="FormTemplateTaskPanePage"/> constructor.
		/// </summary>
		/// <param name="dataObject"></param>
		/// <param name="baseWizard"></param>
		public FormTemplateTaskPanePage(FormTemplateItem dataObject, PropertyWizard baseWizard) : base(dataObject)
		{
			if (baseWizard == null)
				throw new ArgumentNullException("baseWizard");

			// The wizard is checked for null and assigned before the XAML is loaded.
			Wizard = baseWizard;
			InitializeComponent();
		}

		#endregion

		#region Private Properties

		private FormTemplateItem FormTemplate
		{
			// Yields null when DataObject is not a FormTemplateItem. Only LoadData guards against
			// that.
			get { return DataObject as FormTemplateItem; }
		}

		private bool UseTaskPane
		{
			get
			{
				if (!_isInitialized)
					return false;

				// True only when the combo text equals the task pane item's caption under a
				// culture-sensitive CompareTo. A null caption compares as unequal, so the result
				// is false.
				return (cboTaskPaneName.Text.CompareTo((string)cbiK2TaskPane.Content) == 0);
			}
		}

		#endregion

		#region Protected Methods

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// The page starts disabled. TogglePage, run from the Loaded handler, decides whether
			// it becomes enabled.
			Enabled = false;
			PageHelpIndex = "02011";
			// Set before LoadData so that the guarded toggle methods it calls actually run.
			_isInitialized = true;

			Common.InitializeResources(this);

			// The captions must be in place before LoadData, because the combo text is copied from
			// them and UseTaskPane compares against them.
			cbiK2TaskPane.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.cbiK2TaskPane;
			cbiNoTaskPane.Content = SourceCode.Workflow.Wizards.InfoPath.Resources.Resource.cbiNoTaskPane;

			LoadData();
		}

		protected override bool OnDeactivate()
		{
			try
			{
				SaveData();
				return true;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		protected override bool OnValidate()
		{
			try
			{
				var valid = ValidatePage();

				if (valid)
					SaveData();

				return valid;
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
				return false;
			}
		}

		#endregion

		#region Private Methods

		private void WizardPage_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				TogglePage();
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
			}
		}

		private void cboTaskPaneName_SelectionChanged(object sender, RoutedEventArgs e)
		{
			try
			{
				// A ComboBox sender makes the toggle read the newly selected item's Name instead
				// of the combo text.
				ToggleViewFlowOptions(sender);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
			}
		}

		private void chkShowViewProcessFlowLink_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// A CheckBox sender matches neither typed branch, so only the enabled states are
				// recomputed.
				ToggleViewFlowOptions(sender);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
			}
		}

		private void radCachedFlow_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				ToggleViewFlowOptions(sender);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
			}
		}

		private void radRealTimeFlow_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				ToggleViewFlowOptions(sender);
			}
			catch (Exception ex)
			{
				Common.ShowMessage(Wizard.Host.WindowHandle, SourceCode.Framework.ModalWindowIconTypes.Error, ex.Message);
			}
		}

		#endregion

		#region Public Methods

		private void LoadData()
		{
			if (FormTemplate == null)
				return;

			// Order matters: the combo text and the checkbox must be set first, because
			// ToggleViewFlowOptions reads both.
			ToggleTaskPaneNames(FormTemplate.UseTaskPane);
			chkShowViewProcessFlowLink.IsChecked = FormTemplate.ShowViewProcessFlowLink;
			ToggleViewFlowOptions();
		}

		private void SaveData()
		{
			FormTemplate.UseTaskPane = UseTaskPane;
			FormTemplate.ShowViewProcessFlowLink = chkShowViewProcessFlowLink.IsChecked.Value;
			// Only the cached button's state is stored. False stands for real-time.
			FormTemplate.ShowCachedFlow = radCachedFlow.IsChecked.Value;
		}

		private bool ValidatePage()
		{
			var err = Visible && false;

			return !err;
		}

		public void TogglePage()
		{
			if (!_isInitialized)
				return;

			// Example: a web-enabled template whose format is newer than 2007 makes enableControls
			// true. uiEnabled is then false, so the page is disabled. Deploying elsewhere while
			// opening as a web page disables it the same way.
			var enableControls = FormTemplate.HasOpenXsn &&
								 FormTemplate.Xsn.FormatVersion > SharedResources.InfoPathFormatVersion.Xfv2007 &&
								 FormTemplate.Xsn.FormOptions.Compatibility.IsWebEnabled;

			var disableControls = FormTemplate.DeployElsewhere && FormTemplate.OpenAsWebPage;
			var uiEnabled = (!(enableControls || disableControls));


			if (uiEnabled)
				Enabled = true;
			else
				Enabled = false;

			// Templates older than 2007 get a fixed combo. A template of exactly 2007 matches
			// neither this test nor the stricter one above, so the combo stays editable and takes
			// focus.
			var autoEnableTaskPane = FormTemplate.HasOpenXsn && FormTemplate.Xsn.FormatVersion < SharedResources.InfoPathFormatVersion.Xfv2007;

			if (autoEnableTaskPane)
			{
				cboTaskPaneName.IsEnabled = false;
			}
			else
			{
				cboTaskPaneName.IsEnabled = true;
				cboTaskPaneName.Focus();
			}
		}

		private void ToggleTaskPaneNames(bool useTaskPane)
		{
			if (!_isInitialized)
				return;

			if (useTaskPane)
				cboTaskPaneName.Text = (string)cbiK2TaskPane.Content;
			else
				cboTaskPaneName.Text = (string)cbiNoTaskPane.Content;
		}

		private void ToggleViewFlowOptions()
		{
			if (DataObject == null || !_isInitialized)
				return;

			object ctrl = null;

			// The stored choice is passed on as a RadioButton sender, so the overload also
			// restores which button is checked.
			if (FormTemplate.ShowCachedFlow)
				ctrl = radCachedFlow;
			else
				ctrl = radRealTimeFlow;

			ToggleViewFlowOptions(ctrl);
		}

		private void ToggleViewFlowOptions(object sender)
		{
			if (!_isInitialized)
				return;

			// Everything is disabled first, then re-enabled from the current task pane choice.
			chkShowViewProcessFlowLink.IsEnabled = false;
			radCachedFlow.IsEnabled = false;
			radRealTimeFlow.IsEnabled = false;

			bool usingTaskPane = UseTaskPane;

			if (sender is ComboBox)
			{
				var item = (sender as ComboBox).SelectedItem as ComboBoxItem;
				usingTaskPane = (item.Name.CompareTo(cbiK2TaskPane.Name) == 0);
			}

			chkShowViewProcessFlowLink.IsEnabled = usingTaskPane;
			// The flow buttons are usable only when a task pane is chosen and the link is checked.
			// The real-time button always mirrors the cached one.
			radCachedFlow.IsEnabled = usingTaskPane && chkShowViewProcessFlowLink.IsChecked == true;
			radRealTimeFlow.IsEnabled = radCachedFlow.IsEnabled;

			if (sender != null && sender is RadioButton)
			{
				var toggleButtons = sender as RadioButton;
				var cachedFlow = toggleButtons.Name.CompareTo(radCachedFlow.Name) == 0;
				var realTimeFlow = toggleButtons.Name.CompareTo(radRealTimeFlow.Name) == 0;

				// Only the real-time button selects real-time. Any other RadioButton sender
				// selects cached.
				if (realTimeFlow)
				{
					radCachedFlow.IsChecked = false;
					radRealTimeFlow.IsChecked = true;
				}
				else
				{
					radCachedFlow.IsChecked = true;
					radRealTimeFlow.IsChecked = false;
				}
			}
		}

		#endregion
	}
}
