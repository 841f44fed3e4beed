/*
 * Base wizard page that drives its data controls through the page lifecycle and supplies
 * field-type validation helpers. On initialization it loads resources for each data control and,
 * only when a data object is present, loads their data; each deactivation saves their data. A
 * validation pass resets IsValid to true, runs DoValidation, and combines the result with the base
 * check, while the helpers only ever switch IsValid to false and show an error on the failing
 * control. When the plugin context is set, text and combo boxes that have a context browser button
 * get a field-part filter and the wizard's context service.
 */
namespace SourceCode.Workflow.Wizards.Common 
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Collections.Generic;
    using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Functions.Design;
    using SourceCode.Workflow.WizardFramework;
	using SourceCode.Workflow.WizardFramework.Controls;
	using SourceCode.Workflow.WizardFramework.Localization;
	using SourceCode.Workflow.Wizards.Validation;
    using SourceCode.Workflow.Wizards.Common.Controls;
	using SourceCode.Workflow.Wizards.Common.Extensions;
	using SourceCode.Framework;
    using SourceCode.SmartObjects.Client;
    
    public class BasePage : WizardPage
    {
        #region FilterPredicates

        /// <summary>
        /// True when the text box holds content, usable as a filter over a page's text boxes.
        /// </summary>
        public static Predicate<K2TextBox> TextBoxIsNotEmpty = (txt) =>
        {
            return !txt.IsEmpty;
        };

        #endregion

		#region Auto Properties

		/// <summary>
		/// Only OnValidate sets this to true; ValidateControl and Validate only set it to false, so
		/// one failure keeps the page invalid for the rest of that pass.
		/// </summary>
		public bool IsValid { get; set; }
		public ResManager ResManager { get; protected set; }
		#endregion

		#region Constructors

		public BasePage()
		{
		}
        
        public BasePage(PersistableContainerObject dataObject) : base(dataObject)
        {
        }
        
		#endregion

		#region Overrides of Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
            InitializeResources();
            
            // Resources are loaded for every data control, but data only when a data object
            // exists, so a page built without one skips InitializeData here.
            if (DataObject != null)
            {
                InitializeData();
            }
        }

		protected override bool OnValidate()
		{
            // Resetting first keeps a failure from an earlier pass from carrying into this one.
            IsValid = true;

            DoValidation();

			// If IsValid is false, the base check is never run because && short-circuits.
			return IsValid && base.OnValidate();
		}

		protected override bool OnDeactivate()
		{
            // Data is saved on every deactivation, whatever the validation state, before the base
            // result is returned.
            SaveData();

			return base.OnDeactivate();
		}

		protected override void OnSetPluginContext()
		{
			foreach (var textBox in this.GetLocigalChildElements<K2TextBox>())
			{
				var btnContext = textBox.FindContextButton(this);
				// Text boxes without a context browser button are left unchanged.
				if (btnContext != null)
				{
					textBox.ContextBrowserButton = btnContext;
					// Text boxes get the filter by assignment, replacing any earlier one, while
					// combo boxes add the same eight part types through AddFieldPartFilters.
					textBox.FieldPartFilter = new[]
                       {
                           typeof(ValueTypePart),
                           typeof(DataFieldPart),
                           typeof(XmlFieldPart),
                           typeof(FunctionFieldPart),
                           typeof(WorkflowContextFieldPart),
                           typeof(SmartObjectFieldPart),
                           typeof(ArtifactLibraryFieldPart),
                           typeof(UserFieldPart)
                       };
					textBox.AddContextService(Wizard);
				}
			}
			foreach (var comboBox in this.GetLocigalChildElements<K2ComboBox>())
			{
				var btnContext = comboBox.FindContextButton(this);
				if (btnContext != null)
				{
					comboBox.ContextBrowserButton = btnContext;
					comboBox.AddFieldPartFilters(new[]
                       {
                           typeof(ValueTypePart),
                           typeof(DataFieldPart),
                           typeof(XmlFieldPart),
                           typeof(FunctionFieldPart),
                           typeof(WorkflowContextFieldPart),
                           typeof(SmartObjectFieldPart),
                           typeof(ArtifactLibraryFieldPart),
                           typeof(UserFieldPart)
                       });
					comboBox.AddContextService(Wizard);
				}
			}

			// Base handling runs only after every control has been wired.
			base.OnSetPluginContext();
		}

        #endregion
        #region Inheritable Methods

        /// <summary>
        /// Overrides can add page-specific resources; this version only forwards to each data
        /// control.
        /// </summary>
        protected virtual void InitializeResources()
        {
            foreach(var control in GetDataControls())
            {
                control.InitializeResources();
            }
        }
        #endregion

        #region Validation

        protected bool IsValidDatePart(K2FieldPart part)
        {
            // A workflow data field passes only as Date or String; strings are allowed because
            // their runtime content may still be a date.
            if (part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Date && (part as DataFieldPart).Type != DataTypes.String))
                return false;

            // Every selected return property must be DateTime or Text, and one mismatch fails the
            // part; Enum.Parse throws if a type name is not a PropertyType member.
            if (part is SmartObjectFieldPart)
            {
                foreach (var item in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType) Enum.Parse(typeof (PropertyType), item.Type);
                    if (type != PropertyType.DateTime && type != PropertyType.Text)
                        return false;
                }
            }

            // A literal value must itself read as a date; other part kinds, such as functions or
            // XML fields, fall through and pass.
            if (part is ValueTypePart)
            {
                return StandardValidation.IsDate(part.Text);
            }

            return true;
        }

	    /// <summary>
	    /// Integer rules: data fields must be Integer or String, SmartObject returns Number or
	    /// Text, and literals must pass IsNumber.
	    /// </summary>
	    protected bool IsValidIntegerPart(K2FieldPart part)
        {
            if (part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Integer &&
                                          (part as DataFieldPart).Type != DataTypes.String))
                return false;

            if (part is SmartObjectFieldPart)
            {
                foreach (var item in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType) Enum.Parse(typeof (PropertyType), item.Type);
                    if (type != PropertyType.Number && type != PropertyType.Text)
                        return false;
                }
            }

            if (part is ValueTypePart)
            {
                return StandardValidation.IsNumber(part.Text);
            }
            return true;
        }

        /// <summary>
        /// Accepts Decimal, Integer, Double or String data fields and Decimal, Number or Text
        /// SmartObject returns; literal parts have no branch here, so any literal text passes.
        /// </summary>
        protected bool IsValidAnyNumberPart(K2FieldPart part)
        {
            if (part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Decimal &&
                                          (part as DataFieldPart).Type != DataTypes.Integer &&
                                          (part as DataFieldPart).Type != DataTypes.Double &&
                                          (part as DataFieldPart).Type != DataTypes.String))
                return false;

            if (part is SmartObjectFieldPart)
            {
                foreach (var item in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType) Enum.Parse(typeof (PropertyType), item.Type);
                    if (type != PropertyType.Decimal &&
                        type != PropertyType.Number &&
                        type != PropertyType.Text)
                        return false;
                }
            }

            return true;
        }

	    /// <summary>
	    /// Only String data fields and Text or Memo SmartObject returns count as strings; every
	    /// other part kind, literals included, passes.
	    /// </summary>
	    protected bool IsValidStringPart(K2FieldPart part)
        {
            if (part is DataFieldPart && (part as DataFieldPart).Type != DataTypes.String)
                return false;

            if (part is SmartObjectFieldPart)
            {
                foreach (var item in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType) Enum.Parse(typeof (PropertyType), item.Type);
                    if (type != PropertyType.Text && type != PropertyType.Memo)
                        return false;
                }
            }
            return true;
        }

        protected bool IsValidUserOrStringPart(K2FieldPart part)
		{
			// User fields are accepted outright; anything else must meet the string rules.
			if(part is UserFieldPart)
				return true;
			
			return IsValidStringPart(part);
		}

        protected bool ValidateTextBoxHasIntegerTypeField(K2TextBox txtBox, string message)
        {
            // Needs exactly one part, so a literal followed by a data field fails even if each
            // part alone would pass.
            return ValidateControl(txt =>
                                    txt.K2Field.Parts.Count == 1 && 
                                    IsValidIntegerPart(txt.K2Field.Parts[0]),
                                   txtBox,
                                   message);
        }

        protected bool ValidateTextBoxHasIntegerInRange(K2TextBox txtBox, string message, int lowValue, int highValue)
        {
            // The range is inclusive: with 1 and 12, "12" passes and "13" fails; int.Parse is
            // reached only after IsNumber succeeds because && short-circuits.
            return ValidateControl(txt =>
                                    txt.K2Field.Parts.Count == 1 && 
                                    txt.K2Field.Parts[0] is ValueTypePart &&
                                    StandardValidation.IsNumber(txt.K2Field.Parts[0].Text) &&
                                    int.Parse(txt.K2Field.Parts[0].Text) >= lowValue &&
                                    int.Parse(txt.K2Field.Parts[0].Text) <= highValue,
                                   txtBox,
                                   message);
        }
        
        protected DateTime? ValidateTextBoxIsDate(K2TextBox txtBox, K2Field k2Field, string message)
	    {
			// A date is returned only for a valid field made of one literal part; a valid field
			// reference, or any failure, yields null.
			if(ValidateControl(txt => ValidateDateValue(k2Field), txtBox, message) && k2Field.Parts.Count == 1 && k2Field.Parts[0] is ValueTypePart)
			{
				DateTime d;
				// The TryParse result is not checked; when parsing fails, d holds
				// default(DateTime).
				DateTime.TryParse(k2Field.DesignTimeValue, out d);
				return d;
			}
			return null;
		}
		
		/// <summary>
		/// With one part, the part type is checked first and a literal is then read from
		/// DesignTimeValue; with zero or several parts, the combined design-time value must be a
		/// date.
		/// </summary>
		private bool ValidateDateValue(K2Field k2Field)
		{
			if (k2Field.Parts.Count == 1)
			{
				if(!IsValidDatePart(k2Field.Parts[0]))
				{
					return false;
				}
				if(k2Field.Parts[0] is ValueTypePart)
				{
					return StandardValidation.IsDate(k2Field.DesignTimeValue);
				}
				
				//user already set value to something that is of a valid type
			    return true;
			}
			return StandardValidation.IsDate(k2Field.DesignTimeValue);
		}

		protected bool ValidateTextBoxHasMultipleEmailTypeFields(K2TextBox txtBox, string message)
        {
			// Checks the field as a whole, so several address parts are judged together.
			return ValidateControl(txt => StandardValidation.IsEmail(txt.K2Field), txtBox, message);
        }

        protected bool ValidateTextBoxHasNoEmailTypeFields(K2TextBox txtBox, string message)
        {
			// Uses the IsEmail overload that takes the text box itself, and fails when it reports
			// an email.
			return ValidateControl(txt => !StandardValidation.IsEmail(txt), txtBox, message);
        }

		protected bool ValidateTextBoxIsNotEmpty(K2TextBox txtBox, string message)
		{
			return ValidateControl(txt => !txt.IsEmpty, txtBox, message);
		}

        protected bool ValidateComboBoxIsNotEmpty(K2ComboBox cmbBox, string message)
        {
            // A combo box counts as empty when its field text is null or "".
            return ValidateControl(cmb => !String.IsNullOrEmpty(cmb.K2Field.Text), cmbBox, message);
        }

        protected bool ValidateControl<T>(Predicate<T> validation, T control, string message) where T : FrameworkElement
        {
			// Once the page is loaded, hidden controls pass automatically so collapsed inputs
			// cannot block the wizard; before loading, every control is checked.
			if (IsLoaded && !control.IsVisible) return true;
			if (validation(control))
				return true;

			// The message is shown on the control itself and the page is marked invalid; returning
			// false lets callers combine several checks.
			ShowK2Error(control, message);
			this.IsValid = false;
            return false;
        }

        /// <summary>
        /// Folds a separately computed check into IsValid; a true result leaves the current state
        /// untouched.
        /// </summary>
        protected void Validate(bool result)
        {
			if (result)
				return;

            this.IsValid = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Each data control writes back its own values; overrides can save page-level state too.
        /// </summary>
        public virtual void SaveData()
        {
            foreach(var control in GetDataControls())
            {
                control.SaveData();
            }
        }

        public virtual void InitializeData()
        {
            foreach(var control in GetDataControls())
            {
                control.InitializeData();
            }
        }

        public virtual void DoValidation()
        {
            foreach(var control in GetDataControls())
            {
                control.DoValidation();
            }
        }

        /// <summary>
        /// Lets outside code rerun the context-button wiring after the page is built.
        /// </summary>
        public void SetContext()
        {
            OnSetPluginContext();
        }


        #endregion

        /// <summary>
        /// Yields logical children implementing IDataControl lazily, one at a time; overriding this
        /// changes the set used by the resource, load, save and validation passes.
        /// </summary>
        public virtual IEnumerable<IDataControl> GetDataControls()
        {
            foreach(var dataControl in this.GetLocigalChildElements<IDataControl>())
            {
                yield return dataControl;
            }
        }
    }
}
