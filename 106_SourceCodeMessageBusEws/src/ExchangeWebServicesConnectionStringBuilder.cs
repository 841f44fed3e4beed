namespace SourceCode.MessageBus.Ews
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Exchange.WebServices.Data;

    using SourceCode.DebugLog;

    /// <summary>
    ///     Exchange Web Services Connection String Builder.
    /// </summary>
    public class ExchangeWebServicesConnectionStringBuilder : ConnectionStringBuilderBase
	{
        /// <summary>The filter name for logging.</summary>
        private static readonly string FILTER_NAME = "SourceCode.MessageBus.Ews";

        /// <summary>
        ///     Url
        /// </summary>
        public Uri Url
        {
            // A missing or empty URL yields null instead of throwing. A non-empty value must be
            // absolute, or Uri construction throws.
            get { return string.IsNullOrEmpty(this.GetConvertedValue<string>("URL")) ? null : new Uri(this.GetConvertedValue<string>("URL"), UriKind.Absolute); }
            set
            {
                if (value == null)
                {
                    this.SetConvertedValue("URL", null);
                    return;
                }

                this.SetConvertedValue("URL", value.ToString());
            }
        }

        /// <summary>
        ///     Gets or sets the user ID.
        /// </summary>
        /// <value>
        ///     The user ID.
        /// </value>
        public string UserID
        {
            get { return this.GetConvertedValue<string>("User ID"); }
            set { this.SetConvertedValue("User ID", value); }
        }

        /// <summary>
        ///     Gets or sets the password.
        /// </summary>
        /// <value>
        ///     The password.
        /// </value>
        public string Password
        {
            get { return this.GetConvertedValue<string>("Password"); }
            set { this.SetConvertedValue("Password", value); }
        }

        /// <summary>
        ///     Gets or sets the OAuth resource.
        /// </summary>
        /// <value>
        ///     The OAuth resource.
        /// </value>
        public string Resource
        {
            get { return this.GetConvertedValue<string>("OAuth Resource"); }
            set { this.SetConvertedValue("OAuth Resource", value); }
        }

        /// <summary>
        ///     Gets or sets the OAuth resource audience.
        /// </summary>
        /// <value>
        ///     The OAuth resource audience.
        /// </value>
        public string Audience
        {
            get { return this.GetConvertedValue<string>("OAuth Resource Audience"); }
            set { this.SetConvertedValue("OAuth Resource Audience", value); }
        }

        /// <summary>
        /// Gets or sets the delegate.
        /// </summary>
        /// <value>
        /// The delegate.
        /// </value>
        public string Delegate
        {
            get { return this.GetConvertedValue<string>("Delegate"); }
            set { this.SetConvertedValue("Delegate", value); }
        }

        /// <summary>
        /// Gets or sets the poll interval.
        /// </summary>
        /// <value>
        /// The poll interval.
        /// </value>
        public string PollInterval
        {
            get { return this.GetConvertedValue<string>("Poll Interval", "30S"); }
            set
            {
                // Null is replaced by the default, so the getter and PollIntervalTime always see a
                // parseable "30S" rather than null.
                value = value ?? "30S";
                this.SetConvertedValue("Poll Interval", value, "30S");
            }
        }

        /// <summary>
        /// Gets the poll interval time.
        /// </summary>
        /// <value>
        /// The poll interval time.
        /// </value>
        public TimeSpan PollIntervalTime
        {
            get { return this.GetTimeSpan(this.PollInterval, "Poll Interval"); }
        }

        /// <summary>
        /// Gets or sets the Connection Timeout.
        /// </summary>
        /// <value>
        /// The Connection Timeout.
        /// </value>
        public string Timeout
        {
            get { return this.GetConvertedValue<string>("Timeout", "120S"); }
            set
            {
                // Null falls back to the 120-second default, keeping TimeoutTime parseable.
                value = value ?? "120S";
                this.SetConvertedValue("Timeout", value, "120S");
            }
        }

        /// <summary>
        /// Gets or sets the number of retries.
        /// </summary>
        /// <value>
        /// The retries.
        /// </value>
        public int Retries
        {
            // -1 is returned when no Retries value is stored.
            get { return this.GetConvertedValue<int>("Retries", -1); }
            set { this.SetConvertedValue("Retries", value, -1); }
        }

        /// <summary>
        /// Gets or sets the StopWorkflow.
        /// </summary>
        /// <value>
        /// If the StopWorkflow is true then all the rule's workflow will be shutdown before performing the action
        /// </value>
        public bool StopWorkfllow
        {
            get { return this.GetConvertedValue<bool>("StopWorkflow", false); }
            set { this.SetConvertedValue("StopWorkflow", value, false); }
        }

        /// <summary>
        /// Gets or sets the SaveEmail.
        /// </summary>
        /// <value>
        ///  If the SaveEmail is true then the email will be saved to exchange store
        /// </value>
        public bool SaveEmail
        {
            get { return this.GetConvertedValue<bool>("SaveEmail", false); }
            set { this.SetConvertedValue("SaveEmail", value, false); }
		}


        /// <summary>
        /// Gets the Connection Timeout Timespan.
        /// </summary>
        /// <value>
        /// The Connection Timeout.
        /// </value>
        public TimeSpan TimeoutTime
        {
            get { return this.GetTimeSpan(this.Timeout, "Timeout"); }
        }

        /// <summary>
        /// Gets a timespan value for a string bearing the format interval+suffix.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>A timespan</returns>
        private TimeSpan GetTimeSpan(string value, string fieldName)
        {
            char suffix = 'S';
            string data = value;
            // A value whose last character is not a digit carries a unit suffix, which is stripped
            // before parsing; with no suffix the number is taken as seconds. "30S" and "30" both
            // give 30 seconds, and "5M" gives 5 minutes.
            if (!Char.IsDigit(data[data.Length - 1]))
            {
                suffix = data[data.Length - 1];
                data = data.Substring(0, data.Length - 1);
            }

            // double.Parse follows the current culture and throws on non-numeric text, so a
            // fractional value like "1.5H" (90 minutes) depends on the culture's decimal
            // separator.
            double interval = double.Parse(data);
            // Suffixes are case-sensitive: "5m" falls through to the exception below rather than
            // meaning minutes.
            switch (suffix)
            {
                case 'S': return TimeSpan.FromSeconds(interval);
                case 'M': return TimeSpan.FromMinutes(interval);
                case 'H': return TimeSpan.FromHours(interval);
                case 'D': return TimeSpan.FromDays(interval);
            }

            // The field name is passed so the error identifies which connection-string setting
            // held the bad unit.
            throw new ArgumentOutOfRangeException(fieldName);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether autodiscover is used.
        /// </summary>
        /// <value>
        ///     <c>true</c> if autodiscover is used; otherwise, <c>false</c>.
        /// </value>
        public bool Autodiscover
        {
            get { return this.GetConvertedValue<bool>("Autodiscover", false); }
            set { this.SetConvertedValue("Autodiscover", value, false); }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExchangeWebServicesConnectionStringBuilder" /> class.
        /// </summary>
        public ExchangeWebServicesConnectionStringBuilder()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ExchangeWebServicesConnectionStringBuilder" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public ExchangeWebServicesConnectionStringBuilder(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        ///     Gets the keywords.
        /// </summary>
        /// <returns>A sequence of keywords acceptable by this instance.</returns>
        protected override IEnumerable<string> GetKeywords()
        {
            // Every key read or written by the properties must appear here with identical
            // spelling. The "StopWorkflow" key is spelled differently from its property name, so
            // match on the key string.
            yield return "Poll Interval";
            yield return "User ID";
            yield return "Password";
            yield return "Delegate";
            yield return "URL";
            yield return "Autodiscover";
            yield return "Timeout";
            yield return "OAuth Resource";
            yield return "OAuth Resource Audience";
            yield return "Retries";
            yield return "StopWorkflow";
            yield return "SaveEmail";
        }

        /// <summary>
        ///     Exchanges the service factory.
        /// </summary>
        /// <param name="tokenFactory"></param>
        /// <returns></returns>
        internal ExchangeService ExchangeServiceFactory(ITokenFactory tokenFactory)
        {
            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory", "Start - ExchangeServiceFactory.", LogTypeEnum.Start);

            // A non-empty OAuth Resource selects token authentication and the Exchange2013 schema.
            // Otherwise user or default credentials are used with Exchange2007_SP1.
            if (!string.IsNullOrEmpty(Resource))
            {
                DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                    string.Format("Resource: {0}.", Resource), LogTypeEnum.Trace);

                // The token factory is required only on the OAuth path. Callers using basic or
                // default credentials may pass null.
                if (tokenFactory == null)
                    throw new System.ArgumentNullException("tokenFactory");

                var token = tokenFactory.GetAccessToken(Resource, Audience);

                DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                    string.Format("Access Token: {0}.", string.IsNullOrEmpty(token) ? "(none)" : "(hidden)"), LogTypeEnum.Trace, true);

                var resourceAppOnly = tokenFactory.IsResourceAppOnly(Resource);

                DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                    string.Format("resourceAppOnly: {0}.", resourceAppOnly), LogTypeEnum.Trace);

                var result = new ExchangeService(ExchangeVersion.Exchange2013)
                {
                    Credentials = new OAuthCredentials(token),
                    UseDefaultCredentials = false
                };

                // An app-only token carries no user identity, so the service impersonates UserID
                // as an SMTP address. The X-AnchorMailbox header routes requests to that same
                // mailbox.
                if (resourceAppOnly)
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                        string.Format("App Only, Impersonating {0}", UserID), LogTypeEnum.Trace);

                    result.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, UserID);
                    result.HttpHeaders.Add("X-AnchorMailbox", UserID);
                }

                DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory", "End - ExchangeServiceFactory.", LogTypeEnum.Start);
                return result;
            }

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory", "Start - OAuth Resource is null or empty.", LogTypeEnum.Error);

            // If the user name is given as domain\user, create a web credential with the domain
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

            if (!string.IsNullOrEmpty(UserID))
            {
                int pos = UserID.LastIndexOf('\\');
                // pos > 0 means a leading backslash (pos 0) is not treated as an empty domain. The
                // whole string is used as the user name instead.
                if (pos > 0)
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                        string.Format("Basic Auth Credentials (service.UseDefaultCredentials = false): UserID: {0}, ", UserID.Substring(pos + 1)) +
                        string.Format("Domain: {0}.", UserID.Substring(0, pos)),
                        LogTypeEnum.Trace, true);

                    service.Credentials = new WebCredentials(UserID.Substring(pos + 1), Password, UserID.Substring(0, pos));
                }
                else
                {
                    DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory",
                        string.Format("Basic Auth Credentials (service.UseDefaultCredentials = false): UserID: {0}.",
                            UserID), LogTypeEnum.Trace, true);

                    service.Credentials = new WebCredentials(UserID, Password);
                }

                // Explicit credentials are set, so default credentials must be switched off for
                // them to be sent.
                service.UseDefaultCredentials = false;
            }
            else
            {
                // With no UserID, the service authenticates as the identity the process runs
                // under.
                service.UseDefaultCredentials = true;
            }

            DebugLogger.Instance.WriteToLog(FILTER_NAME, "ExchangeServiceFactory", "End - ExchangeServiceFactory.", LogTypeEnum.Start);

            return service;
        }
	}
}
