/*
 * One general setting record: a typed key-value pair identified by Id and scoped to a site and
 * root site.
 */
using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface IGeneralSetting
    {
        Guid Id { set; get; }
        string SiteURL { set; get; }
        string Key { set; get; }
        string Value { set; get; }
        string Type { set; get; }
        string RootSiteURL { set; get; }
    }
}
