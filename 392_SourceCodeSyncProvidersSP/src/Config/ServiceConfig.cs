using System;
using System.Net;

namespace SourceCode.Sync.Providers.SP.Config
{
    /// <summary>
    /// Configures the service configuration.
    /// </summary>
    /// <seealso cref="SourceCode.Sync.Providers.SP.Config.IServiceConfig" />
    public sealed class ServiceConfig : IServiceConfig
    {
        /// <summary>
        /// Gets the site URL.
        /// </summary>
        /// <value>The site URL.</value>
        public string SiteUrl { get; }

        /// <summary>
        /// Gets the o authentication resource.
        /// </summary>
        /// <value>The o authentication resource.</value>
        public Guid OAuthResourceId { get; }

        /// <summary>
        /// Gets the o authentication resource audience.
        /// </summary>
        /// <value>The o authentication resource audience.</value>
        public string OAuthResourceAudience { get; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <value>The credentials.</value>
        public ICredentials Credentials { get; }

        /// <summary>
        /// Gets the service timeout milliseconds.
        /// </summary>
        /// <value>The service timeout milliseconds.</value>
        public int ServiceTimeoutMilliseconds { get; }

        /// <summary>
        /// Gets the retry count.
        /// </summary>
        /// <value>The retry count.</value>
        public int RetryCount { get; }

        /// <summary>
        /// Gets the change log retention period.
        /// </summary>
        /// <value>The change log retention period.</value>
        public int ChangeLogRetentionPeriod { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConfig"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="serviceTimeoutMilliseconds">The service timeout milliseconds.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <param name="changeLogRetentionPeriod">The change log retention period.</param>
        /// <exception cref="System.ArgumentNullException">siteUrl</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// serviceTimeoutMilliseconds
        /// or
        /// retryCount
        /// </exception>
        private ServiceConfig(string siteUrl, int serviceTimeoutMilliseconds, int retryCount, int changeLogRetentionPeriod)
        {
            // These checks are shared by both public constructors. The change-log retention period
            // is not range-checked.
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException(nameof(siteUrl));
            }

            if (serviceTimeoutMilliseconds <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(serviceTimeoutMilliseconds));
            }

            if (retryCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(retryCount));
            }

            this.SiteUrl = siteUrl;
            this.ServiceTimeoutMilliseconds = serviceTimeoutMilliseconds;
            this.RetryCount = retryCount;
            this.ChangeLogRetentionPeriod = changeLogRetentionPeriod;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConfig"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="oAuthResourceId">AAD ApplicationId.</param>
        /// <param name="oAuthResourceAudience">Audience to request tokens for.</param>
        /// <param name="serviceTimeoutMilliseconds">The service timeout milliseconds.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <param name="changeLogRetentionPeriod">The change log retention period.</param>
        /// <exception cref="System.ArgumentException">oAuthResourceId</exception>
        public ServiceConfig(
            string siteUrl,
            Guid oAuthResourceId,
            string oAuthResourceAudience,
            int serviceTimeoutMilliseconds,
            int retryCount,
            int changeLogRetentionPeriod)
            : this(siteUrl, serviceTimeoutMilliseconds, retryCount, changeLogRetentionPeriod)
        {
            // This constructor leaves Credentials null, and the credentials constructor leaves the
            // OAuth fields at their defaults. Which of them is set shows how the configuration was
            // built.
            if (oAuthResourceId == Guid.Empty)
            {
                throw new ArgumentException(nameof(oAuthResourceId));
            }

            this.OAuthResourceId = oAuthResourceId;
            // The audience may be null or empty. Only the resource id is checked.
            this.OAuthResourceAudience = oAuthResourceAudience;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceConfig"/> class.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="credentials">The credentials.</param>
        /// <param name="serviceTimeoutMilliseconds">The service timeout milliseconds.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <param name="changeLogRetentionPeriod">The change log retention period.</param>
        /// <exception cref="System.ArgumentNullException">credentials</exception>
        public ServiceConfig(string siteUrl, ICredentials credentials, int serviceTimeoutMilliseconds, int retryCount, int changeLogRetentionPeriod)
            : this(siteUrl, serviceTimeoutMilliseconds, retryCount, changeLogRetentionPeriod)
        {
            this.Credentials = credentials ?? throw new System.ArgumentNullException(nameof(credentials));
        }
    }
}
