/*
 * Workflow event, drawn with the records-management icon, that creates a
 * RecordsManagementEventItem and exposes EventItem typed as that class; the getter yields null if
 * the base item holds another type.
 */
using SourceCode.Framework.Design;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    [K2Image(typeof(RecordsManagementIcon))]
    public class RecordsManagementEvent : Event
    {
        public RecordsManagementEvent()
        {
            base.EventItem = new RecordsManagementEventItem();
        }

        public new RecordsManagementEventItem EventItem
        {
            get { return base.EventItem as RecordsManagementEventItem; }
        }
    }
}
