// Stand-in for what an IIS worker process does when its idle time-out passes.
namespace Microsoft.Web.Administration
{
    public enum IdleTimeoutAction
    {
        Terminate = 0,
        Suspend = 1
    }
}
