// Stand-in for the description of a form view that a scope node offers: its name, the view and the control it hosts.
using System;

namespace Microsoft.ManagementConsole
{
    public class FormViewDescription
    {
        public string DisplayName { get; set; }
        public Type ControlType { get; set; }
        public Type ViewType { get; set; }
    }
}
