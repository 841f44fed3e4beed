/*
 * Declares enums for deadline and reminder settings; each has a zero member, which C# uses as the
 * default value.
 */
namespace SourceCode.Workflow.Design
{
    public enum DeadlineOption
    {
        None = 0,
        Date,
        Time
    }

    public enum DeadlineType
    {
        None = 0,
        WaitForDeadline,
        ExpireOnDeadline
    }

    public enum ReminderOption
    {
        On = 0,
        /// <summary>
        /// Members without explicit values continue from zero, so After through Time are 1 to 4.
        /// </summary>
        After,
        Before,
        Deadline,
        Time
    }
}
