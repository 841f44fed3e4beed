/*
 * Three priority levels listed from highest to lowest, so High is 0.
 */
namespace SourceCode.ProjectSystem
{
    public enum TaskPriority
    {
        High,
        Normal,
        Low,
    }
}
