using System.Text.RegularExpressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// Provides validation for email addresses.
    /// </summary>
    public class EmailValidator : ValidatorBase
    {
        private static readonly Regex _regularExpression = new Regex(@"\A[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,10}\z");
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailValidator"/> class.
        /// </summary>
        public EmailValidator()
            : base()
        {

        }

        internal override string ErrorMessage
        {
            get { return Resources.EmailValidator; }
        }

        internal override bool Validate(string value)
        {
            // A null value throws in Regex.Match here, unlike RequiredValidator, which rejects
            // null.
            bool isMatch = _regularExpression.Match(value).Success;
            return (isMatch);

        }
    }
}
