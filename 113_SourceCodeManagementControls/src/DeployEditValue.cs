/*
 * Lets a user view and change one property value inside a dialog host. Activate reads the property
 * from the node and takes its data type from the referenced value, or from the return type when no
 * value is set. It then shows the current value and makes one of three editor panels visible.
 * NewValue converts to and from whichever editor matches that type, so reading it gives a bool, a
 * DateTime or a string. Activate must run before NewValue is used, since it sets the type.
 * SetProvider should come first, because setting the text editor can fire a handler that calls the
 * host service.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Models;
using SourceCode.Management.Controls.Framework;

namespace SourceCode.Management.Controls
{
    public partial class DeployEditValue : System.Windows.Forms.UserControl, IPage
    {
        /// <summary>
        /// Set only in Activate; before that it keeps its default value, which still decides how
        /// NewValue maps to the editors.
        /// </summary>
        private DataType _dataType;
        private PropertyViewPropertyNode _node;
        private IServiceProvider _provider;
        private IDialogHostService _hostService;

        public DeployEditValue(PropertyViewPropertyNode node)
        {
            InitializeComponent();
            _node = node;
        }

        private object _currentValue;

        public object CurrentValue
        {
            get
            {
                return _currentValue;
            }

            set
            {
                _currentValue = value;

                // Null and DateTime.MinValue both count as no value and show the empty-value text;
                // MinValue is also what NewValue returns for an empty date.
                if (_currentValue == null || (_currentValue is DateTime && (DateTime)_currentValue == DateTime.MinValue))
                {
                    txtCurrentValue.Text = Resources.EmptyValue;
                }
                else
                {
                    txtCurrentValue.Text = Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                // Seeds the editor with the current value, so a dialog accepted unchanged returns
                // it again, converted through the editor's type.
                NewValue = value;
            }
        }

        public object NewValue
        {
            get
            {
                switch (_dataType)
                {
                    case DataType.YesNo:
                        // The setter always leaves rdoYes and rdoNo opposite, so rdoYes alone
                        // gives the result.
                        return rdoYes.Checked;
                    case DataType.DateTime:
                        if (emptyDateTimeCheckBox.Checked)
                        {
                            return DateTime.MinValue;
                        }
                        return dateTimePicker1.Value;
                    default:
                        return txtNewValue.Text;
                }
            }

            set
            {
                DataType dataType = _dataType;
                switch (dataType)
                {
                    case DataType.YesNo:
                        if (value == null)
                        {
                            rdoNo.Checked = false;
                        }
                        else
                        {
                            // Non-bool values go through invariant-culture conversion, e.g. the
                            // string "False" checks rdoNo; a string Convert.ToBoolean cannot parse
                            // throws, and a null value leaves True selected.
                            rdoNo.Checked = !((value is bool) ? (bool)value : Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                        }
                        rdoYes.Checked = !rdoNo.Checked;
                        return;

                    case DataType.DateTime:
                        if (value == null)
                        {
                            value = DateTime.MinValue;
                        }
                        DateTime dt = (value is DateTime) ? (DateTime)value : Convert.ToDateTime(value, CultureInfo.InvariantCulture);

                        // The checkbox handler disables the picker while this box is checked.
                        emptyDateTimeCheckBox.Checked = (dt == DateTime.MinValue);

                        if (emptyDateTimeCheckBox.Checked)
                        {
                            // The picker cannot hold DateTime.MinValue, so it gets the current
                            // time instead; NewValue ignores the picker while the empty box is
                            // checked.
                            dateTimePicker1.Value = DateTime.Now;
                        }
                        else
                        {
                            dateTimePicker1.Value = dt;
                        }
                        return;

                    default:
                        if (value == null)
                        {
                            txtNewValue.Text = "";
                        }
                        else
                        {
                            // Any other type is shown as its invariant-culture string, e.g. a
                            // number 1.5 becomes "1.5" whatever the user's locale.
                            txtNewValue.Text = (value is string) ? (string)value : Convert.ToString(value, CultureInfo.InvariantCulture);
                        }
                        return;
                }
            }
        }

        private void btnNewGuid_Click(object sender, EventArgs e)
        {
            // Replaces the text with a new GUID in its default hyphenated form; this raises
            // TextChanged like typing does.
            txtNewValue.Text = Guid.NewGuid().ToString();
        }

        #region IPage Members

        public void SetProvider(IServiceProvider parentProvider)
        {
            _provider = parentProvider;
            if (_provider != null)
            {
                _hostService = _provider.GetRequiredService<IDialogHostService>();
            }
            else
            {
                _hostService = null;
            }
        }

        public void Activate()
        {
            Text = Resources.EditValueTitle;

            // The node must wrap a Property; any other item makes this cast throw.
            Property p = (Property)_node.UnderlyingItem;

            // Use the referenced value's type and value, and fall back to the property's return type
            // and a null value when no value is set.
            object value = null;
            if (p.Value != null)
            {
                ValueRef valueRef = p.Value.GetValueRefFromReference();
                _dataType = valueRef.DataType;
                value = valueRef.Value;
            }
            else
            {
                _dataType = p.ReturnType.DataType;
            }

            CurrentValue = value;

            // All panels share one location and start hidden, so only the chosen one is shown.
            // Guid widens the control to 457 so the New GUID button fits: panel at x 100 plus
            // button at 282 plus width 75 gives 457.
            System.Windows.Forms.Panel panelToShow = pnlTextbox;
            Width = 372;
            switch (_dataType)
            {
                case DataType.YesNo:
                    panelToShow = pnlBoolean;
                    break;

                case DataType.DateTime:
                    panelToShow = pnlCalendar;
                    break;

                case DataType.Guid:
                    Width = 457;
                    panelToShow = pnlTextbox;
                    btnNewGuid.Visible = true;
                    break;

                default:
                    panelToShow = pnlTextbox;
                    break;
            }
            panelToShow.Visible = true;

            Refresh();
        }

        public void Deactivate()
        {
        }

        public bool IsDirty
        {
            get { return false; }
        }

        public bool Cancel()
        {
            return true;
        }

        public bool SetMinimumSizeToInitialSize
        {
            get;
            set;
        }

        public bool Finish()
        {
            return true;
        }

        bool IPage.ValidateAccept()
        {
            // Boolean and date editors always hold a value; every other type needs non-empty text,
            // so an empty text box blocks accepting.
            switch (_dataType)
            {
                case (DataType.YesNo):
                    return true;

                case (DataType.DateTime):
                    return true;

                default:
                    return !String.IsNullOrEmpty(txtNewValue.Text);
            }
        }

        bool IPage.ValidateClose()
        {
            // Closing is allowed whenever cancelling is, and ValidateCancel always returns true.
            return ((IPage)this).ValidateCancel();
        }

        public string Description
        {
            get;
            set;
        }

        public int HelpID
        {
            get;
            set;
        }

        public object GetService(Type serviceType)
        {
            return null;
        }

        #endregion //IPage Members

        private void txtNewValue_TextChanged(object sender, EventArgs e)
        {
            // Lets the host re-check its buttons, since ValidateAccept depends on this text; it
            // relies on SetProvider having stored a host service.
            _hostService.RefreshButtonState();
        }

        public bool ValidateCancel()
        {
            return true;
        }

        private void emptyDateTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // An empty date disables the picker so its value cannot be edited while it is ignored.
            dateTimePicker1.Enabled = !emptyDateTimeCheckBox.Checked;
        }
    }
}
