/*
 * Plain settable record of site, list, SmartObject, start-option flags and task form details, with
 * no logic; every property keeps its type's default until assigned.
 */
using System;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    public class SettingsData
    {
        public string SiteURL { get; set; }
        /// <summary>
        /// Guid.Empty until set, because Guid is a value type.
        /// </summary>
        public Guid ListId { get; set; }
        public string SmartObjectName { get; set; }
        public bool Manual { get; set; }
        public bool EventOccured { get; set; }
        public bool FormSubmitted { get; set; }
        public bool Office365 { get; set; }
        public bool DocumentLibrary { get; set; }
        public Guid TaskFormId { get; set; }
        public string TaskFormName { get; set; }
        public string EditFormURL { get; set; }
    }
}
