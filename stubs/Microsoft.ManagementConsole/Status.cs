// Stand-ins for the status objects the console passes to a snap-in's and a node's handlers.
namespace Microsoft.ManagementConsole
{
    public class SyncStatus
    {
    }

    public class AsyncStatus : SyncStatus
    {
    }
}
