/*
 * Requires a query result type to expose the Identity it carries, which callers can both read and
 * replace.
 */
#pragma warning disable SA1649 // File name should match first type name
namespace SourceCode.Sync.Storage.Sql.Models
{
    public interface IIdentityQueryResult
    {
        Identity Identity { get; set; }
    }
}
#pragma warning restore SA1649 // File name should match first type name
