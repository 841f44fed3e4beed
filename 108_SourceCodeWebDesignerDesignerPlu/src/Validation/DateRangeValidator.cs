using System;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// This class provides logic for validating the start and end dates of a range
    /// </summary>
    public class DateRangeValidator
    {
        /// <summary>
        /// Gets or sets the date validator for the start of the date range.
        /// </summary>
        /// <value>The start.</value>
        public DateValidator Start { get; set; }
        /// <summary>
        /// Gets or sets the date validator for the end of the date range.
        /// </summary>
        /// <value>The end.</value>
        public DateValidator End { get; set; }

        /// <summary>
        /// Format string taking two arguments: the start field name as {0} and the end field name
        /// as {1}.
        /// </summary>
        internal string ErrorMessage
        {
            get { return Resources.DateValidatorInvalidRange; }
        }

        /// <summary>
        /// Tries to validate the date range.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool TryValidate(out string errorMessage)
        {
            errorMessage = string.Empty;
            bool isValid = true;

            // The order is compared only when both sides parsed and neither holds a dragged
            // expression, because an expression has no date until runtime. A range with an invalid
            // side therefore passes here; that side's own validator reports the error.
            if (this.Start.IsValid && !this.Start.ContainsExpression && this.End.IsValid && !this.End.ContainsExpression)
            {
                // Equal dates pass, so a range that starts and ends on the same day is accepted.
                if (this.End.ActualValue < this.Start.ActualValue)
                {
                    isValid = false;
                }
            }

            if (!isValid)
            {
                // Start and End must already have run their own TryValidate so that FieldName,
                // IsValid and ActualValue are set.
                errorMessage = string.Format(ErrorMessage, Start.FieldName, End.FieldName);
            }
            return isValid;
        }

        /// <summary>
        /// Validates the date range.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void Validate()
        {
            string errorMessage;
            if (!TryValidate(out errorMessage))
            {
                throw new Exception(errorMessage);
            }
        }
    }
}
