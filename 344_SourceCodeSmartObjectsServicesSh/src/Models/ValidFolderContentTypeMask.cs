/*
 * Chooses which of a list's content types are valid, based on exclusion flags. The constructor
 * turns exclusion items into five flags. GetValidK2ContentTypes then filters by content type id
 * prefix. It handles only three flag combinations and returns an empty list for any other.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    public class ValidFolderContentTypeMask
    {
        /// <summary>
        /// All flags start false. Only the constructor sets them.
        /// </summary>
        private bool _excludeFolderContentType;
        private bool _excludeSummaryTaskContentType;
        private bool _excludeDocumentSetContentType;
        private bool _excludeDiscussionContentType;
        private bool _excludeVideoContentType;
        /// <summary>
        /// Ids are matched by prefix. Every other id here starts with "0x0120", and the video id
        /// also starts with the document set id. So a folder check alone would also catch the
        /// others.
        /// </summary>
        private const string FolderContentTypeId = "0x0120";
        private const string DocumentSetContentTypeId = "0x0120D520";
        private const string SummaryTaskContentTypeId = "0x012004";
        private const string VideoContentTypeId = "0x0120D520A808";
        private const string DiscussionContentTypeId = "0x012002";

        /// <summary>
        /// Repeated items only set the same flag again. Items with no matching case are ignored.
        /// </summary>
        public ValidFolderContentTypeMask(IEnumerable<ContentTypeExclusionMaskItem> exclusionCollection)
        {
            foreach (var contentType in exclusionCollection)
            {
                switch (contentType)
                {
                    case ContentTypeExclusionMaskItem.DiscussionContentType:
                        this._excludeDiscussionContentType = true;
                        break;
                    case ContentTypeExclusionMaskItem.DocumentSetContentType:
                        this._excludeDocumentSetContentType = true;
                        break;
                    case ContentTypeExclusionMaskItem.FolderContentType:
                        this._excludeFolderContentType = true;
                        break;
                    case ContentTypeExclusionMaskItem.SummaryTaskContentType:
                        this._excludeSummaryTaskContentType = true;
                        break;
                    case ContentTypeExclusionMaskItem.VideoContentType:
                        this._excludeVideoContentType = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The branches test exact flag combinations. An empty mask, or a combination such as
        /// folder plus discussion, matches none and returns the empty list.
        /// </summary>
        public IList<K2ContentType> GetValidK2ContentTypes(IK2List k2List)
        {
            IList<K2ContentType> k2ContentTypes = new List<K2ContentType>();

            if (this._excludeFolderContentType && !this._excludeDiscussionContentType 
                && !this._excludeSummaryTaskContentType && !this._excludeDocumentSetContentType
                && !this._excludeVideoContentType)
            {
                // Only folder excluded. This drops folder-derived ids except document set,
                // discussion and summary task. Video "0x0120D520A808" also stays because it starts
                // with "0x0120D520", while plain "0x0120" is dropped.
                k2ContentTypes =
                k2List.ContentTypes
                    .Select(listContentType => new { listContentType, contentTypeId = listContentType.GetProperty<string>("Id") })
                    .Where(f =>
                        !f.contentTypeId.StartsWith(FolderContentTypeId) ||
                        f.contentTypeId.StartsWith(DocumentSetContentTypeId) ||
                        f.contentTypeId.StartsWith(DiscussionContentTypeId) ||
                        f.contentTypeId.StartsWith(SummaryTaskContentTypeId))
                    .Select(f => f.listContentType)
                    .ToList();

            }
            else if (this._excludeFolderContentType && this._excludeDocumentSetContentType 
                && this._excludeVideoContentType && !this._excludeDiscussionContentType 
                && !this._excludeSummaryTaskContentType)
            {
                // && binds tighter than ||, so this keeps ids that are neither folder nor document
                // set, plus discussion and summary task. Video starts with the folder id and none
                // of the allowed ids, so it is dropped, as is document set.
                k2ContentTypes =
                k2List.ContentTypes
                    .Select(listContentType => new { listContentType, contentTypeId = listContentType.GetProperty<string>("Id") })
                    .Where(f =>
                        !f.contentTypeId.StartsWith(FolderContentTypeId) &&
                        !f.contentTypeId.StartsWith(DocumentSetContentTypeId) ||
                        f.contentTypeId.StartsWith(DiscussionContentTypeId) || 
                        f.contentTypeId.StartsWith(SummaryTaskContentTypeId))
                    .Select(f => f.listContentType)
                    .ToList();
            }
            else if (this._excludeFolderContentType && this._excludeSummaryTaskContentType 
                && this._excludeDocumentSetContentType && !this._excludeVideoContentType 
                && !this._excludeDiscussionContentType)
            {
                // Filter only for the particular content types
                k2ContentTypes =
                k2List.ContentTypes
                    .Select(listContentType => new { listContentType, contentTypeId = listContentType.GetProperty<string>("Id") })
                    .Where(f =>
                        !f.contentTypeId.StartsWith(FolderContentTypeId) &&
                        !f.contentTypeId.StartsWith(DocumentSetContentTypeId) &&
                        !f.contentTypeId.StartsWith(SummaryTaskContentTypeId) ||
                        f.contentTypeId.StartsWith(DiscussionContentTypeId) ||
                        f.contentTypeId.StartsWith(VideoContentTypeId))
                    .Select(f => f.listContentType)
                    .ToList();
            }

            // The third branch keeps ids outside the folder, document set and summary task
            // prefixes, plus discussion and video. Video must be named there because it starts
            // with the document set id.
            return k2ContentTypes;
        }
    }
}
