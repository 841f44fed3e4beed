/*
 * Holds one validation outcome: a message, the name of the attribute it concerns, and a result
 * type.
 */
namespace SourceCode.EnvironmentSettings.Client
{
    public class FieldValidationResult
    {
        private string _fieldAttributeName;

        private string _validationMessage;

        private FieldValidationResultTypes _fieldValidationResultType;

        /// <summary>
        /// With no arguments, or with only a message, the attribute name is null and the type is
        /// NotApplicable.
        /// </summary>
        public FieldValidationResult() : this(string.Empty, null, FieldValidationResultTypes.NotApplicable) { }

        public FieldValidationResult(string validationMessage) : this(validationMessage, null, FieldValidationResultTypes.NotApplicable) { }

        /// <summary>
        /// Naming an attribute without giving a type makes the result an Error.
        /// </summary>
        public FieldValidationResult(string validationMessage, string fieldAttributeName) : this(validationMessage, fieldAttributeName, FieldValidationResultTypes.Error) { }

        public FieldValidationResult(string validationMessage, string fieldAttributeName, FieldValidationResultTypes fieldValidationResultType)
        {
            this._validationMessage = validationMessage;
            this._fieldAttributeName = fieldAttributeName;
            this._fieldValidationResultType = fieldValidationResultType;
        }

        public string FieldAttributeName
        {
            get { return this._fieldAttributeName; }
            set { this._fieldAttributeName = value; }
        }

        public string ValidationMessage
        {
            get { return this._validationMessage; }
            set { this._validationMessage = value; }
        }

        public FieldValidationResultTypes FieldValidationResultType
        {
            get { return this._fieldValidationResultType; }
            set { this._fieldValidationResultType = value; }
        }
    }
}
