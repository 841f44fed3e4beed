/*
 * Boolean initial-value editor for the data field form: a True/False combo box built in code, read
 * back as a bool and written into the bound field's Value when Update runs.
 */
using System.Windows.Controls;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    /// <summary>
    /// Interaction logic for InitialValueBoolean2.xaml
    /// </summary>
    public partial class InitialValueBoolean2 : UserControl, IInitialValue
    {
        DataField _dataField;

        ComboBox _cboBool;

        #region Constructor(s)
        public InitialValueBoolean2()
        {
            InitializeComponent();

            _cboBool = new ComboBox();
            _cboBool.Margin = new System.Windows.Thickness(4, 0, 4, 0);
            ComboBoxItem cmboItemTrue = new ComboBoxItem();
            ComboBoxItem cmboItemFalse = new ComboBoxItem();
            cmboItemTrue.Content = "True";
            // True is preselected, so a Boolean field defaults to true unless Value is set.
            cmboItemTrue.IsSelected = true;
            cmboItemFalse.Content = "False";
            _cboBool.Items.Add(cmboItemTrue);
            _cboBool.Items.Add(cmboItemFalse);
            _cboBool.Height = 26;
            DockPanel.SetDock(_cboBool, Dock.Top);
            DockPanel.SetDock(this, Dock.Top);
            base.AddChild(_cboBool);
        }
        #endregion

        #region Interface Implementations

        public DataField DataField
        {
            get { return _dataField; }
            set { _dataField = value; }
        }

        public bool Value
        {
            // The combo text is the selected item's content, "True" or "False", both of which
            // bool.Parse accepts.
            get { return bool.Parse(_cboBool.Text); }
            set 
            {
                // bool.TrueString and bool.FalseString match the item contents, so setting Text
                // selects the matching item.
                if (value)
                    _cboBool.Text = bool.TrueString;
                else
                    _cboBool.Text = bool.FalseString;
            }
        }

        void IInitialValue.Update()
        {
            // The form sets DataField before calling this, because a null field would throw here.
            _dataField.Value = this.Value;
        }

        bool IInitialValue.Validate()
        {
            // Only two choices exist and both parse, so there is nothing to reject.
            return true;
        }
        #endregion

    }
}
