/*
 * Joins the CSOM and database SharePoint data contracts, adding disposal, a host server connection
 * string, whole or per-item cache clearing, logger setup, and per-server integrated site settings.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.Logging;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPDataService : ISPCSOMDataService, ISPDBDataService, IDisposable
    {
        /// <summary>
        /// Host Server Connection string
        /// </summary>
        string HostServerConnectionString { get; }

        void ClearCache();

        void ClearCache(ITypedItem item);

        void OnInitialize(ILogger logger);

        Dictionary<string, INormalizedGeneralSettings> GetK2IntegratedSiteSettings(string serverUrl);
    }
}
