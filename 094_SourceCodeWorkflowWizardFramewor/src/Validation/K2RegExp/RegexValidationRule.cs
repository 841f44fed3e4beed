using System;
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SourceCode.Workflow.WizardFramework.Validation.K2RegExp
{
    /// <summary>
    /// Validates the text according to the Regular Expressions.
    /// </summary>
    public class RegexValidationRule : ValidationRule
    {


        /// <summary>
        /// Stores the errorMessage.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Stores the regexOptions.
        /// </summary>
        private RegexOptions regexOptions;

        /// <summary>
        /// Stores the regexText.
        /// </summary>
        private string regexText;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        public RegexValidationRule() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        /// <param name="regexText">
        /// The regex Text.
        /// </param>
        public RegexValidationRule(string regexText)
        {
            // The pattern is not parsed here. A malformed pattern only throws ArgumentException
            // when Validate runs.
            this.RegexText = regexText;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        /// <param name="regexText">
        /// The regex Text.
        /// </param>
        /// <param name="errorMessage">
        /// The error Message.
        /// </param>
        public RegexValidationRule(string regexText, string errorMessage)
            : this(regexText)
        {
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexValidationRule"/> class.
        /// </summary>
        /// <param name="regexText">
        /// The regex Text.
        /// </param>
        /// <param name="errorMessage">
        /// The error Message.
        /// </param>
        /// <param name="regexOptions">
        /// The regex Options.
        /// </param>
        public RegexValidationRule(string regexText, string errorMessage, RegexOptions regexOptions)
            : this(regexText)
        {
            this.ErrorMessage = errorMessage;
            // This constructor chains to the one-argument constructor, so it sets the message
            // itself; leaving out this line would drop the message.
            this.RegexOptions = regexOptions;
        }

        /// <summary>
        /// Get and set the Error Message.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set { this.errorMessage = value; }
            
        }

        /// <summary>
        /// Get and set the Regular Expression Options.
        /// </summary>
        public RegexOptions RegexOptions
        {
            get { return this.regexOptions; }
            set { this.regexOptions = value; }
            
        }

        /// <summary>
        /// Get and set the Regular expression text.
        /// </summary>
        public string RegexText
        {
            get { return this.regexText; }
            set { this.regexText = value; }
            
        }

        /// <summary>
        /// Read the matching result.
        /// </summary>
        /// <param name="value">
        /// The input value.
        /// </param>
        /// <param name="cultureInfo">
        /// The culture Info.
        /// </param>
        /// <returns>
        /// The Result of Valid Results.
        /// </returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;
            // A null or empty pattern means there is no rule, so every value passes. Any value
            // that is not a string, null included, is matched as an empty string.
            if (!String.IsNullOrEmpty(RegexText))
                if (!Regex.IsMatch(value as string ?? "", RegexText, RegexOptions))
                    result = new ValidationResult(false, ErrorMessage);

            // IsMatch succeeds if the pattern matches anywhere in the text unless it is anchored.
            // For example, "\d+" accepts "a1b", while "^\d+$" rejects it.
            return result;
        }
        
    }
}
