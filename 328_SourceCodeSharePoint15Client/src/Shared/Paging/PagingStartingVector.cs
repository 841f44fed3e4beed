using System;

namespace SourceCode.SharePoint15.Client.Shared.Paging
{
    /// <summary>
    /// Paging contains the ID starting points for the item collection of the PagingObject, these have to match the pageNumber used on page request
    /// </summary>
    public class PagingStartingVector
    {

        /// <summary>
        /// PagingIdStartingPosition is set to uint.max if no ID of referenced page is found
        /// </summary>
        /// <value>
        /// The paging identifier starting position.
        /// </value>
        public uint PagingIdStartingPosition { get; set; }

        /// <summary>
        /// PagingIndexStartingPosition is
        /// 0 if there is no items in the collection
        /// 1 if there is less than pageItemCount in the collection
        /// value if the pageItemCount relates to the amount of items in the collection
        /// </summary>
        /// <value>
        /// The paging index starting position.
        /// </value>
        public uint PagingIndexStartingPosition { get; set; }

        /// <summary>
        /// Calculates the page positions.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        internal static uint CalculatePagePositions(uint pageNumber, uint pageSize)
        {
            // Page numbers and page sizes are 1-based, so zero has no starting position.
            if (pageNumber == 0 || pageSize == 0)
            {
                throw new ArgumentException();
            }

            // We are on the first page, calculation is 1*pageSize - pageSize + 1;
            if (pageNumber == 1)
            {
                return 1;
            }

            // pagingSetting is 1, calculation is n -1 * 1 + 1
            if (pageSize == 1)
            {
                return pageNumber;
            }

            // E.g. page 3 with 10 items per page starts at position 21; large values wrap around
            // in unchecked uint arithmetic.
            return (pageNumber - 1) * pageSize + 1;
        }

        /// <summary>
        /// Calculates the starting vector of a paging index, used as starting page position when paging.
        /// Note: This value can overstep to a non-existing page which will result in an empty record set being returned.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageItemCount">The page item count.</param>
        /// <param name="pagingIndex">Index of the paging.</param>
        internal static void CalculatePagingIndexStartingPosition(uint pageNumber, uint pageItemCount, ref PagingIndex pagingIndex)
        {
            var itemCount = pagingIndex.ItemPositionIndex.Count;

            // No items in collection
            if (itemCount <= 0)
            {
                pagingIndex.PagingStartingVector.PagingIndexStartingPosition = 0;
            }
            else
            {

                // Set index value to point to the first item in the collection if there is less items than existing paging value
                if (itemCount < pageItemCount)
                {
                    pagingIndex.PagingStartingVector.PagingIndexStartingPosition = 1;
                }

                else
                {

                    // Set the page item position start as this corresponds to the itemindex in the paging index supplied
                    var pagingPositionStart = CalculatePagePositions(pageNumber, pageItemCount);

                    // Page request outside range minimum start is 1
                    if (pagingPositionStart < 1)
                    {
                        pagingPositionStart++;
                    }

                    pagingIndex.PagingStartingVector.PagingIndexStartingPosition = pagingPositionStart;
                }


            }
        }

        /// <summary>
        /// Calculates the paging start identifier position.
        /// </summary>
        /// <remarks>Having this as [public] due to current legacy paging mechanism in forms handlers.</remarks>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="pageItemCount">The page item count.</param>
        /// <param name="pagingIndex">Index of the paging.</param>
        public static void CalculatePagingStartIdPosition(uint pageNumber, uint pageItemCount, ref PagingIndex pagingIndex)
        {
            // Count comes from the index, so positions are assumed to run from 1 to Count without
            // gaps.
            var itemCount = pagingIndex.ItemPositionIndex.Count;

            // No items in collection, return id as being the root of the collection
            if (itemCount <= 0)
            {
                pagingIndex.PagingStartingVector.PagingIdStartingPosition = 0;
                return;
            }

            var pagingPositionStart = CalculatePagePositions(pageNumber, pageItemCount);

            // One item per page, the starting id is the one before the item on the requested position
            if (pageItemCount == 1)
            {
                // A position past the end gets uint.MaxValue, which marks the page as not found.
                if (pagingIndex.ItemPositionIndex.ContainsKey(pagingPositionStart) == false)
                {
                    pagingIndex.PagingStartingVector.PagingIdStartingPosition = uint.MaxValue;
                    return;
                }

                var singleItemId = pagingIndex.ItemPositionIndex[pagingPositionStart];
                // The ID before the item is stored, so the page starts just after it; an ID of 0
                // wraps to uint.MaxValue.
                singleItemId--;

                pagingIndex.PagingStartingVector.PagingIdStartingPosition = singleItemId;
                return;
            }

            // Starting on a position not in the index counts as past the end.
            if (pagingIndex.ItemPositionIndex.TryGetValue(pagingPositionStart, out uint id) == false)
            {
                pagingIndex.PagingStartingVector.PagingIdStartingPosition = uint.MaxValue;
            }
            else
            {
                // The ID before the item is stored, so the page starts just after it; e.g. ID 7
                // gives 6.
                id--;

                pagingIndex.PagingStartingVector.PagingIdStartingPosition = id;
            }
            return;
            

        }
    }
}
