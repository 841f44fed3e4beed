/*
 * Carries the ReferenceItem that was double-clicked, so handlers of the reference control's
 * double-click event receive the chosen entry.
 */
namespace SourceCode.Workflow.Wizards.References.Project
{
    public class DoubleClickEventArgs : System.EventArgs
    {
        private ReferenceItem _referenceItem;

        public ReferenceItem ReferenceItem
        {
            get { return _referenceItem; }
        }

        public DoubleClickEventArgs(ReferenceItem referenceItem)
        {
            _referenceItem = referenceItem;
        }
    }
}
