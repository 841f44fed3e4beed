using System;
using System.Collections.Generic;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Interfaces;

namespace SmartObjectService.Web
{
  /// <summary>
  /// The publishing and paging settings read by the server context on each call.
  /// </summary>
  public interface ISmartObjectSettingsContext : ISettingsContext
  {
    /// <summary>
    /// Scope to include, exclude, or publish all?
    /// </summary>
    PublishSmartObjects PublishSmartObjects { get; set; }
    /// <summary>
    /// Identities of the SmartObjects to publish or exclude based on PublishSmartObjects
    /// </summary>
    IList<Guid> SmartObjectsFilter { get; set; }
    /// <summary>
    /// The list method name configured for each SmartObject, keyed by guid.
    /// </summary>
    IDictionary<Guid, String> ConfiguredSmartObjectListMethods { get; }
    IDictionary<Guid, string> PrimaryKeys { get; }
    /// <summary>
    /// Page size used by server paging, and used as the divisor when skipped records are turned
    /// into a page number.
    /// </summary>
    int PageSize { get; set; }
    /// <summary>
    /// When false, skipping is done client side by seeking the reader.
    /// </summary>
    bool PagingEnabled { get; set; }
    IDictionary<Guid, ISmartObjectFacade> SmartObjects { get; set; }
    void ReLoad();
    bool Reload(IApplicationCache currentCache, IApplicationCache deltaCache);
  }

  /// <summary>
  /// The default value, 0, publishes every SmartObject.
  /// </summary>
  public enum PublishSmartObjects
  {
    All = 0,
    Included = 1,
    /// <summary>
    /// With Excluded, everything is published except the guids in SmartObjectsFilter.
    /// </summary>
    Excluded = 2
  }
}
