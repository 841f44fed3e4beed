#region Using Directives
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading.Tasks;
#endregion

namespace SourceCode.MessageBus.MsGraph.Connection
{
    /// <summary>
    /// Provides a view over DbConnectionStringBuilder with support for mutators applicable to this provider's connection string syntax.
    /// </summary>
    public class MsGraphConnectionStringBuilder : ConnectionStringBuilderBase
    {
        /// <summary>
        /// Graph Threads can span a day, if token expiry causes delays > 5min, re-initialize.
        /// </summary>
        internal DateTime TokenExpiryDT = DateTime.UtcNow;
        /// <summary>
        /// Provide a strong reference to the current GraphClient to prevent it being garbage collected between ctor access (in a loop).
        /// </summary>
        private Microsoft.Graph.GraphServiceClient GraphClient;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MsGraphConnectionStringBuilder"/> class with no initial connection string   .
        /// </summary>
        public MsGraphConnectionStringBuilder() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MsGraphConnectionStringBuilder"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string to use as a seed for this instance.</param>
        public MsGraphConnectionStringBuilder(string connectionString) : base(connectionString) { }
        #endregion

        /// <summary>
        /// Gets a list of supported keywords for this builder.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<string> GetKeywords()
        {
            // These keys must match the ones the properties below read and write.
            yield return "Poll Interval";
            yield return "User ID";
            yield return "Delegate";
            yield return "Timeout";
            yield return "OAuth Resource";
            yield return "OAuth Resource Audience";
            yield return "Retries";
            yield return "StopWorkflow";
            yield return "SaveEmail";
        }

