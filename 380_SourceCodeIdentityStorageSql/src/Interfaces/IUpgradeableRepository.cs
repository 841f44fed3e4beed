/*
 * Contract for a repository that can bring its own storage up to date.
 */
namespace SourceCode.Identity.Storage.Sql.Interfaces
{
    public interface IUpgradeableRepository
    {
        void UpgradeRepository();
    }
}
