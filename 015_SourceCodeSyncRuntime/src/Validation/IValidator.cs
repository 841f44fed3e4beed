using SourceCode.Models.Scim.Exceptions;

using System.Threading.Tasks;

namespace SourceCode.Sync.Runtime.Validation
{
    /// <summary>
    /// Provides validation of a SCIM request.
    /// </summary>
    public interface IValidator
    {
        /// <summary>
        /// Gets the exception when the validation fails.
        /// </summary>
        ScimRequestProcessingException Exception { get; }

        /// <summary>
        /// Evaluates whether the SCIM context is valid.
        /// </summary>
        /// <returns>Returns true if the context is valid; otherwise false.</returns>
        Task<bool> IsValid();

        /// <summary>
        /// Validates the SCIM context.
        /// </summary>
        void Validate();
    }
}
