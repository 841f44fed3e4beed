/*
 * Contract for checking a request model and reporting the outcome as a ScimError.
 */
namespace SourceCode.Models.Scim.Validation
{
    internal interface IValidator
    {
        ScimError ValidateRequestModel();
    }
}
