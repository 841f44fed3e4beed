/*
 * Lets the user pick a SmartObject from a browse popup and keeps its Id and display name. The
 * ellipsis button opens a BrowseSmartObjectsControl inside a WizardContainer popup. When the
 * wizard closes, the popup is torn down, and any chosen item is copied into SmartObjectId and
 * SmartObjectDisplayName. SelectedItemChanged is not raised at that point but on the next
 * IsEnabled change, and only if a selection was made since the previous one.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using Sourcecode.WebDesigner.Designer;
using static Sourcecode.WebDesigner.Designer.Page;
using SourceCode.WebDesigner.DesignerPlugin.General;
using SourceCode.WebDesigner.DesignerPlugin.General.Client;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class SmartObjectPickerControl : UserControl
    {
        public SmartObjectPickerControl()
        {
            InitializeComponent();
            this.txtSmartObject.DisableUserType();
            this.txtSmartObject.Watermark = SourceCode.WebDesigner.DesignerPlugin.General.Resources.SelectSmartObject;
        }

        public string SmartObjectId { get; set; }
        string _smartObjectDisplayName;
        /// <summary>
        /// Setting it also writes the name into the text box, so callers can preset a shown
        /// selection.
        /// </summary>
        public string SmartObjectDisplayName
        {
            get { return this._smartObjectDisplayName; }
            set
            {
                this._smartObjectDisplayName = value;
                this.txtSmartObject.SetValue(this._smartObjectDisplayName);
            }
        }        
        WizardContainer _categoryWizardContainer;
        Popup _categoryPopup;
        BrowseSmartObjectsControl _categoryControl;

        private void EllipsesButton_Click(object sender, RoutedEventArgs e)
        {            
            this._categoryWizardContainer = new WizardContainer();            
            try
            {
                this._categoryControl = new BrowseSmartObjectsControl();
                // If building the browse page throws, the message is shown and the popup still
                // opens with whatever the container holds.
                this._categoryWizardContainer.AddPage(this._categoryControl);
            }
            catch (Exception ex)
            {
                MainPage.ShowMessage(ex.Message, false);
            }
            
            this._categoryPopup = MainPage.ShowPopup(this._categoryWizardContainer, null, true);
            this._categoryWizardContainer.SetIcon(new SaveProcessIcon());
            System.Windows.Controls.Panel panel = MainPage.GetPopupDragPanel(this._categoryPopup);
            this._categoryWizardContainer.SetDragPanel(panel);
            this._categoryWizardContainer.Closed += this.OnBrowseSmartObjectScreenClosed;
        }
        
        void OnBrowseSmartObjectScreenClosed(object sender, EventArgs e)
        {
            // The popup is closed and cleared before the selection is read. _categoryControl is
            // kept, so its SelectedItem is still readable.
            this._categoryWizardContainer.Closed -= this.OnBrowseSmartObjectScreenClosed;
            this._categoryWizardContainer.Dispose();
            this._categoryPopup.IsOpen = false;
            this._categoryPopup.Child = null;
            this._categoryWizardContainer = null;
            this._categoryPopup = null;

            // Closing with nothing selected leaves the previous Id and name unchanged.
            if (this._categoryControl.SelectedItem != null)
            {
                this.SmartObjectId = this._categoryControl.SelectedItem.Id;
                this.SmartObjectDisplayName = this._categoryControl.SelectedItem.Name;
                _selectedItemChanged = true;
            }
        }        
        bool _selectedItemChanged;
        public event EventHandler SelectedItemChanged;
        /// <summary>
        /// The flag is cleared after every IsEnabled change, so one selection raises the event at
        /// most once, with this control as sender and null arguments.
        /// </summary>
        private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this._selectedItemChanged && this.SelectedItemChanged != null)
                this.SelectedItemChanged(this, null);
            this._selectedItemChanged = false;
        }
    }
}
