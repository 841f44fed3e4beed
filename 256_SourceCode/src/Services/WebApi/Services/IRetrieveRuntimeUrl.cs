using AutoMapper;

namespace SourceCode.Services.WebApi.Services
{
    /// <summary>
    /// Given the name of a form in a package, retrieve the runtime URL for a given SmartForm object
    /// </summary>
    public interface IRetrieveRuntimeUrl : IValueResolver
    {
        /// <summary>
        /// Retrieves the configured runtime URL with the provided form query string.
        /// </summary>
        /// <param name="formName">The form to use in the query string, this should be the fully qualified name of the form.</param>
        /// <returns>The runtime URL with the provided form provided in the query string.</returns>
        string RuntimeUrlForForm(string formName);

        /// <summary>
        /// Retrieves the configured runtime URL.
        /// </summary>
        string GetRuntimeUrl();
    }
}
