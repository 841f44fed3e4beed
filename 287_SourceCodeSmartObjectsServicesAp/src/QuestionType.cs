/*
 * Five question kinds, from AllThatApply at 0 through Attachment at 4.
 */
namespace SourceCode.SmartObjects.Services.AppWizard
{
    public enum QuestionType
    {
        AllThatApply,
        SelectOne,
        Feedback,
        StarRating,
        Attachment
    }
}
