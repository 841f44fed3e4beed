using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Caching
{
    /// <summary>
    /// One general setting of a SharePoint site, as the sync store lists it.
    /// </summary>
    public interface ISharePointSetting
    {
        Guid SettingID { get; }

        string SiteUrl { get; }

        string Key { get; }

        string Value { get; }

        string Type { get; }
    }
}
