/*
 * Defines a designer event whose item is a SitesEventItem, created in the constructor and exposed
 * through a typed property that hides the base one.
 */
namespace SourceCode.Workflow.Design.SharePoint.SitesAndWorkspaces
{
    using System;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Framework.Design;

    [K2Image(typeof(SharePointSitesWizardImage))]
    public class SitesEvent : Event
    {
        public SitesEvent()
        {
            Type = EventTypes.Event;
            EventItem = new SitesEventItem();
        }

        /// <summary>
        /// Reads with an as cast, so a base item of another type gives null rather than throwing.
        /// </summary>
        public new SitesEventItem EventItem
        {
            get { return base.EventItem as SitesEventItem; }
            set { base.EventItem = value; }
        }
    }
}
