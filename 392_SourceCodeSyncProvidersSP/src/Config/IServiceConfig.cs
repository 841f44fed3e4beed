using System;
using System.Net;

namespace SourceCode.Sync.Providers.SP.Config
{
  /// <summary>
  /// Provides a way to manage SharePoint provider configuration data
  /// </summary>
  public interface IServiceConfig
  {
    /// <summary>
    /// Gets the site URL.
    /// </summary>
    /// <value>The site URL.</value>
    string SiteUrl { get; }

    /// <summary>
    /// Gets the OAuth resource ID.
    /// </summary>
    /// <value>The OAuth resource ID.</value>
    Guid OAuthResourceId { get; }

    /// <summary>
    /// Gets the OAuth resource audience.
    /// </summary>
    /// <value>The OAuth resource audience.</value>
    string OAuthResourceAudience { get; }

    /// <summary>
    /// Gets the service timeout milliseconds.
    /// </summary>
    /// <value>The service timeout milliseconds.</value>
    int ServiceTimeoutMilliseconds { get; }

    /// <summary>
    /// Gets the credentials.
    /// </summary>
    /// <value>The credentials.</value>
    ICredentials Credentials { get; }

    /// <summary>
    /// Gets the retry count.
    /// </summary>
    /// <value>The retry count.</value>
    int RetryCount { get; }

    /// <summary>
    /// Gets the change log retention period.
    /// </summary>
    /// <value>
    /// The change log retention period.
    /// </value>
    int ChangeLogRetentionPeriod { get; }
  }
}
