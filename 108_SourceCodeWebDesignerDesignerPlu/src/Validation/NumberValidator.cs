namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// Provides validation for numbers being in a defined range.
    /// </summary>
    public class NumberValidator : ValidatorBase
    {
        /// <summary>
        /// Limits apply only once their setter has run, so a validator built with the default
        /// constructor accepts any decimal.
        /// </summary>
        private decimal _minValue;
        private decimal _maxValue;
        private bool _validateMin = false;
        private bool _validateMax = false;
        private ValidationResult _validationResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberValidator"/> class.
        /// </summary>
        public NumberValidator()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumberValidator"/> class.
        /// </summary>
        /// <param name="minValue">The min number.</param>
        /// <param name="maxValue">The max number.</param>
        public NumberValidator(int minValue, int maxValue)
            : base()
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        /// <value>The min value.</value>
        public decimal MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                _validateMin = true;
            }
        }

        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        /// <value>The max value.</value>
        public decimal MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                _validateMax = true;
            }
        }

        /// <summary>
        /// The message depends on the result of the last Validate call, so read it only after a
        /// failed Validate on the same instance.
        /// </summary>
        internal override string ErrorMessage
        {
            get 
            {
                string errorMessage = string.Empty;
                switch (_validationResult)
                {
                    case ValidationResult.Invalid:
                        //non-numeric
                        errorMessage = Resources.IntegerValidatorNonNumeric;
                        break;
                    case ValidationResult.Range:
                        //out of range
                        errorMessage = string.Format(Resources.IntegerValidatorInvalidRange, MinValue, MaxValue, "{0}");
                        break;
                    default:
                        break;
                }

                return errorMessage; 
            }
        }

        internal override bool Validate(string value)
        {
            decimal actualValue;
            // Parsing uses the current culture, so the decimal separator that is accepted follows
            // the user's locale.
            bool isValid = decimal.TryParse(value, out actualValue);
            if (!isValid)
            {
                _validationResult = ValidationResult.Invalid;
            }
            else
            {
                if (_validateMin)
                {
                    // Both limits are inclusive. With MinValue 1, the value 1 passes and 0.5
                    // fails.
                    isValid = actualValue >= MinValue;
                }

                // The max check is skipped once the min check fails, so a single Range result
                // covers both limits.
                if (_validateMax && isValid)
                {
                    isValid = actualValue <= MaxValue;
                }

                if (!isValid)
                {
                    _validationResult = ValidationResult.Range;
                }
            }

            return isValid;
        }
    }
}
