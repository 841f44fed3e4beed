/*
 * Lets the user pick an environment template and one of its environments, then switches the plugin
 * to that environment. OnInitialized fills the template combo box with one item per template,
 * tagging each item with its template and preselecting the current one. Each selection change
 * points the EnvironmentCollection view at that template's environments and highlights the current
 * environment when it belongs to that template. EnvironmentPluginHelper.ShowTemplateSwitchCanvas
 * hosts the canvas and wires up the OK and Cancel handlers. OK reads the list selection, falls
 * back to the template's default environment, then changes the environment, announces the change
 * and refreshes the root.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    /// <summary>
    /// Interaction logic for TemplateSwitchCanvas.xaml
    /// </summary>
    public partial class TemplateSwitchCanvas : Canvas
    {
        private EnvironmentPlugin _environmentPlugin;
        private EnvironmentTemplate _currentTemplate;
        private IModalWindow _canvasModalWindow;
        private CollectionViewSource _templateCollection;
        private CollectionViewSource _environmentCollection;
        /// <summary>
        /// Position of the chosen environment within the current template's Environments; -1 means
        /// no environment is selected.
        /// </summary>
        private int _currentSelectedIndex;
        private string _popupTitleString;


        public TemplateSwitchCanvas(EnvironmentPlugin environmentPlugin)
        {
            // Set before InitializeComponent because OnInitialized, which reads the plugin, is
            // raised while the XAML is loaded.
            _environmentPlugin = environmentPlugin;
            InitializeComponent();
        }


        public IModalWindow CanvasModalWindow
        {
            get
            {
                return _canvasModalWindow;
            }
            set
            {
                _canvasModalWindow = value;
            }
        }

        public string PopupTitleString
        {
            get
            {
                return _popupTitleString;
            }
            set
            {
                _popupTitleString = value;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Looked up before PopulateTemplates, so any selection change raised while the combo
            // box is being filled finds the view; the selection handler does nothing while this is
            // null.
            _environmentCollection = this.FindResource("EnvironmentCollection") as CollectionViewSource;

            cboTemplates.DataContext = _environmentPlugin.EnvironmentSettingsManager.EnvironmentTemplates;

            PopupTitleString = _environmentPlugin.ResourceManager.GetString("labelChangeTemplateEnvironment");
            PopulateTemplates();
        }

        private void PopulateTemplates()
        {
            foreach (EnvironmentTemplate environmentTemplate in _environmentPlugin.EnvironmentSettingsManager.EnvironmentTemplates)
            {
                System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                item.Tag = environmentTemplate;
                item.Content = environmentTemplate.TemplateName;
                cboTemplates.Items.Add(item);
                // Setting Text to the current template's name is how the dialog preselects the
                // template now in use.
                if (environmentTemplate.Equals(_environmentPlugin.EnvironmentSettingsManager.CurrentTemplate))
                {
                    cboTemplates.Text = environmentTemplate.TemplateName;
                }
            }
        }

        private void Templates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_environmentCollection != null)
            {
                // Reset so the count below starts at 0 for the first environment. For example,
                // when the current environment is the third one, the count reaches 2 and row 2 is
                // selected.
                _currentSelectedIndex = -1;
                System.Windows.Controls.ComboBoxItem item = cboTemplates.SelectedValue as System.Windows.Controls.ComboBoxItem;
                _currentTemplate = item.Tag as EnvironmentTemplate;

                // Rebinding the view's Source replaces the list's contents with the chosen
                // template's environments.
                _environmentCollection.Source = _currentTemplate.Environments;

                if (_environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment != null)
                {
                    // A row is preselected here only when the current environment belongs to the
                    // chosen template.
                    if (_environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentTemplate.Equals(_currentTemplate))
                    {
                        foreach (EnvironmentInstance envItem in _currentTemplate.Environments)
                        {
                            _currentSelectedIndex++;
                            if (envItem.Equals(_environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment))
                            {
                                this.lstEnvironments.SelectedIndex = _currentSelectedIndex;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nothing to undo, because no state changes until OK.
        /// </summary>
        internal void CanvasModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
        }

        internal void CanvasModalWindow_OKClicked(Object sender, ModalWindowButtonClickEventArgs e)
        {
            try
            {
                // Re-read from the list, so the value left by the selection handler does not
                // matter. The index is used directly on _currentTemplate.Environments, which
                // assumes the list shows environments in that collection's order.
                _currentSelectedIndex = lstEnvironments.SelectedIndex;
                EnvironmentInstance newEnvironment = null;

                if (_currentSelectedIndex >= 0)
                {
                    newEnvironment = (_currentTemplate.Environments)[_currentSelectedIndex];
                }
                else
                {
                    // With no row selected, the template's default environment is used; if that is
                    // also null, nothing changes.
                    newEnvironment = _currentTemplate.DefaultEnvironment;
                }

                if (newEnvironment != null)
                {
                    // The switch happens first, so NotifyEnvironmentChange and the root refresh
                    // see the new environment.
                    _environmentPlugin.EnvironmentSettingsManager.ChangeEnvironment(newEnvironment.EnvironmentId);
                    _environmentPlugin.NotifyEnvironmentChange();
                    _environmentPlugin.RootItem.Refresh();
                }
            }
            catch (Exception ex)
            {
                EnvironmentPluginHelper.ShowEnvironmentError(CanvasModalWindow.WindowHandle, _environmentPlugin.ResourceManager.GetString("lblError"), ex);
            }
        }
    }
}
