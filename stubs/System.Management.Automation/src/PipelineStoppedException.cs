// Stand-in for the exception PowerShell raises in a command when its pipeline is stopped.
namespace System.Management.Automation
{
    public class PipelineStoppedException : Exception
    {
        public PipelineStoppedException()
            : base("The pipeline has been stopped.")
        {
        }
    }
}
