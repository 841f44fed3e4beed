/*
 * Names five content type kinds with explicit values 0 to 4, so reordering the members leaves
 * their numbers unchanged.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models
{
    public enum ContentTypeExclusionMaskItem
    {
        FolderContentType = 0,

        SummaryTaskContentType = 1,

        DocumentSetContentType = 2,

        DiscussionContentType = 3,

        VideoContentType = 4,
    }
}
