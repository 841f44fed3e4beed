/*
 * Per-list integration settings for a SharePoint list: whether to create SmartObjects, forms,
 * workflows and edit, display and start forms, plus the FormSubmitted, EventOccurred and Manual
 * flags. These flags are nullable, so a setting can leave a choice unset. It also carries form
 * URLs, the SmartObject name and whether the list exists.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPListSetting
    {
        string Name { set; get; }
        Guid Id { set; get; }
        ISPList List { set; get; }
        Guid ListID { set; get; }
        bool? CreateSmartObjects { set; get; }
        bool? CreateForms { set; get; }
        bool? CreateWorkflows { set; get; }
        bool? CreateEditForm { set; get; }
        bool? CreateDisplayForm { set; get; }
        bool? CreateStartForm { set; get; }
        bool? FormSubmitted { set; get; }
        bool? EventOccurred { set; get; }
        bool? Manual { set; get; }
        bool? IsDocumentLibrary { set; get; }
        /// <summary>
        /// Category link, set from a deployed category's positive Id by UpdateCategoryIDAnnotation.
        /// </summary>
        int? CategoryID { set; get; }
        int? FormResetVersion { set; get; }
        Guid FormForSubmit { set; get; }
        string SiteURL { set; get; }
        string ListDisplayName { set; get; }
        string StartFormURL { set; get; }
        string DisplayFormURL { set; get; }
        string EditFormURL { set; get; }
        string SmartObjectName { set; get; }
        bool ListExists { set; get; }
        string DefaultFormName { get; set; }
    }
}
