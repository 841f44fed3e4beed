/*
 * Three queue priorities, High to Low, which IAsyncTaskManagerService.Enqueue takes.
 */
using System.Windows.Forms;

namespace SourceCode.Management.Controls.Framework
{
    public enum QueuePriority
    {
        High,
        Normal,
        Low,
    }
}
