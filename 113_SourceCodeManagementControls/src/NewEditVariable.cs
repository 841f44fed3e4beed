/*
 * Provides an editor page for creating or editing a model variable: its name, description, data
 * type and a typed value. The host calls SetProvider and then Activate. Activate fills the type
 * list and, when a variable was passed in, loads its fields and locks the type. Changing the
 * selected type shows one of three value panels that sit at the same spot: text, date or
 * true/false. Finish rejects a name already used by another Variable in the same namespace, builds
 * a ValueRef from the visible panel, then creates or updates the variable and adds it to the model
 * when it has no Model yet. ComboItem pairs a display label with a DataType for the type list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SourceCode.Management.Controls.Framework;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    [UIResizeOverride]
    public class NewEditVariable : UserControl, IPage
    {
        private IServiceProvider _provider;
        private IUIFrameworkService _uiService;
        /// <summary>
        /// The variable being edited, or null for a new one until Finish creates it; the Variable
        /// property returns it after Finish.
        /// </summary>
        private Variable _variable;
        private Model _model;
        /// <summary>
        /// Chooses which duplicate-name check Finish runs.
        /// </summary>
        private bool _isEdit;
        /// <summary>
        /// When set, Activate disables the name and description boxes so only the value can change.
        /// </summary>
        private bool _isDeployment;

        private IContainer components;
        private Label label1;
        private Label label2;
        private TextBox txtName;
        private TextBox txtDescription;
        private Label label3;
        private ComboBox cbTypes;
        private Panel pnlTextbox;
        private Button btnNewGuid;
        private TextBox txtNewValue;
        private Panel pnlCalendar;
        private DateTimePicker dateTimePicker1;
        private Panel pnlBoolean;
        private RadioButton rdoNo;
        private RadioButton rdoYes;
        private Label label4;
        private CheckBox emptyDateTimeCheckBox;

        public NewEditVariable(Model model)
        {
            _model = model;
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the model-only constructor, so InitializeComponent runs before the variable is
        /// stored.
        /// </summary>
        public NewEditVariable(Variable variable, Model model) : this(model)
        {
            _variable = variable;
        }

        public NewEditVariable(Variable variable, Model model, bool isEdit, bool isDeployment)
            : this(variable, model)
        {
            _isDeployment = isDeployment;
            _isEdit = isEdit;
        }

        public Variable Variable
        {
            get { return _variable; }
        }

        /// <summary>
        /// Fills the visible value editor from a stored value. A date of DateTime.MinValue counts
        /// as empty, which matches what Finish stores when the Empty Date box is checked, so an
        /// empty date survives a save and reload. A boolean is read by parsing its ToString text,
        /// such as "True".
        /// </summary>
        private void PopulateValueByType(object value, DataType type)
        {
            if (type == DataType.datetime)
            {
                if (value == null || (value is DateTime && (DateTime)value == DateTime.MinValue))
                {
                    // The picker still needs a valid date, so it gets the current time, while the
                    // checked box disables it and marks the value as empty.
                    dateTimePicker1.Value = DateTime.Now;
                    emptyDateTimeCheckBox.Checked = true;
                }
                else
                {
                    dateTimePicker1.Value = (DateTime)value;
                    emptyDateTimeCheckBox.Checked = false;
                }
            }
            else if (type == DataType.boolean)
            {
                if (value == null)
                {
                    // Only the False option is cleared, so True keeps its designer default of
                    // checked.
                    rdoNo.Checked = false;
                    return;
                }
                if (bool.Parse(value.ToString()))
                    rdoYes.Checked = true;
                else
                    rdoNo.Checked = true;
            }
            else
            {
                if (value == null)
                {
                    txtNewValue.Text = string.Empty;
                    return;
                }
                txtNewValue.Text = value.ToString();
            }
        }

        /// <summary>
        /// A new list is built on each Activate; the list order is the order shown in the
        /// drop-down.
        /// </summary>
        private List<ComboItem> GetTypesDataSet()
        {
            return new List<ComboItem>
                {
                    new ComboItem("Boolean", DataType.boolean),
                    new ComboItem("Date", DataType.datetime),
                    new ComboItem("Decimal", DataType.number),
                    new ComboItem("Double", DataType.real),
                    new ComboItem("GUID", DataType.guid),
                    new ComboItem("Integer", DataType.int32),
                    new ComboItem("Long", DataType.int64),
                    new ComboItem("String", DataType.@string),
                    new ComboItem("XML", DataType.xml)
                };
        }
        /// <summary>
        /// The three value panels overlap at (105,156), so all are hidden and then only the
        /// matching one is shown. The value text is cleared on every type change, which is why
        /// Activate selects the type before it fills in the value.
        /// </summary>
        private void cbTypes_SelectedValueChanged(object sender, EventArgs e)
        {
            pnlCalendar.Visible = false;
            pnlBoolean.Visible = false;
            pnlTextbox.Visible = false;
            btnNewGuid.Visible = false;
            txtNewValue.Width = 375;
            txtNewValue.Text = "";

            switch (((ComboItem)cbTypes.SelectedItem).Value)
            {
                case DataType.datetime:
                    pnlCalendar.Visible = true;
                    break;
                case DataType.boolean:
                    pnlBoolean.Visible = true;
                    break;
                case DataType.guid:
                    pnlTextbox.Visible = true;
                    btnNewGuid.Visible = true;
                    // The text box narrows from 375 to 291 so the New GUID button at x=297 fits
                    // beside it.
                    txtNewValue.Width = 291;
                    break;
                default:
                    pnlTextbox.Visible = true;
                    break;
            }
        }

        private void btnNewGuid_Click(object sender, EventArgs e)
        {
            txtNewValue.Text = Guid.NewGuid().ToString();
        }

        public bool SetMinimumSizeToInitialSize { get; set; }

        public bool ValidateCancel()
        {
            return true;
        }

        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        public void SetProvider(IServiceProvider parentProvider)
        {
            _provider = parentProvider;
            // Finish and the name-change handler both use _uiService, so this must run before
            // Activate, which sets the name text for an existing variable.
            _uiService = _provider != null ? _provider.GetRequiredService<IUIFrameworkService>() : null;
        }

        public void Activate()
        {
            if (_isDeployment)
            {
                txtName.Enabled = false;
                txtDescription.Enabled = false;
            }
            // Sets the new-variable caption first; an existing variable replaces it below.
            Text = Resources.VariablesNewVariableDisplay;
            // DisplayMember and ValueMember name ComboItem properties, so SelectedValue yields a
            // DataType.
            cbTypes.DataSource = GetTypesDataSet();
            cbTypes.DisplayMember = "Display";
            cbTypes.ValueMember = "Value";

            if (_variable != null)
            {
                Text = Resources.VariablesEditVariablesDisplay;
                txtName.Text = _variable.Name;
                txtDescription.Text = _variable.Description;
                // The return type name is parsed with Enum.Parse, which is case-sensitive, so it
                // must match a DataType member name exactly (for example "datetime").
                cbTypes.SelectedValue = (DataType)Enum.Parse(typeof(DataType), _variable.ReturnType.Name);
                if (_variable.Value == null)
                    PopulateValueByType(null, (DataType)Enum.Parse(typeof(DataType), _variable.ReturnType.Name));
                else
                    PopulateValueByType(_variable.Value.GetValueRefFromReference().Value,
                                        (DataType)Enum.Parse(typeof(DataType), _variable.ReturnType.Name));
                // The type cannot change while editing, because Finish never replaces the TypeRef
                // of an existing variable.
                cbTypes.Enabled = false;
            }
        }

        bool IPage.ValidateClose()
        {
            return ValidateCancel();
        }

        public void Deactivate()
        {

        }

        public bool IsDirty
        {
            get
            {
                return false;
            }
        }

        public bool Cancel()
        {
            return true;
        }

        public bool Finish()
        {
            try
            {
                // A new variable goes into the default namespace; an existing one keeps its own.
                // Both duplicate checks compare within this namespace.
                var variableNS = _variable != null ? _variable.Namespace : "urn:SourceCode/ModelVariables";
                // For a new variable, any Variable in the model whose name matches ignoring case
                // (for example "Total" against "total") blocks the save.
                if (_isEdit == false && _model.Members.Where(x =>
                    (x is Variable &&
                        x.Name.Equals(txtName.Text, StringComparison.OrdinalIgnoreCase) &&
                        x.Namespace.Equals(variableNS, StringComparison.Ordinal)))
                    .Any())
                {
                    _uiService.ShowError(null, string.Format(Resources.VariableExists, txtName.Text), FindForm());
                    return false;
                }
                // For an edit, the duplicate check runs only if the name differs from the current
                // one by ordinal comparison.
                if (_isEdit && _variable.Name.Equals(txtName.Text) == false &&
                    _model.Members.Where(x =>
                    (x is Variable &&
                        x.Name.Equals(txtName.Text, StringComparison.OrdinalIgnoreCase) &&
                        x.Namespace.Equals(variableNS, StringComparison.Ordinal)))
                    .Any())
                {
                    _uiService.ShowError(null, string.Format(Resources.VariableExists, txtName.Text), FindForm());
                    return false;
                }

                // Builds the value from whichever editor the selected type uses.
                var type = ((ComboItem)cbTypes.SelectedItem).Value;
                ValueRef valref = null;
                if (type == DataType.datetime)
                {
                    if (emptyDateTimeCheckBox.Checked)
                        valref = new ValueRef(DateTime.MinValue);
                    else
                        valref = new ValueRef(dateTimePicker1.Value);
                }
                else if (type == DataType.boolean)
                {
                    valref = new ValueRef(rdoYes.Checked);
                }
                else if (type == DataType.guid)
                {
                    // Text that is not a GUID, including empty text, makes the Guid constructor
                    // throw a FormatException, which the first catch reports.
                    valref = new ValueRef(new Guid(txtNewValue.Text));
                }
                else
                {
                    // Empty text is stored as a plain string value; other text is passed with its
                    // DataType for conversion.
                    if (string.IsNullOrEmpty(txtNewValue.Text))
                    {
                        valref = new ValueRef(txtNewValue.Text);
                    }
                    else
                    {
                        valref = new ValueRef((DataType)cbTypes.SelectedValue, txtNewValue.Text);
                    }
                }

                if (_variable == null)
                {
                    // A new variable gets its TypeRef from the selected type; an existing variable
                    // keeps its type and gets only a new name, description and value.
                    _variable = new Variable(txtName.Text, variableNS,
                                             new TypeRef((DataType)cbTypes.SelectedValue), valref);
                    _variable.Description = txtDescription.Text;
                }
                else
                {
                    _variable.Description = txtDescription.Text;
                    _variable.Name = txtName.Text;
                    _variable.Value = valref;
                }
                // Adds the variable to the model only when its Model is null; one whose Model is
                // already set is left as is.
                if (_variable.Model == null)
                    _model.Members.Add(_variable);
                return true;
            }
            catch (FormatException ex)
            {
                // Wraps a conversion failure with the entered text and the type's display name,
                // then shows a shorter message. Returning false reports that the page did not
                // finish.
                Exception exception = new Exception(string.Format(Resources.VariableCastErrorMessage, txtNewValue.Text,
                    ((ComboItem)cbTypes.SelectedItem).Display), ex);
                _uiService.ShowError(exception, string.Format(Resources.VariableCastShortErrorMessage, ((ComboItem)cbTypes.SelectedItem).Display), FindForm());
                return false;
            }
            catch (Exception ex)
            {
                _uiService.ShowError(ex, ex.Message, FindForm());
                return false;
            }
        }

        public string Description
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int HelpID { get; set; }

        public object GetService(Type serviceType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only a non-empty name is required here; the value and name uniqueness are checked later
        /// in Finish.
        /// </summary>
        public bool ValidateAccept()
        {
            if (string.IsNullOrEmpty(txtName.Text))
                return false;
            return true;
        }
        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // This also fires when Activate loads an existing name, so _uiService must already be
            // set.
            _uiService.SetUIDirty();
        }

        private void emptyDateTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // While the box is checked, the picker cannot be edited, because its date is ignored.
            dateTimePicker1.Enabled = !emptyDateTimeCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Drops the references to the variable and the model once the control is disposed.
            _variable = null;
            _model = null;
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.txtName = new TextBox();
            this.txtDescription = new TextBox();
            this.label3 = new Label();
            this.cbTypes = new ComboBox();
            this.pnlTextbox = new Panel();
            this.btnNewGuid = new Button();
            this.txtNewValue = new TextBox();
            this.pnlCalendar = new Panel();
            this.emptyDateTimeCheckBox = new CheckBox();
            this.dateTimePicker1 = new DateTimePicker();
            this.pnlBoolean = new Panel();
            this.rdoNo = new RadioButton();
            this.rdoYes = new RadioButton();
            this.label4 = new Label();
            this.pnlTextbox.SuspendLayout();
            this.pnlCalendar.SuspendLayout();
            this.pnlBoolean.SuspendLayout();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(5, 7);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Name:";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(5, 36);
            this.label2.Name = "label2";
            this.label2.Size = new Size(64, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Description:";
            //
            // txtName
            //
            this.txtName.Location = new Point(105, 7);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(375, 21);
            this.txtName.TabIndex = 1;
            this.txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
            //
            // txtDescription
            //
            this.txtDescription.Location = new Point(105, 33);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new Size(375, 90);
            this.txtDescription.TabIndex = 3;
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(5, 132);
            this.label3.Name = "label3";
            this.label3.Size = new Size(35, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Type:";
            //
            // cbTypes
            //
            this.cbTypes.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTypes.FormattingEnabled = true;
            this.cbTypes.Location = new Point(105, 129);
            this.cbTypes.Name = "cbTypes";
            this.cbTypes.Size = new Size(375, 21);
            this.cbTypes.TabIndex = 5;
            this.cbTypes.SelectedValueChanged += new EventHandler(this.cbTypes_SelectedValueChanged);
            //
            // pnlTextbox
            //
            this.pnlTextbox.Controls.Add(this.btnNewGuid);
            this.pnlTextbox.Controls.Add(this.txtNewValue);
            this.pnlTextbox.Location = new Point(105, 156);
            this.pnlTextbox.Name = "pnlTextbox";
            this.pnlTextbox.Size = new Size(375, 41);
            this.pnlTextbox.TabIndex = 8;
            this.pnlTextbox.TabStop = true;
            this.pnlTextbox.Visible = false;
            //
            // btnNewGuid
            //
            this.btnNewGuid.Location = new Point(297, 1);
            this.btnNewGuid.Name = "btnNewGuid";
            this.btnNewGuid.Size = new Size(75, 23);
            this.btnNewGuid.TabIndex = 1;
            this.btnNewGuid.Text = Resources.ButtonNewGuidTitle;
            this.btnNewGuid.UseVisualStyleBackColor = true;
            this.btnNewGuid.Visible = false;
            this.btnNewGuid.Click += new EventHandler(this.btnNewGuid_Click);
            //
            // txtNewValue
            //
            this.txtNewValue.Location = new Point(0, 0);
            this.txtNewValue.Name = "txtNewValue";
            this.txtNewValue.Size = new Size(291, 21);
            this.txtNewValue.TabIndex = 0;
            //
            // pnlCalendar
            //
            this.pnlCalendar.Controls.Add(this.emptyDateTimeCheckBox);
            this.pnlCalendar.Controls.Add(this.dateTimePicker1);
            this.pnlCalendar.Location = new Point(105, 156);
            this.pnlCalendar.Name = "pnlCalendar";
            this.pnlCalendar.Size = new Size(375, 41);
            this.pnlCalendar.TabIndex = 7;
            this.pnlCalendar.Visible = false;
            //
            // emptyDateTimeCheckBox
            //
            this.emptyDateTimeCheckBox.AutoSize = true;
            this.emptyDateTimeCheckBox.Location = new Point(3, 2);
            this.emptyDateTimeCheckBox.Name = "emptyDateTimeCheckBox";
            this.emptyDateTimeCheckBox.Size = new Size(82, 17);
            this.emptyDateTimeCheckBox.TabIndex = 4;
            this.emptyDateTimeCheckBox.Text = "Empty Date";
            this.emptyDateTimeCheckBox.UseVisualStyleBackColor = true;
            this.emptyDateTimeCheckBox.CheckedChanged += new EventHandler(this.emptyDateTimeCheckBox_CheckedChanged);
            //
            // dateTimePicker1
            //
            this.dateTimePicker1.Format = DateTimePickerFormat.Short;
            this.dateTimePicker1.Location = new Point(91, 0);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new Size(116, 21);
            this.dateTimePicker1.TabIndex = 0;
            //
            // pnlBoolean
            //
            this.pnlBoolean.Controls.Add(this.rdoNo);
            this.pnlBoolean.Controls.Add(this.rdoYes);
            this.pnlBoolean.Location = new Point(105, 156);
            this.pnlBoolean.Name = "pnlBoolean";
            this.pnlBoolean.Size = new Size(375, 41);
            this.pnlBoolean.TabIndex = 6;
            this.pnlBoolean.Visible = false;
            //
            // rdoNo
            //
            this.rdoNo.AutoSize = true;
            this.rdoNo.Location = new Point(53, 0);
            this.rdoNo.Name = "rdoNo";
            this.rdoNo.Size = new Size(50, 17);
            this.rdoNo.TabIndex = 0;
            this.rdoNo.Text = "False";
            this.rdoNo.UseVisualStyleBackColor = true;
            //
            // rdoYes
            //
            this.rdoYes.AutoSize = true;
            this.rdoYes.Checked = true;
            this.rdoYes.Location = new Point(0, 0);
            this.rdoYes.Name = "rdoYes";
            this.rdoYes.Size = new Size(47, 17);
            this.rdoYes.TabIndex = 0;
            this.rdoYes.TabStop = true;
            this.rdoYes.Text = "True";
            this.rdoYes.UseVisualStyleBackColor = true;
            //
            // label4
            //
            this.label4.AutoSize = true;
            this.label4.Location = new Point(5, 159);
            this.label4.Name = "label4";
            this.label4.Size = new Size(37, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Value:";
            //
            // NewEditVariable
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.cbTypes);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pnlCalendar);
            this.Controls.Add(this.pnlBoolean);
            this.Controls.Add(this.pnlTextbox);
            this.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Name = "NewEditVariable";
            this.Size = new Size(483, 199);
            this.pnlTextbox.ResumeLayout(false);
            this.pnlTextbox.PerformLayout();
            this.pnlCalendar.ResumeLayout(false);
            this.pnlCalendar.PerformLayout();
            this.pnlBoolean.ResumeLayout(false);
            this.pnlBoolean.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// The type list binds to the property names "Display" and "Value" as strings in Activate, so
    /// renaming either property breaks that binding.
    /// </summary>
    public class ComboItem
    {
        public string Display { get; set; }
        public DataType Value { get; set; }
        public ComboItem(string display, DataType value)
        {
            Display = display;
            Value = value;
        }
    }
}
