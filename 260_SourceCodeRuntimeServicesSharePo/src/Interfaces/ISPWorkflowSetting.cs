/*
 * A workflow configured for a list setting: workflow name, numeric status and start type, the list
 * and site it targets, SmartObject name, edit form URL, and a folio held as an XML element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPWorkflowSetting
    {
        Guid Id { set; get; }
        string Name { set; get; }
        Guid ListSettingId { set; get; }
        ISPList List { set; get; }
        string WorkflowName { set; get; }
        int Status { set; get; }
        int StartType { set; get; }
        string SiteURL { set; get; }
        Guid ListID { set; get; }
        string SmartObjectName { set; get; }
        bool IsDocumentLibrary { set; get; }
        string EditFormURL { set; get; }
        XElement Folio { set; get; }
    }
}
