// Stand-in for the console's message box settings.
using System.Windows.Forms;

namespace Microsoft.ManagementConsole.Advanced
{
    public class MessageBoxParameters
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }
}
