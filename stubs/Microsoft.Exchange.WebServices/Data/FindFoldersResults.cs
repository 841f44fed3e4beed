// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Has no MoreAvailable or NextPageOffset here, which the library's FindFoldersResults
    /// provides.
    /// </summary>
    public class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults(int totalCount)
            : this(new Folder[0], totalCount)
        {
        }

        internal FindFoldersResults(IEnumerable<Folder> folders, int totalCount)
        {
            Folders = new Collection<Folder>(new List<Folder>(folders));
            TotalCount = totalCount;
        }

        public int TotalCount { get; private set; }
        public Collection<Folder> Folders { get; private set; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
