/*
 * Provides the shared base for wizard pages, tying page lifecycle events to overridable hooks and
 * supplying field-type validation helpers. Initialization sets up resources and then loads page
 * data when a data object exists. Activation refreshes the page, deactivation saves data, and
 * validation resets the shared IsValid flag before running DoValidation. Within DoValidation,
 * subclasses call the ValidateX helpers or Validate, and any failure clears IsValid for the rest
 * of that pass.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using TPL = System.Threading.Tasks;

using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.Windows;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.WizardFramework.Panels;

#endregion

namespace SourceCode.Workflow.Wizards.Forms.Pages
{
    public class BasePage : WizardPage
    {
        /// <summary>
        /// Performs the same check as ValidateTextBoxIsNotEmpty, exposed as a predicate that can be
        /// passed to ValidateControl.
        /// </summary>
        public static Predicate<K2TextBox> TextBoxIsNotEmpty = txt => !txt.IsEmpty;

        /// <summary>
        /// Set to true at the start of each OnValidate pass and only ever lowered by
        /// ValidateControl or Validate, so one failure makes the whole pass fail.
        /// </summary>
        internal bool IsValid { get; set; }

        public BasePage()
        {
        }

        public BasePage(PersistableContainerObject dataObject)
            : base(dataObject)
        {
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resources are set up first; loading data is skipped entirely when DataObject is
            // null.
            InitializeResources();
            if(DataObject != null)
                // ReSharper disable once UseIndexedProperty
                InitializeData(DataObject);
        }

        protected override bool OnValidate()
        {
            // The flag must be reset here, otherwise a failure from an earlier validation pass
            // would block every later one.
            IsValid = true;
            DoValidation();

            // Because && short-circuits, base.OnValidate runs only when this page's own checks
            // passed.
            return IsValid && base.OnValidate();
        }

        protected override bool OnDeactivate()
        {
            // Page values are written back before the base deactivation runs, whatever that
            // returns.
            SaveData();
            return base.OnDeactivate();
        }

        protected override bool OnActivate()
        {
            // Base activation runs before Refresh, and its result is returned unchanged.
            bool returnValue = base.OnActivate();
            Refresh();
            return returnValue;
        }

        protected virtual void InitializeResources()
        {
        }

        public SourceCode.Workflow.WizardFramework.Localization.ResManager ResManager { get; protected set; }

        public virtual void Refresh()
        {
        }

        protected bool IsValidDatePart(K2FieldPart part)
        {
            // A data field must be Date or String. Each selected SmartObject return must parse to
            // DateTime or Text, and Enum.Parse throws if the name is not a PropertyType member. A
            // literal value passes only if StandardValidation.IsDate accepts its text. Any other
            // part kind passes.
            if(part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Date && (part as DataFieldPart).Type != DataTypes.String))
                return false;

            if(part is SmartObjectFieldPart)
                foreach(Return returnType in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), returnType.Type);
                    if(type != PropertyType.DateTime && type != PropertyType.Text)
                        return false;
                }

            if(part is ValueTypePart)
                return StandardValidation.IsDate(part.Text);

            return true;
        }

        protected bool IsValidIntegerPart(K2FieldPart part)
        {
            // Same shape as the date check: Integer or String data fields, Number or Text
            // SmartObject returns, and literals checked with StandardValidation.IsNumber.
            if(part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Integer && (part as DataFieldPart).Type != DataTypes.String))
                return false;

            if(part is SmartObjectFieldPart)
                foreach(Return returnType in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), returnType.Type);
                    if(type != PropertyType.Number && type != PropertyType.Text)
                        return false;
                }

            if(part is ValueTypePart)
                return StandardValidation.IsNumber(part.Text);

            return true;
        }

		protected bool IsValidAnyNumberPart(K2FieldPart part)
		{
			// Accepts Decimal, Integer, Long or String data fields. Literal value parts are not
			// examined here and fall through to true.
			if(part is DataFieldPart && ((part as DataFieldPart).Type != DataTypes.Decimal && (part as DataFieldPart).Type != DataTypes.Integer 
                                            && (part as DataFieldPart).Type != DataTypes.Long && (part as DataFieldPart).Type != DataTypes.String))
				return false;

			if(part is SmartObjectFieldPart)
				foreach(Return returnType in (part as SmartObjectFieldPart).GetSelectedReturn)
				{
					PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), returnType.Type);
					if(type != PropertyType.Decimal && type != PropertyType.Number && type != PropertyType.Text)
						return false;
				}
			
			return true;
		}
		protected bool IsValidStringPart(K2FieldPart part)
        {
            // Only String data fields, and Text or Memo SmartObject returns, pass. Other part
            // kinds are accepted.
            if(part is DataFieldPart && (part as DataFieldPart).Type != DataTypes.String)
                return false;

            if(part is SmartObjectFieldPart)
                foreach(Return returnType in (part as SmartObjectFieldPart).GetSelectedReturn)
                {
                    PropertyType type = (PropertyType)Enum.Parse(typeof(PropertyType), returnType.Type);
                    if(type != PropertyType.Text && type != PropertyType.Memo)
                        return false;
                }

            return true;
        }

        protected bool IsValidUserOrStringPart(K2FieldPart part)
        {
            // User parts are accepted outright, and every other part goes through the string
            // check.
            if(part is UserFieldPart)
                return true;
            return IsValidStringPart(part);
        }
		
        protected bool ValidateTextBoxHasIntegerTypeField(K2TextBox txtBox, string message)
        {
            // Requires exactly one part, so a field built from two integer parts still fails.
            return ValidateControl(txt => txt.K2Field.Parts.Count == 1 && IsValidIntegerPart(txt.K2Field.Parts[0]), txtBox, message);
        }

        protected bool ValidateTextBoxIsDate(K2TextBox txtBox, string message)
        {
            return ValidateControl(txt => txt.K2Field.Parts.Count == 1 && IsValidDatePart(txt.K2Field.Parts[0]), txtBox, message);
        }

        protected bool ValidateTextBoxHasMultipleEmailTypeFields(K2TextBox txtBox, string message)
        {
            // Passes the whole field to the email check, so fields made of several parts are
            // allowed.
            return ValidateControl(txt => StandardValidation.IsEmail(txt.K2Field), txtBox, message);
        }

        protected bool ValidateTextBoxIsNotEmpty(K2TextBox txtBox, string message)
        {
            return ValidateControl(txt => !txt.IsEmpty, txtBox, message);
        }

        protected bool ValidateComboBoxIsNotEmpty(K2ComboBox cmbBox, string message)
        {
            return ValidateControl(cmb => !string.IsNullOrEmpty(cmb.K2Field.Text), cmbBox, message);
        }

        protected bool ValidateControl<T>(Predicate<T> validation, T control, string message) where T : FrameworkElement
        {
            // Hidden controls always pass without running the predicate, so checks on invisible
            // controls never block the page.
            if(!control.IsVisible || validation(control))
                return true;

            // On failure the error is shown on the control, IsValid is cleared, and false is
            // returned so callers can combine results.
            ShowK2Error(control, message);
            IsValid = false;
            return false;
        }

        /// <summary>
        /// Handles checks whose result was computed elsewhere. A true result leaves IsValid
        /// untouched, so it can never undo an earlier failure.
        /// </summary>
        protected void Validate(bool result)
        {
            if(result)
                return;
            
            IsValid = false;
        }

        public virtual void SaveData()
        {
        }

        public virtual void InitializeData(PersistableContainerObject dataObject)
        {
        }

        /// <summary>
        /// Called from OnValidate after IsValid is reset. Overrides report failures through the
        /// helpers above.
        /// </summary>
        public virtual void DoValidation()
        {
        }
        /// <summary>
        /// Gives public access to the protected OnSetPluginContext hook.
        /// </summary>
        public void SetContext()
        {
            OnSetPluginContext();
        }
    }
}
