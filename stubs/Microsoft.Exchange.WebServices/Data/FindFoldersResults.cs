// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The answer to a folder search: how many folders it found.</summary>
    public class FindFoldersResults
    {
        internal FindFoldersResults(int totalCount)
        {
            TotalCount = totalCount;
        }

        public int TotalCount { get; private set; }
    }
}
