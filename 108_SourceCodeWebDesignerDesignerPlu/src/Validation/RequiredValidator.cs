namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// Provides validation for a required field.
    /// </summary>
    public class RequiredValidator : ValidatorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredValidator"/> class.
        /// </summary>
        public RequiredValidator()
            : base()
        {
        }

        internal override string ErrorMessage
        {
            get { return Resources.MessageRequiredField; }
        }

        internal override bool Validate(string value)
        {
            // Only null and "" fail. A string of spaces counts as filled in.
            return !string.IsNullOrEmpty(value);
        }
    }
}
