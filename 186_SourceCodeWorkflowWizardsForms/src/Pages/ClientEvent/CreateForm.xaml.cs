/*
 * Gathers the name, category and parameter list for a new form inside a modal window. Parameters
 * live in an observable collection bound to lstParameters, so each add or remove shows up in the
 * list at once. Validation checks that a name is given and that no form with that name exists yet,
 * using a FormsManager opened with the connection string. It also checks that each parameter has a
 * name, and every failure is reported rather than just the first. Deactivation copies the name and
 * category into PageName and Category for the caller to read. Modal must be assigned before the
 * text boxes change or validation runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.ObjectModel;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Wizards.Forms.Resources;
using SourceCode.Workflow.Authoring;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Forms.Management;
using SourceCode.Workflow.VisualDesigners;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Class handling page for creation of new Client Forms.
    /// </summary>
    public partial class CreateForm : ClientEventWizardPageBase
    {
       /// <summary>
       /// Used only in OnValidate, to open the FormsManager that checks for a duplicate form name.
       /// </summary>
       private string _connectionString;
       private ObservableCollection<FormParameter> _params;

       public CreateForm(string connectionString)
       {
           this.InitializeComponent();
           this.InitializeResources();

           this._connectionString = connectionString;
           this._params = new ObservableCollection<FormParameter>();
           // Binding the list to the collection itself means btnAdd, btnRemove and btnRemoveAll
           // only need to change _params.
           this.lstParameters.DataContext = _params;
       }

        /// <summary>
        /// Both OnValidate and SetOkButtonState call through this property, so a null value throws
        /// NullReferenceException there.
        /// </summary>
        public IModalWindow Modal { get; set; }

       public ObservableCollection<FormParameter> Parameters
       {
           get { return _params; }
       }

        /// <summary>
        /// PageName and Category stay null until OnDeactivate runs.
        /// </summary>
        public string PageName { get; private set; }

        public string Category { get; private set; }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        protected override void InitializeResources()
        {
            base.InitializeResources();

            this.lblFormName.Content = Strings.lblFormName;
            this.lblCategory.Content = Strings.lblCategory;
            this.colParameterName.Header = Strings.colParameterName;
            this.colDefaultValue.Header = Strings.colDefaultValue;
            this.colParameterType.Header = Strings.colParameterType;

            this.btnAdd.SetContent(Strings.btnAdd, this.GetImage(Images.Add));
            this.btnRemove.SetContent(Strings.btnRemove, this.GetImage(Images.Remove));
            this.btnRemoveAll.SetContent(Strings.btnRemoveAll, this.GetImage(Images.RemoveAll));
        }

        protected override bool OnValidate()
        {
            // The flag only accumulates failures instead of returning early, so every empty or
            // duplicate field gets its own error.
            bool isValid = true;

            if (this.txtFormName.IsEmpty)
            {
                Modal.ShowK2Error(this.txtFormName, Strings.errPleaseSupplyValue);
                isValid = false;
            }
            else
            {
                // The using block disposes the manager after the one existence check.
                using (FormsManager mgr = new FormsManager())
                {
                    mgr.Open(this._connectionString);

                    if (mgr.CheckFormExists(this.txtFormName.K2Field.DesignTimeValue))
                    {
                        Modal.ShowK2Error(this.txtFormName, string.Format(Strings.errFormExists, this.txtFormName.K2Field.DesignTimeValue));
                        isValid = false;
                    }
                }
            }

            // Only parameter names are required. Default values may be left empty.
            foreach (FormParameter parameter in this.lstParameters.Items)
            {
                if (parameter.Name.K2TextBox.IsEmpty)
                {
                    Modal.ShowK2Error(parameter.Name.K2TextBox, Strings.errPleaseSupplyValue);
                    isValid = false;
                } 							
            }

            return isValid;
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        /// <returns></returns>
        protected override bool OnDeactivate()
        {
            // These values are captured as the page closes, so the caller reads them after
            // deactivation.
            this.PageName = this.txtFormName.DesignTimeValue;
            this.Category = this.txtCategory.DesignTimeValue;
            return base.OnDeactivate();
        }

        #region Event Handlers
        private void txtFormName_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetOkButtonState();
        }

        private void txtCategory_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SetOkButtonState();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            K2TextBoxWrapper name = new K2TextBoxWrapper(new K2Field());
            // Each wrapper gets its own handler, so name boxes become required while default value
            // boxes stay optional. In both, drag and drop is disabled once the real textbox
            // exists.
            name.K2TextBoxReferenceUpdated += new EventHandler(this.FormParameterValue_K2TextBoxReferenceUpdated);

            K2TextBoxWrapper value = new K2TextBoxWrapper(new K2Field());
            value.K2TextBoxReferenceUpdated += new EventHandler(this.DefaultValue_K2TextBoxReferenceUpdated);

            _params.Add(new FormParameter(name, value));
        }

        private void FormParameterValue_K2TextBoxReferenceUpdated(object sender, EventArgs e)
        {           
            K2TextBoxWrapper txt = sender as K2TextBoxWrapper;
            txt.K2TextBox.IsRequired = true;
            txt.K2TextBox.AllowDrop = false;
        }

        private void DefaultValue_K2TextBoxReferenceUpdated(object sender, EventArgs e)
        {          
            K2TextBoxWrapper txt = sender as K2TextBoxWrapper;
            txt.K2TextBox.IsRequired = false;
            txt.K2TextBox.AllowDrop = false;
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            ModalWindowButtonTypes result = WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Warning, Strings.strWarning, Strings.wrnRemoveSelectedMappings, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);

            if (result == ModalWindowButtonTypes.Yes)
            {
                // The selected items are copied to a separate list first. Removing an item from
                // the bound collection also takes it out of SelectedItems, which would break
                // enumeration of that live collection.
                List<FormParameter> toRemove = new List<FormParameter>();
                foreach (FormParameter parameter in this.lstParameters.SelectedItems)
                {
                    toRemove.Add(parameter);
                }

                foreach (FormParameter parameter in toRemove)
                {
                    this._params.Remove(parameter);
                }        
            }
        }

        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            ModalWindowButtonTypes result = WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Warning, Strings.strWarning, Strings.wrnRemoveAllMappings, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No);

            if (result == ModalWindowButtonTypes.Yes)
            {
                this._params.Clear();
            }
        }

        private void lstParameters_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so Remove is enabled only while at
            // least one row is selected.
            this.btnRemove.IsEnabled = !(this.lstParameters.SelectedIndex == -1);
        }
        #endregion

        #region Helper Methods
        private System.Windows.Controls.Image GetImage(System.Drawing.Bitmap image)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            // The GDI bitmap is converted to an image source that WPF can display.
            img.Source = CommonMethods.CreateBitmapFromSource(image, System.Drawing.Imaging.ImageFormat.Png);
            return img;
        }

        private void SetOkButtonState()
        {
            // OK is enabled only when both the form name and the category are non-empty. Both text
            // boxes call this method on every text change.
            if (!this.txtFormName.IsEmpty && !this.txtCategory.IsEmpty)
            {
                this.Modal.EnableButton(ModalWindowButtonTypes.OK);
            }
            else
            {
                this.Modal.DisableButton(ModalWindowButtonTypes.OK);
            }
        }
        #endregion

    }
}
