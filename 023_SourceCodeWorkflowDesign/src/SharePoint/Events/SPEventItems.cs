/*
 * Collects the SPEventItem objects that belong to an EventsPropertyWizardDefinition. Name lookup
 * always reports -1 because the items carry no unique names.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Events;

namespace SourceCode.Workflow.Design.SharePoint.Events {
    public class SPEventItems : PersistableObjectCollectionBase<EventsPropertyWizardDefinition, SPEventItem> {
        protected override int GetItemIndexByName(string name) {
            ///We don't have uniquenames on SharePoint eventItems
            return -1;
        }
        public SPEventItems(EventsPropertyWizardDefinition obj)
            : base(obj) { }
    }
}
