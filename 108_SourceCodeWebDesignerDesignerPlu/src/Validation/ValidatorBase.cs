using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    /// <summary>
    /// Provides basic validation for controls
    /// </summary>
    public abstract class ValidatorBase : IValidator
    {
        /// <summary>
        /// Returns true only when the text is XML whose root has at least one direct
        /// ExpressionField child, which marks dropped content.
        /// </summary>
        internal bool ContainsDragContent(string xmlString)
        {
            bool result;
            // Indexing after Trim throws on empty or whitespace-only input, and a null string
            // throws too, so callers must pass non-blank text.
            if (xmlString.Trim()[0] == '<') // Is input Xml?
            {
                try
                {
                    result = XDocument.Parse(xmlString).Root.Elements("ExpressionField").Count() > 0;
                }
                catch
                {
                    result = false;
                }
            }
            else
            {
                return false;
            }

            return result;
        }
        
        /// <summary>
        /// Tries to validate control a WatermarkExpressionBuilder.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool TryValidate(WatermarkExpressionBuilder control, string fieldName, out string errorMessage)
        {
            // Dropped expressions bypass the subclass check entirely, so even a required or e-mail
            // rule passes when an expression is present.
            if (ContainsDragContent(control.GetXml()))
            {
                errorMessage = string.Empty;
                return true;
            }
            return TryValidate(control.GetText(true), fieldName, out errorMessage);
        }

        /// <summary>
        /// Validates the specified control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <exception cref="Exception"></exception>
        public void Validate(WatermarkExpressionBuilder control, string fieldName)
        {
            string errorMessage;
            if (!TryValidate(control, fieldName, out errorMessage))
            {
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Tries to validate the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool TryValidate(string value, string fieldName, out string errorMessage)
        {
            bool isValid = Validate(value);
            if (!isValid)
            {
                // ErrorMessage is read only after Validate has run, which NumberValidator relies
                // on to pick its message. {0} in the message becomes the field name.
                errorMessage = string.Format(ErrorMessage, fieldName);
                return isValid;
            }

            errorMessage = string.Empty;
            return isValid;
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <exception cref="Exception"></exception>
        public void Validate(string value, string fieldName)
        {
            string errorMessage;
            if (!TryValidate(value, fieldName, out errorMessage))
            {
                throw new Exception(errorMessage);
            }
        }

        internal abstract bool Validate(string value);

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>The error message.</value>
        internal abstract string ErrorMessage { get; }
    }
}
