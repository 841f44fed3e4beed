/*
 * New, edit and display form names and URLs for one list and content type on a site;
 * EnvFieldUrlPart is read-only.
 */
using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface IListFormURLs
    {
        string NewFormURL { get; set; }

        string EditFormURL { get; set; }

        string DisplayFormURL { get; set; }

        string SiteURL { get; set; }

        Guid ListId { get; set; }

        string ContentTypeId { get; set; }

        string NewFormName { get; set; }

        string EditFormName { get; set; }

        string DisplayFormName { get; set; }

        string EnvFieldUrlPart { get; }
    }
}
