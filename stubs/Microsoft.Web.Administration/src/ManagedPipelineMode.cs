// Stand-in for how an IIS application pool runs managed code.
namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }
}
