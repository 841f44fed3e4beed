// Stand-in for the console's wait cursor setting, passed along when a dialog is shown.
namespace Microsoft.ManagementConsole.Advanced
{
    public class WaitCursor
    {
    }
}
