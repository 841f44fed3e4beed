/*
 * Paging options that also report whether paging was requested.
 */
namespace SourceCode.Models.Scim.Interfaces
{
    public interface IPagingRequestOptions : IPagingOptions
    {
        /// <summary>
        /// Whether paging is required
        /// </summary>
        bool PagingRequired { get; }
    }
}
