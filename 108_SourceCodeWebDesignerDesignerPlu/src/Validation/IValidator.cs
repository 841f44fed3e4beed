/*
 * Declares a two-member validation result enum and a contract for checking a string value against
 * a named field.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.General.Validation
{
    public enum ValidationResult
    {
        Invalid,
        Range
    }

    public interface IValidator
    {
        void Validate(string value, string fieldName);
        bool TryValidate(string value, string fieldName, out string errorMessage);
    }
}