        /// <summary>
        /// Gets or sets the Poll Interval setting (defualts to 30s).
        /// </summary>
        /// <value>Poll Interval as a String.</value>
        public string PollInterval
        {
            get { return GetConvertedValue("Poll Interval", "30S"); }
            set
            {
                // Null falls back to the "30S" default instead of storing null.
                value = value ?? "30S";
                SetConvertedValue("Poll Interval", value, "30S");
            }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value>The user id.</value>
        public string UserID
        {
            get { return GetConvertedValue<string>("User ID", null); }
            set { SetConvertedValue("User ID", value); }
        }

        /// <summary>
        /// Gets or sets the Exchange Resource (i.e https://graph.microsoft.com).
        /// </summary>
        /// <value>The Exchange Resource as a String.</value>
        public string Resource
        {
            get { return GetConvertedValue<string>("OAuth Resource", null); }
            set { SetConvertedValue("OAuth Resource", value); }
        }

        /// <summary>
        /// Gets or sets the Exchange Audience.
        /// </summary>
        /// <value>The Exchange Audience as a String.</value>
        public string Audience
        {
            get { return GetConvertedValue<string>("OAuth Resource Audience", null); }
            set { SetConvertedValue("OAuth Resource Audience", value); }
        }

        /// <summary>
        /// Gets or sets the Exchange Delegate User.
        /// </summary>
        /// <value>The Exchange Delegate User as a String.</value>
        public string Delegate
        {
            get { return GetConvertedValue<string>("Delegate", null); }
            set { SetConvertedValue("Delegate", value); }
        }

        /// <summary>
        /// Gets or sets the Timeout ('120S').
        /// </summary>
        /// <value>The Timeout as a String.</value>
        public string Timeout
        {
            get { return GetConvertedValue<string>("Timeout", "120S"); }
            set
            {
                // Null falls back to the "120S" default instead of storing null.
                value = value ?? "120S";
                SetConvertedValue("Timeout", value, "120S");

            }
        }

        /// <summary>
        /// Gets or sets the Number of Exchange Retries ('-1').
        /// </summary>
        /// <value>Number of retries as an Int.</value>
        public int Retries
        {
            // -1 is returned when "Retries" is absent.
            get { return GetConvertedValue<int>("Retries", -1); }
            set { SetConvertedValue("Retries", value, -1); }
        }

        /// <summary>
        /// Gets or sets the StopWorkflow flag.
        /// </summary>
        /// <value>Flag to indiciate if we must stop the flag as soon as exchange isnt available as a boolean.</value>
        public bool StopWorkfllow
        {
            get { return GetConvertedValue<bool>("StopWorkflow", false); }
            set { SetConvertedValue("StopWorkflow", value, false); }
        }

        /// <summary>
        /// Gets or sets the save mail falg.
        /// </summary>
        /// <value>Flag to flag whether this email wasnt actually sent, but saved.</value>
        public bool SaveEmail
        {
            get { return GetConvertedValue<bool>("SaveEmail", false); }
            set { SetConvertedValue("SaveEmail", value, false); }
        }

        /// <summary>
        /// Gets the Poll Interval as a Timespan.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Invalid PollInterval.</exception>
        /// <value>The Poll Interval as a TimeSpan.</value>
        public TimeSpan PollIntervalTime
        {
            get
            {
                return GetTimeSpan(PollInterval, "Poll Interval");
            }
        }

        /// <summary>
        /// Gets the TimeoutTime as a Timespan.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Invalid TimeoutTime.</exception>
        /// <value>The Timeout as a TimeSpan.</value>
        public TimeSpan TimeoutTime
        {
            get
            {
                return GetTimeSpan(Timeout, "Timeout");
            }
        }

        /// <summary>
        /// Parses a number with an optional upper-case unit suffix S, M, H or D. With no suffix the
        /// unit is seconds. "90" gives 90 seconds, "5M" gives 5 minutes and "1.5H" gives 90
        /// minutes. A lower-case or unknown suffix throws ArgumentOutOfRangeException naming
        /// fieldName. An empty string throws IndexOutOfRangeException.
        /// </summary>
        private TimeSpan GetTimeSpan(string value, string fieldName)
        {
            char spanType = 'S';
            string sVal = value;
            if (!Char.IsDigit(sVal[sVal.Length - 1]))
            {
                spanType = sVal[sVal.Length - 1];
                sVal = sVal.Substring(0, sVal.Length - 1);
            }
            // Double.Parse uses the current culture, so the decimal separator depends on the
            // thread's culture. Text that is not a number throws FormatException.
            double d = Double.Parse(sVal);
            switch (spanType)
            {
                case 'S':
                    return TimeSpan.FromSeconds(d);
                case 'M':
                    return TimeSpan.FromMinutes(d);
                case 'H':
                    return TimeSpan.FromHours(d);
                case 'D':
                    return TimeSpan.FromDays(d);
                default:
                    throw new ArgumentOutOfRangeException(fieldName);
            }
        }

        /// <summary>
        /// Initialises the service client, using the supplied <see cref="ITokenFactory">token factory</see>.
        /// </summary>
        /// <param name="tokenFactory">
        /// The <see cref="ITokenFactory "/> to use for token access.
        /// </param>
        /// <returns>
        /// A valid <see cref="Microsoft.Graph.GraphServiceClient"/> instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">The token factory must not be null.</exception>
        /// <exception cref="Exception">No OAuth Resource was provided.</exception>
        internal Microsoft.Graph.GraphServiceClient GraphServiceClientFactory(ITokenFactory tokenFactory)
        {
            // Resource is checked before the factory, so a missing resource is reported even when
            // the factory is also null.
            if (string.IsNullOrEmpty(this.Resource))
            {
                throw new Exception("No OAuth Resource provided");
            }
            if (tokenFactory == null) { throw new ArgumentNullException(nameof(tokenFactory)); }
            // The token is fixed for this client's lifetime and is never renewed. Use
            // GetGraphServiceClientWithTokenExpiryCheckFactory for long-running work.
            string accessToken = tokenFactory.GetAccessToken(resource: this.Resource,
                                                                               audience: this.Audience);
            // Use this method overload to set an already acquired access token
            return new Microsoft.Graph.GraphServiceClient(new Microsoft.Graph.DelegateAuthenticationProvider(requestMessage =>
            {
                // This runs on each request and always attaches the same bearer token.
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                return Task.CompletedTask;
            }));
        }

        /// <summary>
        /// Creates a GraphServiceClient using TokenFactory data, renewing it when the token is about to expire.
        /// </summary>
        /// <returns></returns>
        internal Microsoft.Graph.GraphServiceClient GetGraphServiceClientWithTokenExpiryCheckFactory(ITokenFactory tokenFactory)
        {
            if (string.IsNullOrEmpty(this.Resource))
            {
                throw new Exception("No OAuth Resource provided");
            }
            if (tokenFactory == null) { throw new ArgumentNullException(nameof(tokenFactory)); }
            // A new client is built when none exists yet or when the token is within 5 seconds of
            // expiry; otherwise the cached client is returned unchanged. TokenExpiryDT starts at
            // construction time, so the first call always builds a client.
            if (DateTime.UtcNow > TokenExpiryDT.AddSeconds(-5) || GraphClient == null)
            {
                // The token has not expired yet, so wait 5 seconds for its expiry time to pass
                // before asking for a new one. This blocks the calling thread.
                if (DateTime.UtcNow < TokenExpiryDT)
                {
                    System.Threading.Tasks.Task.Delay(5000).Wait();
                }

                // The token is captured by the handler below, so this client sends it on every
                // request until a later call replaces the client.
                string accessToken = tokenFactory.GetAccessToken(resource: this.Resource,
                                                                               audience: this.Audience,
                                                                               tokenExpirationTime: out DateTime expiryTime);
                GraphClient = new Microsoft.Graph.GraphServiceClient(new Microsoft.Graph.DelegateAuthenticationProvider(requestMessage =>
                {
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                    return Task.CompletedTask;
                }));
                // The expiry is stored only after the new client exists. If GetAccessToken throws,
                // the previous client and expiry stay as they were.
                TokenExpiryDT = expiryTime;
            }
            return GraphClient;
        }
    }
}
