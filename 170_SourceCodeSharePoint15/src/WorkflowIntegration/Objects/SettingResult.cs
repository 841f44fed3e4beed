/*
 * Holds three settable values, a Guid identifier and two strings, with no logic or checks.
 */
namespace SourceCode.SharePoint15.WorkflowIntegration.Objects
{
    using System;

    public class SettingResult
    {
        public Guid SettingId { get; set; }
        public string SharePointSiteUrl { get; set; }
        public string ListSmartObject { get; set; }
    }
}
