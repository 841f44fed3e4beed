using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Caching
{
    /// <summary>
    /// The cached general settings of the SharePoint sites.
    /// </summary>
    public interface ISharePointSettingsCollection
    {
        IEnumerable<ISharePointSetting> Settings { get; }
    }
}
