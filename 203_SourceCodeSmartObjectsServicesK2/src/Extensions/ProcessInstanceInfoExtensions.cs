/*
 * Turns a process instance's textual Status into the ProcessInstanceStatus enum.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    public static class ProcessInstanceInfoExtensions
    {
        /// <summary>
        /// Gets the process instance status.
        /// </summary>
        /// <returns></returns>
        public static SourceCode.Workflow.Management.ProcessInstanceStatus GetProcessInstanceStatus(this SourceCode.Workflow.Management.ProcessInstance instance)
        {
            int status;
            // Numeric text is cast directly, so "2" gives enum value 2 even if no member has that
            // value; null or non-numeric text such as "abc" yields Unknown.
            return int.TryParse(instance.Status, out status) ? (SourceCode.Workflow.Management.ProcessInstanceStatus)status : SourceCode.Workflow.Management.ProcessInstanceStatus.Unknown;
        }
    }
}
