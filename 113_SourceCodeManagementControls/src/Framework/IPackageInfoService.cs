/*
 * Read-only counts of total, excluded and active package items.
 */
namespace SourceCode.Management.Controls.Framework
{
    public interface IPackageInfoService
    {
        int TotalItemCount { get; }
        int ExcludedItemCount { get; }
        int ActiveItemCount { get; }
    }
}
