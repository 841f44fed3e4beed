// Stand-in for the interface of a control hosted in a form view: the view hands itself to the control.
namespace Microsoft.ManagementConsole
{
    public interface IFormViewControl
    {
        void Initialize(FormView view);
    }
}
