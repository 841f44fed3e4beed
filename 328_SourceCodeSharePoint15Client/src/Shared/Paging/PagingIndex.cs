using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.Shared.Paging
{
    /// <summary>
    /// PagingIndex contains metadata used when calculating the position of a paging token for first and last ID of the item collection.
    /// </summary>
    public class PagingIndex
    {
        /// <summary>
        ///  PagingIndex contains metadata used when calculating the position of a paging token for first and last ID of the item collection.
        /// </summary>
        public PagingIndex()
        {
            // Starts with an empty index, which the paging calculations treat as no items.
            ItemPositionIndex = new Dictionary<uint, uint>();

            PagingStartingVector = new PagingStartingVector();
        }

        /// <summary>
        ///  PagingIndex contains metadata used when calculating the position of a paging token for first and last ID of the item collection.
        /// </summary>
        public PagingIndex(Dictionary<uint, uint> itemPositionIndex, PagingStartingVector pagingStartingVector)
        {
            // Keys are 1-based positions and values are item IDs, as the paging lookups read them;
            // the given objects are kept as passed.
            ItemPositionIndex = itemPositionIndex;

            PagingStartingVector = pagingStartingVector;
        }

        /// <summary>
        /// ID'd index of collection entries
        /// </summary>
        public Dictionary<uint, uint> ItemPositionIndex { get; set; }

        /// <summary>
        /// Starting position IDs for the item collection
        /// </summary>
        public PagingStartingVector PagingStartingVector { get; set; }


    }
}
