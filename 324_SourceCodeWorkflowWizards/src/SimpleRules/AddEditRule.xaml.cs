/*
 * Drives a dialog that builds one rule. The rule compares a first variable with a second. Either
 * side may be an aggregate (Sum, Minimum, Maximum, Average or Count) over a list field, and a list
 * function with count data can be added. Initialize hooks the host window's OK and Cancel and
 * reloads the stored Expression through RefreshFromModel. As the user types into the field
 * controls or drops parts on them, handlers copy the contents into FirstField and SecondField and
 * re-run TestToggleLogicalFunction and the calc-box toggles. OK runs OnValidate and then
 * BuildExpression, which replaces Expression and closes the window. IsVariableComboBoxEnabled, set
 * from PluginContext, picks whether both variables live in the combo boxes or in the text boxes,
 * and every handler branches on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    public partial class AddEditRule
    {
        /// <summary>
        /// Picks, for both variables, whether cboFirstVar/cboSecondVar or txtFirstVar/txtSecondVar
        /// are read and written. PluginContext sets it true only for Event, Line or
        /// OutcomeSucceedingRule contexts that yield preset choices. ToggleComboBoxTextBox applies
        /// it to control visibility.
        /// </summary>
        private bool _isVariableComboBoxEnabled;
        private bool _isBooleanOperatorEnabled;
        private bool _isBooleanOperatorVisible;
        private bool _isLogicalFunctionEnabled;
        private bool _isLogicalFunctionVisible;
        private bool _isLogicalDataVisible;
        private bool _isLogicalDataEnabled;
        /// <summary>
        /// Working copies of the two variables. The TextChanged handlers refresh them, and
        /// OnValidate refreshes them again just before BuildExpression reads them. BuildExpression
        /// builds from these copies, not from the controls.
        /// </summary>
        private K2Field _firstField;
        private K2Field _secondField;
        /// <summary>
        /// The rule passed in and out. RefreshFromModel loads it into the controls, and
        /// BuildExpression overwrites it after a successful OK.
        /// </summary>
        private Expression _expression;
        private object _pluginContext;
        private IModalWindow _containerWindow;
        private LogicalOperator _selectedBooleanOperator;

        /// <summary>
        /// Runs as the last step of OnValidate, after every built-in check has passed. A false
        /// result from any handler keeps the dialog open.
        /// </summary>
        public event ValidateEventHandler Validate;
        /// <summary>
        /// The different CalcOptions available
        /// </summary>
        enum CalcOptions
        {
            /// <summary>
            /// The order matches the six items added to each calc combo box in the constructor.
            /// ValidateVariable casts SelectedIndex straight to this enum, so index 0 is None and
            /// index 5 is Count.
            /// </summary>
            None,
            Sum,
            Minimum,
            Maximum,
            Average,
            Count
        }

        public AddEditRule()
        {
            // Required to initialize variables
            InitializeComponent();
            // Fills cboBoolOp with And, Or and Xor items whose Tag holds the LogicalOperator.
            // OnValidate reads that Tag back into _selectedBooleanOperator.
            InitializeResource();

            // Toggle LogicData Calc Field on or off depending on the status of the TextBox
            txtLogicData.TextChanged += txtLogicData_TextChanged;
            // AddingFieldPart handlers return a bool that decides whether the part is accepted.
            // ToggleCalcOnAddingPart returns false when a list field is dropped into a box that
            // already holds content.
            txtLogicData.AddingFieldPart += txtLogicData_AddingFieldPart;

            cboLogicFunc.SelectionChanged +=cboLogicFunc_SelectionChanged;

            // Both boxes start disabled. They are enabled later by TestToggleLogicalFunction and
            // the calc-toggle helpers once the first variable holds a list field.
            cboLogicFunc.IsEnabled = false;
            cboFirstVarCalc.IsEnabled = false;

            Loaded += AddEditRule_Loaded;

            // Toggle First Var Calc Field on or off depending on the status of the TextBox/ComboBox
            txtFirstVar.TextChanged += txtFirstVar_TextChanged;
            txtFirstVar.AddingFieldPart += txtFirstVar_AddingFieldPart;

            // The combo boxes reuse the text-box handlers. Those handlers read whichever control
            // IsVariableComboBoxEnabled selects, not the sender, so only the visible control of
            // each pair matters.
            cboFirstVar.TextChanged += txtFirstVar_TextChanged;
            cboFirstVar.AddingFieldPart += txtFirstVar_AddingFieldPart;

            // Toggle Second Var Calc Field on or off depending on the status of the TextBox/ComboBox
            txtSecondVar.TextChanged += txtSecondVar_TextChanged;
            txtSecondVar.AddingFieldPart += txtSecondVar_AddingFieldPart;
            // Only the second variable filters drags this way. cboSecondVar_PreviewDragOver
            // refuses list parts, so a list can reach the second variable only in ways other than
            // dragging.
            txtSecondVar.PreviewDragOver += cboSecondVar_PreviewDragOver;

            cboSecondVar.TextChanged += txtSecondVar_TextChanged;
            cboSecondVar.AddingFieldPart += txtSecondVar_AddingFieldPart;
            cboSecondVar.PreviewDragOver += cboSecondVar_PreviewDragOver;

            txtFirstVar.ContextBrowserButton = cmdtxtFirstVar;
            cboFirstVar.ContextBrowserButton = cmdcboFirstVar;

            txtLogicData.ContextBrowserButton = cmdLogicData;

            txtSecondVar.ContextBrowserButton = cmdtxtSecondVar;
            cboSecondVar.ContextBrowserButton = cmdcboSecondVar;

            // Re-evaluates the logical function whenever the first calc box becomes enabled. A
            // calculation on the first variable and a list function are treated as alternatives.
            cboFirstVarCalc.IsEnabledChanged += cboFirstVarCalc_IsEnabledChanged;
            cboFirstVarCalc.SelectionChanged += cboFirstVarCalc_SelectionChanged;

            //cboFirstVarCalc
            cboFirstVarCalc.Items.Add("None");
            cboFirstVarCalc.Items.Add("Sum");
            cboFirstVarCalc.Items.Add("Minimum");
            cboFirstVarCalc.Items.Add("Maximum");
            cboFirstVarCalc.Items.Add("Average");
            cboFirstVarCalc.Items.Add("Count");

            // Index 0 is None, so no calculation is applied until the user picks one.
            cboFirstVarCalc.SelectedIndex = 0;

            //cboSecondVarCalc
            cboSecondVarCalc.Items.Add("None");
            cboSecondVarCalc.Items.Add("Sum");
            cboSecondVarCalc.Items.Add("Minimum");
            cboSecondVarCalc.Items.Add("Maximum");
            cboSecondVarCalc.Items.Add("Average");
            cboSecondVarCalc.Items.Add("Count");

            cboSecondVarCalc.SelectedIndex = 0;

            //cboLogicDataCalc
            cboLogicDataCalc.Items.Add("None");
            cboLogicDataCalc.Items.Add("Sum");
            cboLogicDataCalc.Items.Add("Minimum");
            cboLogicDataCalc.Items.Add("Maximum");
            cboLogicDataCalc.Items.Add("Average");
            cboLogicDataCalc.Items.Add("Count");

            cboLogicDataCalc.SelectedIndex = 0;

            // Runs before any field is loaded. The FirstField getter creates an empty K2Field, so
            // both the logical function flag and the logical data flag end up false.
            TestToggleLogicalFunction();
        }


        void cboFirstVarCalc_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Choosing any calculation other than None on a list that is neither a data field nor
            // an XML field turns the list function off in TestToggleLogicalFunction. That is why
            // the check re-runs on every selection.
            TestToggleLogicalFunction();
        }

        void cboFirstVarCalc_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
           // Only the transition to enabled is handled; disabling leaves the flags as they are.
           if(!cboFirstVarCalc.IsEnabled)
               return;

           // Enables the list function only while the calculation is None. A later
           // TestToggleLogicalFunction run may still override this from the field's type and
           // scope.
           if (cboFirstVarCalc.SelectedItem != null && cboFirstVarCalc.SelectedItem.ToString() == "None")
           {
               IsLogicalFunctionEnabled = true;
           }
           else
           {
               IsLogicalFunctionEnabled = false;
           }
        }

        bool txtLogicData_AddingFieldPart(object sender, K2FieldPart part)
        {
            // The logic data box has no combo-box twin, so it is passed to the shared helpers
            // directly.
            return ToggleCalcOnAddingPart(txtLogicData, cboLogicDataCalc, part);
        }

        void txtLogicData_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ToggleCalcOnTextChanged(txtLogicData, cboLogicDataCalc);
        }

        /// <summary>
        /// Called when the Preview Drag Over Event is fired, specifies which debris can be dropped. Used for Variable comboboxes
        /// </summary>
        private void cboSecondVar_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {

            // Only drags carrying this named format are inspected. Anything else gets
            // DragDropEffects.None, so the drop is refused.
            if (e.Data.GetDataPresent("CF_PERSISTABLEOBJECTFORMAT"))
            {
                // The payload is a serialized PersistableObject. It is loaded here only to look at
                // its type and list flag.
                var ms = (MemoryStream)e.Data.GetData("CF_PERSISTABLEOBJECTFORMAT");
                var sip = new SerializationInfoProvider();
                var o = (PersistableObject)sip.Load(ms);

                // A single non-list field part may be dropped. List parts and any other object
                // type are refused.
                if (o is K2FieldPart)
                {
                    if(!(o as K2FieldPart).IsList)
                        e.Effects = System.Windows.DragDropEffects.All;
                    else
                        e.Effects = System.Windows.DragDropEffects.None;
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }


        /// <summary>
        /// Called when the Part is added to the TextBox, Disables the Calc Options when a List Field is selected and vice versa
        /// </summary>
        bool txtSecondVar_AddingFieldPart(object sender, K2FieldPart part)
        {
            bool retVal;

            // A null part is refused here, before ToggleCalcOnAddingPart reads part.IsList.
            if (part == null)
                return false;

           // Routes to whichever control of the pair is currently in use, so the calc box follows
           // the visible field.
           if(IsVariableComboBoxEnabled)
               retVal = ToggleCalcOnAddingPart(cboSecondVar, cboSecondVarCalc, part);
           else
               retVal = ToggleCalcOnAddingPart(txtSecondVar, cboSecondVarCalc, part);

            return retVal;
        }

        void AddEditRule_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs once the visual tree is loaded. It shows the control pair that matches
            // IsVariableComboBoxEnabled and enables calc boxes for list fields already loaded by
            // RefreshFromModel.
            ToggleComboBoxTextBox();
        }

        /// <summary>
        /// Change state of calc fields when Logic Function Changes
        /// </summary>
        void cboLogicFunc_SelectionChanged(object sender,System.Windows.Controls.SelectionChangedEventArgs e)
        {
            TestToggleLogicalFunction();
        }


        void containerWindow_CancelClicked(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
        {
            _containerWindow.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            _containerWindow.Close();
        }

        void containerWindow_OKClicked(object sender, SourceCode.Framework.ModalWindowButtonClickEventArgs e)
        {
            // Setting Cancelled keeps the host window open, with the error markers OnValidate has
            // just shown.
            if (!OnValidate())
            {
                e.Cancelled = true;
                return;
            }

            // BuildExpression runs OnValidate again and only then replaces Expression, before the
            // window reports OK and closes.
            BuildExpression();
            _containerWindow.DialogResult = System.Windows.Forms.DialogResult.OK;
            _containerWindow.Close();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Loads Expression into the controls once WPF initialization has finished and
            // IsInitialized is true. Initialize calls it again once the host window is known.
            RefreshFromModel();
        }


        /// <summary>
        ///  This function fires when the text of a control changes, enabling the calc options when the control holds a List Field
        /// </summary>
        private void ToggleCalcOnTextChanged(object control, System.Windows.Controls.ComboBox cbo)
        {
           // A box holding any list part becomes single-field and read-only, and its calc box is
           // enabled. An empty or list-free box returns to free input with its calc box disabled.
           // Example: parts [text, list] hit the list on the second pass and enable the calc box.
           if(control is K2TextBox)
           {
               K2TextBox txt = (K2TextBox)control;

               if (txt.FieldPartCount == 0)
               {
                   cbo.IsEnabled = false;
                   txt.SingleField = false;
                   txt.AllowUserInput = true;
               }
               else
               {
                   // Returns at the first list part found, so later parts do not change the
                   // outcome.
                   foreach (K2FieldPart part in txt.K2Field.Parts)
                   {
                       if (part.IsList)
                       {
                           cbo.IsEnabled = true;
                           txt.SingleField = true;
                           txt.AllowUserInput = false;
                           return;
                       }
                   }

                   cbo.IsEnabled = false;
                   txt.SingleField = false;
                   txt.AllowUserInput = true;
               }
           }
           else if(control is K2ComboBox)
           {
               // Same rule as the text-box branch, applied to the combo-box variant of the
               // control.
               K2ComboBox comboBox = (K2ComboBox)control;

               if (comboBox.FieldPartCount == 0)
               {
                   cbo.IsEnabled = false;
                   comboBox.SingleField = false;
                   comboBox.AllowUserInput = true;
               }
               else
               {
                   foreach (K2FieldPart part in comboBox.K2Field.Parts)
                   {
                       if (part.IsList)
                       {
                           cbo.IsEnabled = true;
                           comboBox.SingleField = true;
                           comboBox.AllowUserInput = false;
                           return;
                       }
                   }

                   cbo.IsEnabled = false;
                   comboBox.SingleField = false;
                   comboBox.AllowUserInput = true;
               }
           }
        }

        /// <summary>
        /// This function determines whether or not a user has the rights to add a part to this control, at this precise moment in time
        /// </summary>
        private bool ToggleCalcOnAddingPart(Object control, System.Windows.Controls.ComboBox cbo, K2FieldPart part)
        {
            // Keeps lists and other fields from mixing in one box. A list part is accepted only
            // into an empty control, which then locks to that single field and enables
            // calculations. A non-list part dropped on a text box holding a list clears the list
            // first. Example: the box holds list L and the user drops scalar S; Parts[0].IsList is
            // true, so the box is cleared and S is accepted.
            if (control is K2TextBox)
            {
                K2TextBox txt = (K2TextBox) control;
                if (part.IsList)
                {
                    if (!txt.IsEmpty)
                    {
                        // The error is shown on the target control and the drop is refused,
                        // leaving existing content untouched.
                        _containerWindow.ShowK2Error(control, "Remove all other Fields before adding a List Field");
                        return false;
                    }
                    if (txt.FieldPartCount == 0)
                    {
                        txt.SingleField = true;
                        txt.AllowUserInput = false;
                        cbo.IsEnabled = true;

                        return true;
                    }
                }
                else
                {
                    if (txt.FieldPartCount > 0)
                    {
                        // Only Parts[0] needs checking, because an accepted list is always the
                        // box's only part.
                        if (txt.K2Field.Parts[0].IsList)
                        {
                            txt.Clear();
                        }
                    }

                    return true;
                }

            }
            else if (control is K2ComboBox)
            {
                // Unlike the text-box path, a non-list part dropped on a combo box is accepted
                // without clearing a list already in it.
                K2ComboBox cboBox = (K2ComboBox) control;
                if (part.IsList)
                {
                    if (!cboBox.IsEmpty)
                    {
                        _containerWindow.ShowK2Error(control, "Remove all other Fields before adding a List Field");
                        return false;
                    }
                    if (cboBox.FieldPartCount == 0)
                    {
                        cboBox.SingleField = true;
                        cboBox.AllowUserInput = false;

                        cbo.IsEnabled = true;
                        return true;
                    }
                    
                }
                else
                {
                    return true;
                }
            }

            // Controls of other types, and any case not returned above, accept the part.
            return true;
        }

        /// <summary>
        /// Called when a debris is dropped on the First Var TextBox, In order to determine whether or not the user can drop it there
        /// </summary>
        bool txtFirstVar_AddingFieldPart(object sender, K2FieldPart part)
        {
            bool retVal;

            // The first variable has no null check, so a null part reaches ToggleCalcOnAddingPart
            // as it is.
            if(IsVariableComboBoxEnabled)
                retVal = ToggleCalcOnAddingPart(cboFirstVar, cboFirstVarCalc, part);
            else
                retVal = ToggleCalcOnAddingPart(txtFirstVar, cboFirstVarCalc, part);

            return retVal;
        }

        /// <summary>
        /// Fires when the text in the First Var gets updated due to debris being added to the control, Tests functions for List etc
        /// </summary>
        void txtFirstVar_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
           
            // Clones so later edits in the control do not change FirstField. The setter also runs
            // FixTypeAndList on the clone, copying type and list flag from a lone part.
            if(!IsVariableComboBoxEnabled)
                FirstField = ((K2Field)txtFirstVar.K2Field).Clone<K2Field>();
            else
                FirstField = ((K2Field)cboFirstVar.K2Field).Clone<K2Field>();

            // Must follow the FirstField update, because TestToggleLogicalFunction reads
            // FirstField.
            TestToggleLogicalFunction();

            if(IsVariableComboBoxEnabled)
                ToggleCalcOnTextChanged(cboFirstVar, cboFirstVarCalc);
            else
                ToggleCalcOnTextChanged(txtFirstVar, cboFirstVarCalc);
        }

        /// <summary>
        /// Fires when the text in the Second VAr gets updated
        /// </summary>
        void txtSecondVar_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The second variable does not affect the list function, so TestToggleLogicalFunction
            // is not called here.
            if(!IsVariableComboBoxEnabled)
                SecondField = ((K2Field)txtSecondVar.K2Field).Clone<K2Field>();
            else
                SecondField = ((K2Field)cboSecondVar.K2Field).Clone<K2Field>();

            if(!IsVariableComboBoxEnabled)
                ToggleCalcOnTextChanged(txtSecondVar, cboSecondVarCalc);
            else
                ToggleCalcOnTextChanged(cboSecondVar, cboSecondVarCalc);
        }

        /// <summary>
        /// Determines whether a K2Field is of type Value, and changes the composition to whatever Value Type has been determined
        /// </summary>
        private K2Field FixTypeAndList(K2Field fld)
        {
            // A single-part field takes its ValueType and IsList from that part. Multi-part or
            // empty fields are left unchanged, and OnValidate later treats them as string. The
            // same instance is modified and returned.
            if (fld.Parts.Count == 1)
            {
                fld.ValueType = fld.Parts[0].ValueType;
                fld.IsList = fld.Parts[0].IsList;
            }

            return fld;
        }

        private void InitializeResource()
        {
            // Each item's Tag carries the LogicalOperator that OnValidate copies into
            // _selectedBooleanOperator. The Name identifies the item and the Content is the
            // localized label.
            cboBoolOp.Items.Add(CreateComboBoxItem("LogicalOperatorAnd", SimpleRules.Resources.AddEditRule_LogicalOperatorAnd, LogicalOperator.And));
            cboBoolOp.Items.Add(CreateComboBoxItem("LogicalOperatorOr", SimpleRules.Resources.AddEditRule_LogicalOperatorOr, LogicalOperator.Or));
            cboBoolOp.Items.Add(CreateComboBoxItem("LogicalOperatorXor", SimpleRules.Resources.AddEditRule_LogicalOperatorXor, LogicalOperator.Xor));
        }

        private System.Windows.Controls.ComboBoxItem CreateComboBoxItem(string name, string text, object tag)
        {
            System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
            item.Name = name;
            item.Content = text;
            item.Tag = tag;
            return item;
        }

        /// <summary>
        /// Must be called with the host window before OK, Cancel or validation. Every ShowK2Error,
        /// HideK2Error and Close call goes through _containerWindow.
        /// </summary>
        public void Initialize(IModalWindow containerWindow)
        {
            _containerWindow = containerWindow;
            // On window load the host handle is passed to all five field controls.
            _containerWindow.WindowLoaded += _containerWindow_WindowLoaded;
            _containerWindow.OKClicked += containerWindow_OKClicked;
            _containerWindow.CancelClicked += containerWindow_CancelClicked;
            RefreshFromModel();
        }

        void _containerWindow_WindowLoaded(object sender, EventArgs e)
        {
            this.txtFirstVar.ParentWindowHandle = _containerWindow.WindowHandle;
            this.cboFirstVar.ParentWindowHandle = _containerWindow.WindowHandle;
            this.txtLogicData.ParentWindowHandle = _containerWindow.WindowHandle;
            this.txtSecondVar.ParentWindowHandle = _containerWindow.WindowHandle;
            this.cboSecondVar.ParentWindowHandle = _containerWindow.WindowHandle;
        }

        /// <summary>
        /// The Is*Enabled and Is*Visible setters store the value and touch controls only once
        /// IsInitialized is true. RefreshFromModel assigns each property to itself so values set
        /// earlier reach the controls.
        /// </summary>
        public bool IsBooleanOperatorEnabled
        {
            get { return this._isBooleanOperatorEnabled; }
            set
            {
                this._isBooleanOperatorEnabled = value;
                if (IsInitialized)
                {
                    this.cboBoolOp.IsEnabled = value;
                    this.lblBoolOp.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// A plain flag with no control update. ToggleComboBoxTextBox applies it when Loaded fires,
        /// and PluginContext changes it.
        /// </summary>
        public bool IsVariableComboBoxEnabled
        {
            get { return this._isVariableComboBoxEnabled; }
            set { this._isVariableComboBoxEnabled = value; }
        }

        public bool IsBooleanOperatorVisible
        {
            get { return this._isBooleanOperatorVisible; }
            set
            {
                this._isBooleanOperatorVisible = value;
                if (IsInitialized)
                {
                    this.spnlBoolOp.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Besides enabling the controls, this flag makes BuildExpression start from a
        /// ComparisonListExpression. It also makes OnValidate require a list function choice.
        /// </summary>
        public bool IsLogicalFunctionEnabled
        {
            get { return this._isLogicalFunctionEnabled; }
            set
            {
                this._isLogicalFunctionEnabled = value;
                if (IsInitialized)
                {
                    this.cboLogicFunc.IsEnabled = value;
                    this.lblLogicFunc.IsEnabled = value;
                }
            }
        }

        public bool IsLogicalFunctionVisible
        {
            get { return this._isLogicalFunctionVisible; }
            set
            {
                this._isLogicalFunctionVisible = value;
                if (IsInitialized)
                {
                    this.spnlLogicFunc.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// While true, OnValidate requires logic data that is an integer-typed field and passes the
        /// calc check.
        /// </summary>
        public bool IsLogicalDataEnabled
        {
            get { return this._isLogicalDataEnabled; }
            set
            {
                this._isLogicalDataEnabled = value;
                if (IsInitialized)
                {
                    this.txtLogicData.IsEnabled = value;
                    this.lblLogicData.IsEnabled = value;
                    this.cmdLogicData.IsEnabled = value;
                }
            }
        }

        public bool IsLogicalDataVisible
        {
            get { return this._isLogicalDataVisible; }
            set
            {
                this._isLogicalDataVisible = value;

                if (IsInitialized)
                {
                    this.spnlLogicData.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The getter creates an empty K2Field on first read, so callers always receive an
        /// instance. The setter normalizes the assigned object in place through FixTypeAndList.
        /// </summary>
        private K2Field FirstField
        {
            get
            {
                if (_firstField == null) _firstField = new K2Field();
                return _firstField;
            }
            set
            {
                _firstField = FixTypeAndList(value);
                
            }
        }

        private K2Field SecondField
        {
            get
            {
                if (_secondField == null) _secondField = new K2Field();
                return _secondField;
            }
            set
            {
                _secondField = FixTypeAndList(value);
            }
        }

        public Expression Expression
        {
            get { return this._expression; }
            set { this._expression = value; }
        }

        /// <summary>
        /// Every field control is given a context: the Activity for an Event, the StartActivity for
        /// a Line, otherwise the value itself. Event, Line and OutcomeSucceedingRule contexts also
        /// fill the variable combo boxes with preset choices and switch to combo mode when choices
        /// apply. Any other context switches back to text boxes.
        /// </summary>
        public object PluginContext
        {
            get { return _pluginContext; }
            set
            {
                _pluginContext = value;
                // Before initialization the value is only stored. RefreshFromModel re-assigns it
                // later to apply it to the controls.
                if (!IsInitialized) return; 
                object context = value;
                if (_pluginContext is Event)
                {
                    context = (_pluginContext as Event).Activity;
                }
                else if (_pluginContext is Line)
                {
                    context = (_pluginContext as Line).StartActivity;
                }

                this.txtFirstVar.PluginContext = context;
                this.cboFirstVar.PluginContext = context;
                this.txtLogicData.PluginContext = context;
                this.txtSecondVar.PluginContext = context;
                this.cboSecondVar.PluginContext = context;

                if (_pluginContext is Event || _pluginContext is Line ||
                    _pluginContext is OutcomeSucceedingRule)
                {
                    IsVariableComboBoxEnabled = true;

                    // Both lists are cleared first, because RefreshFromModel re-assigns this
                    // property and would otherwise add duplicate choices.
                    cboFirstVar.Items.Clear();
                    cboSecondVar.Items.Clear();

                    if (_pluginContext is Event || _pluginContext is OutcomeSucceedingRule)
                    {
                        // For an event or an outcome rule, the first variable offers the
                        // action-result field of that context. The second variable offers action
                        // names as constant values.
                        var firstVarField =
                            new K2Field(new K2FieldPart[]
                                            {global::SourceCode.Workflow.Design.Outcome.Common.ActionResultDataFieldPart(_pluginContext)});

                        cboFirstVar.AddField(FixTypeAndList(firstVarField));

                        if (_pluginContext is Event)
                        {
                            foreach (EventAction action in (_pluginContext as Event).Actions)
                            {
                                var secondVarField =
                                new K2Field(new K2FieldPart[]
                                                {
                                                    new ValueTypePart(action.Name)
                                                });

                                cboSecondVar.AddField(secondVarField);
                            }
                        }
                        else if (_pluginContext is OutcomeSucceedingRule && ((_pluginContext as OutcomeSucceedingRule).Parent is Activity))
                        {
                            // For an outcome rule on an activity, the second-variable choices are
                            // the action names of the activity's Timeout events only. Other event
                            // types add nothing.
                            foreach (Event activityEvent in ((_pluginContext as OutcomeSucceedingRule).Parent as Activity).Events)
                            {
                                if (activityEvent.Type == EventTypes.Timeout)
                                {
                                    foreach (EventAction action in activityEvent.Actions)
                                    {
                                        var secondVarField =
                                        new K2Field(new K2FieldPart[]
                                                        {
                                                            new ValueTypePart(action.Name)
                                                        });

                                        cboSecondVar.AddField(secondVarField);
                                    }
                                }
                            }
                        }

                    }

                    else if ((_pluginContext as Line).StartActivity.SucceedingRule is OutcomeSucceedingRule)
                    {
                        // A Line whose start activity has an outcome rule offers the outcome data
                        // field as the first variable and each outcome name as a second-variable
                        // constant.
                        var firstVarField =
                        new K2Field(new K2FieldPart[]
                                        {global::SourceCode.Workflow.Design.Outcome.Common.OutcomeDataFieldPart(_pluginContext)});

                        cboFirstVar.AddField(FixTypeAndList(firstVarField));

                        foreach (OutcomeItem outcome in ((_pluginContext as Line).StartActivity.SucceedingRule as global::SourceCode.Workflow.Design.Outcome.Base.OutcomeSucceedingRule).Outcomes)
                        {
                            var secondVarField =
                                new K2Field(new K2FieldPart[]
                                                {
                                                    new ValueTypePart(outcome.Name)
                                                });

                            cboSecondVar.AddField(secondVarField);
                        }
                    }
                    else
                    {
                        // A Line without an outcome rule gets no preset choices and falls back to
                        // the text boxes.
                        IsVariableComboBoxEnabled = false;
                        return;
                    }
                }
                else
                {
                    IsVariableComboBoxEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shows either the combo-box pair or the text-box pair for both variables, then syncs the
        /// three calc boxes with whatever fields the visible controls already hold.
        /// </summary>
        public void ToggleComboBoxTextBox()
        {
            if (IsVariableComboBoxEnabled)
            {
                gridtxtFirstVar.Visibility = System.Windows.Visibility.Collapsed;
                gridcboFirstVar.Visibility = System.Windows.Visibility.Visible;
                gridtxtSecondVar.Visibility = System.Windows.Visibility.Collapsed;
                gridcboSecondVar.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                gridtxtFirstVar.Visibility = System.Windows.Visibility.Visible;
                gridcboFirstVar.Visibility = System.Windows.Visibility.Collapsed;
                gridtxtSecondVar.Visibility = System.Windows.Visibility.Visible;
                gridcboSecondVar.Visibility = System.Windows.Visibility.Collapsed;
            }


            // Calc boxes are enabled when the first part of their field is a list.
            if (IsVariableComboBoxEnabled)
                ToggleFunctionComboBoxes(cboFirstVar.FieldPartCount, cboFirstVar.K2Field, this.cboFirstVarCalc);
            else
                ToggleFunctionComboBoxes(txtFirstVar.FieldPartCount, txtFirstVar.K2Field, this.cboFirstVarCalc);

            ToggleFunctionComboBoxes(txtLogicData.FieldPartCount, txtLogicData.K2Field, this.cboLogicDataCalc);

            if(IsVariableComboBoxEnabled)
                ToggleFunctionComboBoxes(cboSecondVar.FieldPartCount, cboSecondVar.K2Field, this.cboSecondVarCalc);
            else
                ToggleFunctionComboBoxes(txtSecondVar.FieldPartCount, txtSecondVar.K2Field, this.cboSecondVarCalc);
        }

        /// <summary>
        /// Disables the calc box only when the field is empty. With parts present it only ever
        /// enables, so a non-list first part leaves the box as it was. Example: count 0 disables;
        /// one list part enables.
        /// </summary>
        private void ToggleFunctionComboBoxes(int fieldPartCount, K2Field k2Field, System.Windows.Controls.ComboBox cboBox)
        {
            if (fieldPartCount == 0)
            {
                cboBox.IsEnabled = false;
                return;
            }

            if (k2Field.Parts.Count > 0)
            {
                if (k2Field.Parts[0].IsList)
                    cboBox.IsEnabled = true; 
            }
        }

        /// <summary>
        /// The setter shows the enum name in cboBoolOp. OnValidate writes the backing field
        /// directly, bypassing this display update.
        /// </summary>
        public LogicalOperator SelectedBooleanOperator
        {
            get { return this._selectedBooleanOperator; }
            set
            {
                this._selectedBooleanOperator = value;

                if (IsInitialized)
                {
                    this.cboBoolOp.Text = this._selectedBooleanOperator.ToString();
                }
            }
        }

        /// <summary>
        /// Runs every check without stopping at the first failure, so all errors show at once. Each
        /// failure marks its control and takes focus, so focus ends on the last failing control. On
        /// success it stores the boolean operator, clones both fields into FirstField and
        /// SecondField, and finally raises Validate.
        /// </summary>
        private bool OnValidate()
        {
            bool hasError = false;

            if (IsBooleanOperatorEnabled)
            {
                if (cboBoolOp.SelectedIndex < 0)
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(cboBoolOp, SimpleRules.Resources.Error_SpecifyBoolOp);
                    cboBoolOp.Focus();
                }
                else
                {
                    _containerWindow.HideK2Error(cboBoolOp);
                }
            }

            K2Field firstVarField;
            K2Field secondVarField;
            System.Windows.Controls.Control firstVarControl;
            System.Windows.Controls.Control secondVarControl;

            if (IsVariableComboBoxEnabled)
            {
                firstVarField = cboFirstVar.K2Field;
                secondVarField = cboSecondVar.K2Field;
                firstVarControl = cboFirstVar;
                secondVarControl = cboSecondVar;
            }
            else
            {
                firstVarField = txtFirstVar.K2Field;
                secondVarField = txtSecondVar.K2Field;
                firstVarControl = txtFirstVar;
                secondVarControl = txtSecondVar;
            }

            //Determine Type
            TryDetermineType(firstVarField);
            // Both TryDetermineType calls rewrite a lone literal part of the control's own field
            // in place. Example: "42" becomes an int part, so the checks below see int rather than
            // string.
            TryDetermineType(secondVarField);

            // An empty first variable is always an error. A filled one must still pass
            // ValidateVariable against its calc box.
            if (firstVarField.Parts.Count == 0)
            {
                hasError = true;
                _containerWindow.ShowK2Error(firstVarControl, SimpleRules.Resources.Error_FirstVariableRequired);
                firstVarControl.Focus();
            }
            else if (!ValidateVariable(firstVarField, cboFirstVarCalc))
            {
                hasError = true;
            }
            else
            {
                _containerWindow.HideK2Error(firstVarControl);
            }

            //Logical Function
            if (IsLogicalFunctionEnabled)
            {
                // Indexes 2 and above are the count-based functions; RefreshFromModel maps At Most
                // to 2, At Least to 3 and None to 4. They are rejected with any calculation other
                // than None (index 1 and up), which permits only the two whole-list choices.
                if (cboLogicFunc.SelectedIndex < 0)
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(cboLogicFunc, SimpleRules.Resources.Error_SpecifyLogicalFunc);
                    cboLogicFunc.Focus();
                }
                else if (cboLogicFunc.SelectedIndex >= 2 && cboFirstVarCalc.SelectedIndex >= 1)
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(cboLogicFunc, "Select All or All Slots when doing a calculation.");
                    cboLogicFunc.Focus();
                }
                else
                {
                    _containerWindow.HideK2Error(cboLogicFunc);
                }
            }

            if (IsLogicalDataEnabled)
            {
                // Logic data must be present and of an integer type, and must then pass the same
                // calc-combination check as the variables.
                if (K2Field.IsNullOrEmpty(txtLogicData.K2Field))
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(txtLogicData, SimpleRules.Resources.Error_SpecifyLogicalData);
                    txtLogicData.Focus();
                }
                else if (!StandardValidation.IsIntegerTypeField(txtLogicData.K2Field))
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(txtLogicData, SimpleRules.Resources.Error_LogicalDataWholeNumberOnly);
                    txtLogicData.Focus();
                }
                else if (!ValidateVariable(txtLogicData.K2Field, cboLogicDataCalc))
                {
                    hasError = true;
                }
                else
                {
                    _containerWindow.HideK2Error(txtLogicData);
                }
            }

            //Comparison Operator
            if (cboCompOp.SelectedIndex < 0)
            {
                hasError = true;
                _containerWindow.ShowK2Error(cboCompOp, SimpleRules.Resources.Error_SpecifyCompOp);
                cboCompOp.Focus();
            }
            else
            {
                _containerWindow.HideK2Error(cboCompOp);
            }

            // Test comparison semantics

            Type firstType = typeof(string);
            // Only a single-part field has a definite type. An empty or multi-part field counts as
            // string, e.g. literal text followed by a field compares as text.
            if (firstVarField.Parts.Count == 1)
            {
                firstType = firstVarField.Parts[0].ValueType;
            }

            Type secondType = typeof(string);
            if (secondVarField.Parts.Count == 1)
            {
                secondType = secondVarField.Parts[0].ValueType;
            }


            // The operator symbol comes from the selected TextBlock's Tag, and the calc names from
            // both calc boxes. Example arguments: ">", "Sum", "None".
            if (cboCompOp.SelectedIndex >= 0)
            {
                System.Windows.Controls.TextBlock tb = cboCompOp.SelectedItem as System.Windows.Controls.TextBlock; 

                if (!CanApplyComparison(tb.Tag.ToString(),
                    cboFirstVarCalc.SelectedItem.ToString(), cboSecondVarCalc.SelectedItem.ToString(), firstType, secondType))
                {
                    hasError = true;
                    _containerWindow.ShowK2Error(cboCompOp, string.Format(SimpleRules.Resources.Error_InvalidOperator, tb.Tag.ToString()));
                    cboCompOp.Focus();
                }

            }

            // An empty second variable passes only when the first variable's type is string.
            // Otherwise a value is required, and a present one must pass ValidateVariable.
            if (secondVarField.Parts.Count == 0 && firstType != typeof(string))
            {
                hasError = true;
                _containerWindow.ShowK2Error(secondVarControl, SimpleRules.Resources.Error_SecondVariableRequired);
                secondVarControl.Focus();
            }
            else if (!ValidateVariable(secondVarField, cboSecondVarCalc))
            {
                hasError = true;
            }
            else
            {
                _containerWindow.HideK2Error(secondVarControl);
            }

            // Returns before any state changes, so a failed check leaves FirstField, SecondField
            // and the stored operator as they were.
            if (hasError)
            {
                return false;
            }

            // Defaults to Or when the boolean operator box has no selection, for example when it
            // is disabled.
            this._selectedBooleanOperator = LogicalOperator.Or;
            if (cboBoolOp.SelectedIndex >= 0)
            {
                this._selectedBooleanOperator =
                    (LogicalOperator)((System.Windows.Controls.ComboBoxItem)cboBoolOp.SelectedItem).Tag;
            }

            FirstField = firstVarField.Clone<K2Field>();
            SecondField = secondVarField.Clone<K2Field>();

            // External subscribers get the last word, after the working fields have already been
            // updated.
            if (Validate != null)
            {
                if (!Validate(this))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rules are tried in order and the first one that applies decides. A number or Count on
        /// the left allows any operator against a number, Count, string or bool. Dates and time
        /// spans compare with each other or with strings, and string compares with string. Any
        /// other matching pair allows only = and &lt;&gt;. Example: bool against bool falls to the
        /// equal-types rule, so "&lt;" is rejected.
        /// </summary>
        private bool CanApplyComparison(string compOp, string mathOp1,string mathOp2, Type firstType, Type secondType)
        {
            //Do first test to see if LHS is a mathematical operation, and then check the RHS against calculations

            if (CanApplyCalculation(mathOp1, firstType))
            {
                // Example: Sum over an int list against a string literal returns true, whatever
                // the operator.
                if (CanApplyCalculation(mathOp2, secondType) || secondType.Equals(typeof (string)) || secondType.Equals(typeof(bool)))
                    return true;
            }

            //We do not allow numeric types to be compared to date types or vice versa
            if (firstType.Equals(typeof (DateTime)))
            {
                if (secondType.Equals(typeof(DateTime)) || secondType.Equals(typeof(TimeSpan)) || secondType.Equals(typeof(string)))
                    return true;
            }

            if (firstType.Equals(typeof (TimeSpan)))
            {
                if (secondType.Equals(typeof(DateTime)) || secondType.Equals(typeof(TimeSpan)) || secondType.Equals(typeof(string)))
                    return true;
            }

            if (firstType.Equals(typeof(string)))
            {
                if (secondType.Equals(typeof(string)))
                    return true;
            }

            //With everything else, we can allow equality operators, and we can test more complex expressions when equality operators are used
            if (firstType.Equals(secondType))
                return IsEqualOrNotEqual(compOp);

            if (firstType.Equals(typeof (string)))
            {
                if (CanApplyCalculation(mathOp2, secondType) || secondType.Equals(typeof (bool)) ||
                    secondType.Equals(typeof(Uri)))
                {
                    return IsEqualOrNotEqual(compOp);
                }
            }

            if (firstType.Equals(typeof (bool)))
            {
                if (CanApplyCalculation(mathOp2, secondType) || secondType.Equals(typeof (string)))
                {
                    return IsEqualOrNotEqual(compOp);
                }
            }

            if (firstType.Equals(typeof (Uri)))
            {
                if (CanApplyCalculation(mathOp2, secondType) || secondType.Equals(typeof (string)))
                {
                    return IsEqualOrNotEqual(compOp);
                }
            }


            return false;
        }

        private static bool IsEqualOrNotEqual(string compOp)
        {
            switch (compOp)
            {
                case "=":
                case "<>":
                    return true;
                // Unknown symbols share the false branch with the ordering operators, so only "="
                // and "<>" return true.
                default:
                case "<":
                case ">":
                case "<=":
                case ">=":
                    return false;
            }
        }

        /// <summary>
        /// A type qualifies when it is numeric, or for any type when the calculation is Count,
        /// ignoring case. Example: ("Count", string) is true; ("None", string) is false.
        /// </summary>
        private bool CanApplyCalculation(string mathOp, Type type)
        {
            if (IsNumberType(type))
            {
                return true;
            }
            if (String.Equals("count", mathOp, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefers the field's own ValueType and falls back to the type of a lone part. It returns
        /// null for a multi-part field with no type.
        /// </summary>
        private Type DereferenceValueType(K2Field var)
        {
            if (var == null)
                return null;

            if (var.ValueType != null) //We will only have a value type here if we dragged and dropped something from a TextBox
                return var.ValueType;

            if (var.Parts.Count == 1)
                return var.Parts[0].ValueType;

            return var.ValueType;
        }

        /// <summary>
        /// Only a single-part field with a known type is checked. Sum, Average, Minimum and Maximum
        /// need a number type; None and Count accept any type. Example: Sum over a string list
        /// fails and shows an error naming the calc on the calc box. The box's error marker is
        /// updated either way.
        /// </summary>
        private bool ValidateVariable(K2Field var, System.Windows.Controls.ComboBox cbo)
        {
            bool ok = false;
            if (var.Parts.Count == 1)
            {
                // The cast relies on item order matching CalcOptions. An index of -1 falls to the
                // default case and passes.
                var calcOpt = (CalcOptions) cbo.SelectedIndex;
                var valueType = DereferenceValueType(var);
                if (valueType != null)
                {
                    switch (calcOpt)
                    {
                        case CalcOptions.Average:
                        case CalcOptions.Sum:
                        case CalcOptions.Minimum:
                        case CalcOptions.Maximum:
                            {
                                ok = IsNumberType(valueType);
                                break;
                            }
                        default:
                            {
                                ok = true;
                                break;
                            }
                    }
                }
                else
                {
                    ok = true;
                }
            }
            else
            {
                ok = true;
            }

            if (!ok)
            {
                _containerWindow.ShowK2Error(cbo, string.Format(SimpleRules.Resources.Error_InvalidCombinationOperator, cbo.Text));
            }
            else
            {
                _containerWindow.HideK2Error(cbo);
            }

            return ok;
        }

        /// <summary>
        /// Types are matched by TypeHandle. Char, bool, DateTime, TimeSpan and nullable forms such
        /// as int? are not listed, so they never count as numbers.
        /// </summary>
        private static System.RuntimeTypeHandle[] _numericTypes = new[]
                                                                      {
                                                                          typeof(float).TypeHandle,
                                                                          typeof(double).TypeHandle,
                                                                          typeof(decimal).TypeHandle,
                                                                          typeof(short).TypeHandle,
                                                                          typeof(int).TypeHandle,
                                                                          typeof(long).TypeHandle,
                                                                          typeof(ushort).TypeHandle,
                                                                          typeof(uint).TypeHandle,
                                                                          typeof(ulong).TypeHandle,
                                                                          typeof(byte).TypeHandle,
                                                                          typeof(sbyte).TypeHandle
                                                                      };

        /// <summary>
        /// Scans all eleven handles. Any match returns true, and a missing type reports false.
        /// </summary>
        private static bool IsNumberType(Type type)
        {
            bool isNumberType = false;
            System.RuntimeTypeHandle curType = type.TypeHandle;
            foreach (System.RuntimeTypeHandle numType in _numericTypes)
            {
                if (numType.Equals(curType))
                {
                    isNumberType = true;
                }
            }

            return isNumberType;
        }

        /// <summary>
        /// Determines which Field List options, if any, a specific Expression value has.
        /// </summary>
        private FieldListOption GetFieldListOption(ValueExpression valueExpr)
        {
            // Reads the list option from a single-part value. Data and XML parts give their own
            // ListOption, and a list workflow-context part always counts as All. Anything else,
            // including null, gives None.
            if (valueExpr != null)
            {
                if (valueExpr.Value.Parts.Count == 1)
                {
                    FieldListOption listOption = FieldListOption.None;
                    if ((valueExpr.Value.Parts[0] is DataFieldPart) || (valueExpr.Value.Parts[0] is XmlFieldPart) ||(valueExpr.Value.Parts[0].IsList && (valueExpr.Value.Parts[0] is WorkflowContextFieldPart)))
                    {
                        DataFieldPart dataPart = valueExpr.Value.Parts[0] as DataFieldPart;
                        if (dataPart != null)
                        {
                            listOption = dataPart.ListOption;
                        }

                        XmlFieldPart xmlPart = valueExpr.Value.Parts[0] as XmlFieldPart;
                        if (xmlPart != null)
                        {
                            listOption = xmlPart.ListOption;
                        }

                        WorkflowContextFieldPart contextPart = valueExpr.Value.Parts[0] as WorkflowContextFieldPart;
                        if (contextPart != null)
                        {
                            listOption = FieldListOption.All;
                        }

                        return listOption;
                    }
                }
            }
            return FieldListOption.None;
        }

        /// <summary>
        /// Determines the FieldListIndex for the Combobox based on a the listOption
        /// </summary>
        private void SetFieldListIndex(FieldListOption listOption)
        {
            // All selects index 0 and Slots index 1, the two whole-list functions. Any other
            // option clears the selection to -1.
            switch (listOption)
            {
                case FieldListOption.All:
                    cboLogicFunc.SelectedIndex = 0;
                    break;
                case FieldListOption.Slots:
                    cboLogicFunc.SelectedIndex = 1;
                    break;
                default:
                    cboLogicFunc.SelectedIndex = -1;
                    break;
            }
        }

        /// <summary>
        /// Copies Expression into the controls of the current mode. A MathimaticalExpression side
        /// loads its inner list field and selects the calc by operation name. A
        /// ComparisonListExpression also restores the list function and the count data. The mode
        /// used is the one in effect before PluginContext is re-applied at the end.
        /// </summary>
        private void RefreshFromModel()
        {
            if (this.Expression != null)
            {
                ComparisonExpression expr = this.Expression as ComparisonExpression;
                if (expr != null)
                {
                    if (expr.Left != null)
                    {
                        if (expr.Left is ValueExpression)
                        {
                            if (!IsVariableComboBoxEnabled)
                            {
                                // The control gets a clone, and FirstField gets a clone of that,
                                // so model, control and working field never share an object.
                                // SecondField is not assigned on this path.
                                txtFirstVar.K2Field = ((expr.Left as ValueExpression).Value).Clone<K2Field>();
                                FirstField = ((K2Field) txtFirstVar.K2Field).Clone<K2Field>();
                            }
                            else
                            {
                                cboFirstVar.K2Field = ((expr.Left as ValueExpression).Value).Clone<K2Field>();
                                FirstField = ((K2Field) cboFirstVar.K2Field).Clone<K2Field>();
                            }
                            
                        }
                        else if (expr.Left is MathimaticalExpression)
                        {
                            MathimaticalExpression mathExpr = (expr.Left as MathimaticalExpression);

                            if (!IsVariableComboBoxEnabled)
                            {
                                txtFirstVar.K2Field = ((ValueExpression) mathExpr.List).Value.Clone<K2Field>();
                                FirstField = ((K2Field) txtFirstVar.K2Field).Clone<K2Field>();

                            }
                            else
                            {
                                cboFirstVar.K2Field = ((ValueExpression) mathExpr.List).Value.Clone<K2Field>();
                                FirstField = ((K2Field) cboFirstVar.K2Field).Clone<K2Field>();
                            }

                            // Enabled directly here, because otherwise only text and load handlers
                            // change the calc box state.
                            cboFirstVarCalc.IsEnabled = true;
                            cboFirstVarCalc.SelectedItem = mathExpr.Operation.ToString();
                            // The list function index is recovered from the list option stored on
                            // the inner field's part.
                            SetFieldListIndex(GetFieldListOption(mathExpr.List as ValueExpression));
                        }
                    }
                    if (expr.Right != null)
                    {
                        if (expr.Right is ValueExpression)
                        {
                            if (!IsVariableComboBoxEnabled)
                            {
                                txtSecondVar.K2Field = ((expr.Right as ValueExpression).Value).Clone<K2Field>();
                            }
                            else
                            {
                                cboSecondVar.K2Field = ((expr.Right as ValueExpression).Value).Clone<K2Field>();
                            }

                            
                        }
                        else if (expr.Right is MathimaticalExpression)
                        {
                            MathimaticalExpression mathExpr = (expr.Right as MathimaticalExpression);

                            if (!IsVariableComboBoxEnabled)
                            {
                                txtSecondVar.K2Field = ((ValueExpression) mathExpr.List).Value.Clone<K2Field>();
                            }
                            else
                            {
                                cboSecondVar.K2Field = ((ValueExpression)mathExpr.List).Value.Clone<K2Field>();
                            }

                            cboSecondVarCalc.IsEnabled = true;
                            cboSecondVarCalc.SelectedItem = mathExpr.Operation.ToString();
                        }
                    }
                }

                // BuildExpression stores a ComparisonListExpression as a ComparisonExpression, so
                // a list expression passes through both blocks. The sides come from the first
                // block, and the list function and count from this one.
                ComparisonListExpression expr2 = this.Expression as ComparisonListExpression;
                if (expr2 != null)
                {
                    // For All, the left field's list option tells the All choice (index 0) from
                    // All Slots (index 1).
                    if (expr2.ListOperator == ListOperator.All) // List Operations *require* either left or right to be a ListOperator
                    {
                        if (expr2.Left != null)
                        {
                            ValueExpression valueExpr = expr2.Left as ValueExpression;
                            if (valueExpr != null)
                            {
                                SetFieldListIndex(GetFieldListOption(valueExpr));
                            }
                        }
                    }
                    else
                    {
                        switch (expr2.ListOperator)
                        {
                            // These indexes mirror the check in OnValidate that treats index 2 and
                            // up as count-based functions.
                            case ListOperator.AtLeast:
                                cboLogicFunc.SelectedIndex = 3;
                                break;
                            case ListOperator.AtMost:
                                cboLogicFunc.SelectedIndex = 2;
                                break;
                            case ListOperator.None:
                                cboLogicFunc.SelectedIndex = 4;
                                break;
                            default:
                                cboLogicFunc.SelectedIndex = -1;
                                break;
                        }
                    }

                    if (expr2.Count != null)
                    {
                        if (expr2.Count is ValueExpression)
                        {
                            txtLogicData.K2Field = ((expr2.Count as ValueExpression).Value).Clone<K2Field>();
                        }
                        else if (expr2.Count is MathimaticalExpression)
                        {
                            txtLogicData.K2Field = ((((expr2.Count as MathimaticalExpression).List as ValueExpression).Value)).Clone<K2Field>();

                            this.cboLogicDataCalc.IsEnabled = true;
                            this.cboLogicDataCalc.SelectedItem = ((expr2.Count as MathimaticalExpression).Operation.ToString());
                        }
                    }
                }

                // The cases fix cboCompOp's order as =, >, <, >=, <=, <> at indexes 0 to 5.
                switch (expr.Operator)
                {
                    case ComparisonOperator.Equal:
                        cboCompOp.SelectedIndex = 0;
                        break;
                    case ComparisonOperator.GreaterThan:
                        cboCompOp.SelectedIndex = 1;
                        break;
                    case ComparisonOperator.GreaterThanOrEqual:
                        cboCompOp.SelectedIndex = 3;
                        break;
                    case ComparisonOperator.LessThan:
                        cboCompOp.SelectedIndex = 2;
                        break;
                    case ComparisonOperator.LessThanOrEqual:
                        cboCompOp.SelectedIndex = 4;
                        break;
                    case ComparisonOperator.NotEqual:
                        cboCompOp.SelectedIndex = 5;
                        break;
                    default:
                        cboCompOp.SelectedIndex = -1;
                        break;
                }
            }

            // These self-assignments push cached flags into the controls now that IsInitialized is
            // true.
            this.IsBooleanOperatorEnabled = this.IsBooleanOperatorEnabled;
            this.IsBooleanOperatorVisible = this.IsBooleanOperatorVisible;
            this.IsLogicalFunctionEnabled = this.IsLogicalFunctionEnabled;
            this.IsLogicalFunctionVisible = this.IsLogicalFunctionVisible;
            this.IsLogicalDataEnabled = this.IsLogicalDataEnabled;
            this.IsLogicalDataVisible = this.IsLogicalDataVisible;
            // Re-applying PluginContext may switch combo or text mode and repopulate the preset
            // choices.
            this.PluginContext = this.PluginContext;

            // Re-evaluated last, after the list function index and calc selections above are in
            // place.
            TestToggleLogicalFunction();
        }

        /// <summary>
        /// With the list function enabled, building starts from a ComparisonListExpression. A
        /// calculation on a list first variable replaces it with a plain ComparisonExpression that
        /// has no count or list operator. Each side becomes a MathimaticalExpression over a cloned
        /// field when a calculation applies, otherwise a ValueExpression. Value sides are then
        /// normalized and the operator is mapped from its Tag.
        /// </summary>
        private void BuildExpression()
        {
            if (!OnValidate())
            {
                return;
            }

            ComparisonExpression expr;
            if(IsLogicalFunctionEnabled)
            {
                expr = new ComparisonListExpression();

                ComparisonListExpression exprList = expr as ComparisonListExpression;

                var firstK2Field = FirstField.Clone<K2Field>();
                firstK2Field.IsList = true; // Set to list even if it isn't, filter will know what to do with it

                // A calculation applies only to a list field whose calc box is enabled with a
                // choice other than None.
                if (FirstField.Parts.Count > 0 && FirstField.Parts[0].IsList && cboFirstVarCalc.IsEnabled &&
                    cboFirstVarCalc.SelectedItem.ToString() != "None")
                {
                    expr = new ComparisonExpression();
                    exprList = null;

                    // SelectedValue of a plain string item is that string, parsed here into the
                    // operation of the same name.
                    MathimaticalOperation operation =
                        (MathimaticalOperation)
                        Enum.Parse(typeof(MathimaticalOperation), cboFirstVarCalc.SelectedValue.ToString());

                    MathimaticalExpression mathExpr = new MathimaticalExpression();
                    expr.Left = new MathimaticalExpression(operation,
                                         new ValueExpression(FirstField.Clone<K2Field>()),
                                         FirstField.ValueType);
                }
                else
                {
                    expr.Left = new ValueExpression(FirstField.Clone<K2Field>());
                }

                if (SecondField.Parts.Count > 0 && SecondField.Parts[0].IsList && cboSecondVarCalc.IsEnabled &&
                    cboSecondVarCalc.SelectedItem.ToString() != "None")
                {
                    MathimaticalOperation operation =
                        (MathimaticalOperation)
                        Enum.Parse(typeof(MathimaticalOperation), cboSecondVarCalc.SelectedValue.ToString());

                    MathimaticalExpression mathExpr = new MathimaticalExpression();

                    expr.Right = new MathimaticalExpression(operation,
                                         new ValueExpression(SecondField.Clone<K2Field>()),
                                         SecondField.ValueType);
                }
                else
                {
                    expr.Right = new ValueExpression(SecondField.Clone<K2Field>());
                }

                // Count data is attached only while the list expression survives, i.e. when the
                // first variable has no calculation.
                if (exprList != null)
                {
                    if (txtLogicData.K2Field.Parts.Count > 0 && txtLogicData.K2Field.Parts[0].IsList &&
                        cboLogicDataCalc.IsEnabled && cboLogicDataCalc.SelectedItem.ToString() != "None")
                    {
                        MathimaticalOperation operation =
                            (MathimaticalOperation)
                            Enum.Parse(typeof(MathimaticalOperation), cboLogicDataCalc.SelectedValue.ToString());

                        MathimaticalExpression mathExpr = new MathimaticalExpression();
                        exprList.Count = new MathimaticalExpression(operation,
                                             new ValueExpression(txtLogicData.K2Field.Clone<K2Field>()),
                                             txtLogicData.K2Field.ValueType);
                    }
                    else
                    {
                        exprList.Count = new ValueExpression(txtLogicData.K2Field.Clone<K2Field>());
                    }
                }

                // The Tag strings choose both the field list option and the ListOperator. All and
                // All Slots share ListOperator.All and differ only by FieldListOption, which
                // RefreshFromModel reads back.
                var tb = cboLogicFunc.SelectedItem as System.Windows.Controls.TextBlock;

             
                // UpdateFieldListOptions runs even when exprList is null, so a calculated left
                // side's parts are still marked as lists.
                switch (tb.Tag.ToString())
                {
                    case "All":
                        UpdateFieldListOptions(expr, FieldListOption.All);
                        if (exprList != null)
                            exprList.ListOperator = ListOperator.All;
                        break;
                    case "All Slots":
                        UpdateFieldListOptions(expr, FieldListOption.Slots);
                        if (exprList != null)
                            exprList.ListOperator = ListOperator.All;
                        break;
                    case "At Most":
                        UpdateFieldListOptions(expr, FieldListOption.All);
                        if (exprList != null)
                            exprList.ListOperator = ListOperator.AtMost;
                        break;
                    case "At Least":
                        UpdateFieldListOptions(expr, FieldListOption.All);
                        if (exprList != null)
                            exprList.ListOperator = ListOperator.AtLeast;
                        break;

                    case "None":
                        UpdateFieldListOptions(expr, FieldListOption.All);
                        if (exprList != null)
                            exprList.ListOperator = ListOperator.None;
                        break;
                        
                }

            }
            else
            {
                expr = new ComparisonExpression();

                if(FirstField.Parts.Count > 0 && FirstField.Parts[0].IsList && cboFirstVarCalc.IsEnabled && cboFirstVarCalc.SelectedItem.ToString() != "None")
                {
                    MathimaticalOperation operation =
                        (MathimaticalOperation)
                        Enum.Parse(typeof (MathimaticalOperation), cboFirstVarCalc.SelectedValue.ToString());

                    expr.Left = new MathimaticalExpression(operation,
                                                    new ValueExpression(FirstField.Clone<K2Field>()),
                                                    FirstField.ValueType);
                }

                else
                {
                    expr.Left = new ValueExpression(FirstField.Clone<K2Field>());
                }

                if (SecondField.Parts.Count > 0 && SecondField.Parts[0].IsList && cboSecondVarCalc.IsEnabled && cboSecondVarCalc.SelectedItem.ToString() != "None")
                {
                    MathimaticalOperation operation =
                       (MathimaticalOperation)
                       Enum.Parse(typeof(MathimaticalOperation), cboSecondVarCalc.SelectedValue.ToString());

                    expr.Right = new MathimaticalExpression(operation,
                                                    new ValueExpression(SecondField.Clone<K2Field>()),
                                                    SecondField.ValueType);
                }

                else
                {
                    expr.Right = new ValueExpression(SecondField.Clone<K2Field>());
                }


                
            }
            // Value sides are normalized. FixTypeAndList copies a lone part's type, and
            // TryDetermineType turns numeric or boolean literals into typed parts. Example: "3.5"
            // becomes a decimal part with ValueType decimal.
            if (expr.Left is ValueExpression)
            {
                FixTypeAndList((expr.Left as ValueExpression).Value);
                TryDetermineType((expr.Left as ValueExpression).Value);
            }

            if (expr.Right is ValueExpression)
            {
                FixTypeAndList((expr.Right as ValueExpression).Value);
                TryDetermineType((expr.Right as ValueExpression).Value);
            }

            var cbo = cboCompOp.SelectedItem as System.Windows.Controls.TextBlock;
            // An unrecognized Tag leaves Operator at its default.
            switch(cbo.Tag.ToString())
            {
                case "=":
                    expr.Operator = ComparisonOperator.Equal;
                    break;
                case "<":
                    expr.Operator = ComparisonOperator.LessThan;
                    break;
                case ">":
                    expr.Operator = ComparisonOperator.GreaterThan;
                    break;
                case "<=":
                    expr.Operator = ComparisonOperator.LessThanOrEqual;
                    break;
                case ">=":
                    expr.Operator = ComparisonOperator.GreaterThanOrEqual;
                    break;
                case "<>":
                    expr.Operator = ComparisonOperator.NotEqual;
                    break;
            }

            this.Expression = expr;
        }

        /// <summary>
        /// Only a field made of one ValueTypePart is retyped. Parsing tries int, then decimal, then
        /// bool, so "10" becomes int and "true" becomes bool. Text matching none of them stays
        /// untouched as a string.
        /// </summary>
        private void TryDetermineType(K2Field field)
        {
           if(field.Parts.Count == 1 && field.Parts[0] is ValueTypePart)
           {
               var value = field.Parts[0].DesignTimeValue;
               int intValue;
               decimal decValue;
               bool boolValue;

               if (int.TryParse(value, out intValue))
               {
                   field.Parts.Clear();
                   field.Parts.Add(new ValueTypePart(intValue));
                   field.ValueType = typeof (int);
               }
               else if (decimal.TryParse(value, out decValue))
               {
                   field.Parts.Clear();
                   field.Parts.Add(new ValueTypePart(decValue));
                   field.ValueType = typeof(decimal);
               }
               else if (bool.TryParse(value, out boolValue))
               {
                   field.Parts.Clear();
                   field.Parts.Add(new ValueTypePart(boolValue));
                   field.ValueType = typeof(bool);
               }
               

           }
        }

        /// <summary>
        /// Changes the FieldListOption of DataFields or XmlFields that are a part of a specified expression
        /// </summary>
        private void UpdateFieldListOptions(ComparisonExpression compExp, FieldListOption listOption)
        {
            // Only the left side is changed, unwrapping a calculation to its inner value. Each
            // data or XML part is marked as a list with the given option; other parts are left
            // alone.
            ValueExpression leftValue = null;

            if (compExp.Left is MathimaticalExpression)
            {
                leftValue = (compExp.Left as MathimaticalExpression).List as ValueExpression;
            }
            else
            {
                leftValue = compExp.Left as ValueExpression;
            }



            if (leftValue != null)
            {
                foreach (var part in leftValue.Value.Parts)
                {
                    if (part is DataFieldPart)
                    {
                        (part as DataFieldPart).IsList = true;
                        (part as DataFieldPart).ListOption = listOption;
                    }
                    else if (part is global::SourceCode.Workflow.Design.XmlFieldPart)
                    {
                        (part as global::SourceCode.Workflow.Design.XmlFieldPart).IsList = true;
                        (part as global::SourceCode.Workflow.Design.XmlFieldPart).ListOption = listOption;
                    }
                }
            }

        }

        /// <summary>
        /// Determines whether or not a LogicalFunction can be used, and changes the state of the Logical Function dropdown, Calc Field and text box 
        /// </summary>
        private void TestToggleLogicalFunction()
        {
            if(FirstField == null) // This function will tend to get Called Before so everything is initialized yet, it is safe
                return;            // To simply return

            

            // The list function is offered when the first part is a list data or XML field whose
            // scope is "destination" (ignoring case), or any other list part without a
            // calculation. Example: a workflow-context list with Sum disables both flags. The
            // second step below then limits logic data to At Most and At Least.
            if (FirstField.Parts.Count > 0)
            {
                if (FirstField.Parts[0] is DataFieldPart)
                {
                    if (FirstField.Parts[0].IsList &&
                        string.Compare((FirstField.Parts[0] as DataFieldPart).Scope, "destination",
                                       StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        IsLogicalFunctionEnabled = true;
                        IsLogicalDataEnabled = true;
                    }
                    else
                    {
                        IsLogicalFunctionEnabled = false;
                        IsLogicalDataEnabled = false;
                    }
                }
                else if (FirstField.Parts[0] is XmlFieldPart)
                {
                    if (FirstField.Parts[0].IsList &&
                        string.Compare((FirstField.Parts[0] as XmlFieldPart).Scope, "destination",
                                        StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        IsLogicalFunctionEnabled = true;
                        IsLogicalDataEnabled = true;
                    }
                    else
                    {
                        IsLogicalFunctionEnabled = false;
                        IsLogicalDataEnabled = false;
                    }
                }
                else if (FirstField.Parts[0].IsList)
                {
                    // cboFirstVarCalc always has an item selected from construction, so
                    // SelectedItem is not null here.
                    if (cboFirstVarCalc.SelectedItem.ToString() != "None")
                    {
                        IsLogicalFunctionEnabled = false;
                        IsLogicalDataEnabled = false;
                    }
                    else
                    {
                        IsLogicalFunctionEnabled = true;
                        IsLogicalDataEnabled = true;
                    }
                }

                else
                {
                    IsLogicalFunctionEnabled = false;
                    IsLogicalDataEnabled = false;
                }
            }

            else
            {
                IsLogicalFunctionEnabled = false;
                IsLogicalDataEnabled = false;
            }

            // Count data is needed only by At Most and At Least. The whole-list functions, None
            // and an empty selection disable it.
            if(IsLogicalFunctionEnabled)
            {
                if(cboLogicFunc.SelectedItem != null)
                {
                    var tb = cboLogicFunc.SelectedItem as System.Windows.Controls.TextBlock;
                    switch(tb.Tag.ToString())
                    {
                        case "All":
                            {
                                IsLogicalDataEnabled = false;
                                break;
                            }
                        case "All Slots":
                            {
                                IsLogicalDataEnabled = false;
                                break;
                            }
                            case "None":
                            {
                                IsLogicalDataEnabled = false;
                                break;
                            }
                        case "At Most":
                            {
                                IsLogicalDataEnabled = true;
                                break;
                            }
                        case "At Least":
                            {
                                IsLogicalDataEnabled = true;
                                break;
                            }
                        default:
                            {
                                IsLogicalDataEnabled = false;
                                break;
                            }
                    }
                }
                else
                {
                    IsLogicalDataEnabled = false;
                }
            }
        }
    }
}
