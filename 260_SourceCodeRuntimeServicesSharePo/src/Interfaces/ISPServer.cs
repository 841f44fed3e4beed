/*
 * A SharePoint server identified by Guid Id and URL.
 */
using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPServer
    {
        Guid Id { set; get; }
        string URL { set; get; }
    }
}
