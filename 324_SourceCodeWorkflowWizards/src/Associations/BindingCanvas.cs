using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Associations;
using SourceCode.Workflow.WizardFramework;
using RS = SourceCode.Workflow.Wizards.Associations.Resources.Resources;

namespace SourceCode.Workflow.Wizards.Associations
{
    /// <summary>
    /// Interaction logic for BindingCanvas.xaml
    /// </summary>
    public partial class BindingCanvas : Canvas
    {
        /// <summary>
        /// The OK handler reports its errors through this window, so it must be set before OK is
        /// clicked, even though the handlers are wired to Parent.
        /// </summary>
        private IModalWindow _canvasModalWindow;
        private Design.Associations.Association _processAssociation;
        private AssociationProperty _processAssociationProperty;
        private string _popupTitleString = null;

        public BindingCanvas(AssociationProperty processAssociationProperty, Design.Associations.Association processAssociation)
        {
            InitializeComponent();
            _processAssociation = processAssociation;
            _processAssociationProperty = processAssociationProperty;
        }

        #region Canvas Code behind stuff for Wizard Page

        /// <summary>
        /// Gets and sets the modal window for this canvas
        /// </summary>
        public IModalWindow CanvasModalWindow
        {
            get { return _canvasModalWindow; }
            set { _canvasModalWindow = value; }
        }

        /// <summary>
        /// Gets/Sets the popup title string
        /// </summary>
        public string PopupTitleString
        {
            get { return _popupTitleString; }
            set { _popupTitleString = value; }
        }

        /// <summary>
        /// Occurs when the wizard page is loaded and initializes the rendering control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BindingCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // BindingObject must be a K2FieldPart here; any other type throws
            // InvalidCastException.
            tbSmartObject.Text = ((K2FieldPart)_processAssociation.BindingObject).Text;

            // Get the properties of the binding object
            foreach (Design.Property m in _processAssociation.BindingObject.Properties.Properties.Values)
            {
                ComboBoxItem i = new ComboBoxItem();
                // The Property is kept in Tag so OK can store its Name, while the list shows only
                // DisplayName.
                i.Tag = m;
                i.Content = m.DisplayName;
                cboParameterName.Items.Add(i);

                // Display names match case-insensitively. If several match, the last one wins.
                // With no properties at all, the text stays empty.
                if (string.Equals(m.DisplayName, _processAssociationProperty.BindingPropertyDisplayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    cboParameterName.Text = m.DisplayName;
                }
                else if (string.IsNullOrEmpty(cboParameterName.Text))
                {
                    // The placeholder is not added as an item, so non-empty Text does not prove a
                    // choice; OK also checks SelectedIndex and SelectedItem.
                    cboParameterName.Text = RS.lblSelectProperty;
                }
            }

            // Validation runs only when the canvas sits directly in an IModalWindow. Unloaded
            // removes the same handlers, so a reload does not subscribe twice.
            if (this.Parent is IModalWindow)
            {
                ((IModalWindow)this.Parent).OKClicked += CanvasModalWindow_OKClicked;
                ((IModalWindow)this.Parent).CancelClicked += CanvasModalWindow_CancelClicked;
            }

            // Set the focus so it is in the right position and does not use the focus of the parent details page
            cboParameterName.Focus();
        }

        /// <summary>
        /// Unwires a sender from events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BindingCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.Parent is IModalWindow)
            {
                ((IModalWindow)this.Parent).OKClicked -= CanvasModalWindow_OKClicked;
                ((IModalWindow)this.Parent).CancelClicked -= CanvasModalWindow_CancelClicked;
            }
        }

        /// <summary>
        /// This method is used to get all the styles from the wizard framework and also assign the specific ca specific style keys.  This method is defined in the C# behind to ovveride the OnInitialized style in the WPF
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Shared resources load first, and the label texts are set after them.
            Common.InitializeResources(this);

            // Now, the BindingCanvas extensions, set labels..
            lblSmartObject.Content = RS.lblSmartObject;
            lblParameterName.Content = RS.lblParameterName;
        }

        /// <summary>
        /// Modal window cancel clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void CanvasModalWindow_CancelClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
        }

        /// <summary>
        /// Modal window OK clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void CanvasModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            if (string.IsNullOrEmpty(cboParameterName.Text))
            {
                _canvasModalWindow.ShowK2Error(cboParameterName, RS.lblErrorSOProperty);
                e.Cancelled = true;
            }

            if (cboParameterName.SelectedIndex < 0)
            {
                _canvasModalWindow.ShowK2Error(cboParameterName, RS.lblErrorSOProperty);
                e.Cancelled = true;
            }

            // Only this check returns early, because the lines below read SelectedItem; the
            // earlier checks just cancel.
            if (cboParameterName.SelectedItem == null)
            {
                _canvasModalWindow.ShowK2Error(cboParameterName, RS.lblErrorSOProperty);
                e.Cancelled = true;
                return;
            }

            // Items are always ComboBoxItems with a Design.Property in Tag, as built in Loaded.
            ComboBoxItem cbIFrom = cboParameterName.SelectedItem as ComboBoxItem;
            var item = cbIFrom.Tag as Design.Property;
            // DisplayName is stored as well, since Loaded re-selects the entry by display name.
            _processAssociationProperty.BindingProperty = item.Name;
            _processAssociationProperty.BindingPropertyDisplayName = item.DisplayName;
        }
        #endregion
    }
}
