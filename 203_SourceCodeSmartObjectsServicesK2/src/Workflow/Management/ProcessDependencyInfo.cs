/*
 * Holds a process dependency's title and whether it is critical; Convert copies the two arguments
 * in unchanged.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
    public class ProcessDependencyInfo
    {
        public bool IsCritical { get; set; }
        public string Title { get; set; }

        internal static ProcessDependencyInfo Convert(bool critical, string title)
        {
            return new ProcessDependencyInfo
            {
                IsCritical = critical,
                Title = title
            };
        }
    }
}
