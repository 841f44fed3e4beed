/*
 * Two plain records: WorkflowData holds a workflow's identifiers, integer status and start codes,
 * plus the site, list and form fields that SettingsData also carries; WorkfowDataExtended adds
 * event entries and list location details.
 */
namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;
    using System.Collections.Generic;

    public class WorkflowData
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Same name and type as SettingResult.SettingId.
        /// </summary>
        public Guid SettingId { get; set; }

        public string WorkflowName { get; set; }

        public int Status { get; set; }

        public int StartType { get; set; }

        public string SiteURL { get; set; }

        public Guid ListId { get; set; }

        public string SmartObjectName { get; set; }

        public bool Office365 { get; set; }

        public bool DocumentLibrary { get; set; }

        public string TaskFormName { get; set; }

        public Guid TaskFormId { get; set; }

        public string EditFormURL { get; set; }
    }

    public class WorkfowDataExtended : WorkflowData
    {
        /// <summary>
        /// Null until assigned, since no constructor creates this list, unlike the collection in
        /// EventsData.
        /// </summary>
        public List<EventData> EventData { get; set; }

        public string ListName { get; set; }

        public string RelativeUrl { get; set; }

        public string ServiceInstance { get; set; }
    }
}
