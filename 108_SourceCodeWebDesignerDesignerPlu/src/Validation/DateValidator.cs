using System;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using System.Windows;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// Provides validation for controls working with date/time values.
    /// </summary>
    public class DateValidator : ValidatorBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DateValidator"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public bool IsValid { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [contains expression].
        /// </summary>
        /// <value><c>true</c> if [contains expression]; otherwise, <c>false</c>.</value>
        public bool ContainsExpression { get; set; }
        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>The name of the field.</value>
        public string FieldName { get; set; }
        /// <summary>
        /// Gets or sets the actual value of the date expression input.
        /// </summary>
        /// <value>The actual value.</value>
        public DateTime ActualValue { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DateValidator"/> class.
        /// </summary>
        public DateValidator()
        {
            // These flags are set only by TryValidate, so a fresh instance reads as invalid to
            // DateRangeValidator until it has run.
            ContainsExpression = false;
            IsValid = false;
        }

        internal override string ErrorMessage
        {
            get { return Resources.DateTimeValidator; }
        }

        internal override bool Validate(string value)
        {
            DateTime dateResult;
            // This is used by the string overload only. The control overload below also records
            // ActualValue and the flags.
            return (DateTime.TryParse(value, out dateResult));
        }

        /// <summary>
        /// Tries to validate a control, using a DateTimePickerControl or WatermarkExpressionBuilder.
        /// </summary>
        /// <param name="dateTimePickerControl">The date time picker control.</param>
        /// <param name="textbox">The textbox.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool TryValidate(DateTimePickerControl dateTimePickerControl, WatermarkExpressionBuilder textbox, string fieldName, out string errorMessage)
        {
            // FieldName is stored so that DateRangeValidator can name this field in its own
            // message.
            FieldName = fieldName;
            errorMessage = string.Empty;
            bool isValid = true;

            // The picker takes precedence whenever it is visible. If neither control is visible,
            // the result is valid and ActualValue keeps its earlier value.
            if (dateTimePickerControl.Visibility == Visibility.Visible)
            {
                // DateTime.MinValue stands for no date selected in the picker.
                if (dateTimePickerControl.SelectedDate == DateTime.MinValue)
                {
                    isValid = false;
                }
                else
                {
                    ActualValue = dateTimePickerControl.SelectedDate;
                }
            }
            else if (textbox.Visibility == Visibility.Visible)
            {
                // A dropped expression cannot be checked for a date until runtime, so it is
                // accepted and flagged so the range check skips it.
                if (ContainsDragContent(textbox.GetXml()))
                {
                    isValid = true;
                    ContainsExpression = true;
                }
                else
                {
                    DateTime date;
                    isValid = DateTime.TryParse(textbox.GetText(true), out date);
                    if (isValid)
                    {
                        ActualValue = date;
                    }
                }
            }

            if (!isValid)
            {
                errorMessage = string.Format(ErrorMessage, fieldName);
            }

            // ContainsExpression is never reset to false here, so once set on this instance it
            // stays set on later calls.
            IsValid = isValid;
            return isValid;
        }

        /// <summary>
        /// Validates a control, using a DateTimePickerControl or WatermarkExpressionBuilder.
        /// </summary>
        /// <param name="dateTimePickerControl">The date time picker control.</param>
        /// <param name="textbox">The textbox.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <exception cref="Exception"></exception>
        public void Validate(DateTimePickerControl dateTimePickerControl, WatermarkExpressionBuilder textbox, string fieldName)
        {
            string errorMessage;
            if (!TryValidate(dateTimePickerControl, textbox, fieldName, out errorMessage))
            {
                throw new Exception(errorMessage);
            }
        }
    }
}
