// Stand-in for the console's form view: a result view that hosts a Windows Forms control for a scope node.
namespace Microsoft.ManagementConsole
{
    public class FormView
    {
        public ScopeNode ScopeNode { get; set; }
    }
}
