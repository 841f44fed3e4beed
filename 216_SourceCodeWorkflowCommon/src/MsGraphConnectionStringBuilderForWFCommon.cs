/*
 * Exposes typed MS Graph connection settings, such as URL, credentials, OAuth resource and
 * audience, timeout, poll interval, retries and flags, each stored under a keyword through the
 * base builder's conversion helpers. Several properties fall back to defaults when unset: "30S",
 * "120S", -1 and false. Duration strings are turned into TimeSpan values by a suffix parser. An
 * access token is obtained from a supplied token factory using the Resource and Audience values.
 */
using System;
using System.Collections.Generic;
using MessageBus = SourceCode.MessageBus;

namespace SourceCode.Workflow.Common
{
    public class MsGraphConnectionStringBuilderForWFCommon : ConnectionStringBuilderBase
    {
        private const string _resourceKeyword = "OAuth Resource";
        private const string _audienceKeyword = "OAuth Resource Audience";
        private const string _urlKeyword = "URL";
        private const string _userKeyword = "User ID";
        private const string _passwordKeyword = "Password";
        private const string _delegateKeyword = "Delegate";
        private const string _timeoutKeyword = "Timeout";
        private const string _pollIntervalKeyword = "Poll Interval";
        private const string _retriesKeyword = "Retries";
        private const string _StopWorkflowKeyword = "StopWorkflow";
        private const string _SaveEmailKeyword = "SaveEmail";

        public Uri Url {
            // A missing or empty URL gives null. Any other value must be an absolute URI, or the
            // Uri constructor throws.
            get => GetConvertedValue(_urlKeyword, default(string)) is string url && !string.IsNullOrEmpty(url) ? new Uri(url, UriKind.Absolute) : null;
            set => SetConvertedValue(_urlKeyword, value == null ? default(string) : value.ToString());
        }

        public string UserID {
            get => GetConvertedValue<string>(_userKeyword);
            set => SetConvertedValue(_userKeyword, value);
        }

        public string Password {
            get => GetConvertedValue<string>(_passwordKeyword);
            set => SetConvertedValue(_passwordKeyword, value);
        }

        public string Resource {
            get => GetConvertedValue<string>("OAuth Resource");
            set => SetConvertedValue("OAuth Resource", value);
        }

        public string Audience {
            get => GetConvertedValue<string>("OAuth Resource Audience");
            set => SetConvertedValue("OAuth Resource Audience", value);
        }

        public string Delegate {
            get => GetConvertedValue<string>("Delegate");
            set => SetConvertedValue("Delegate", value);
        }

        public string PollInterval {
            get => GetConvertedValue(_pollIntervalKeyword, "30S");
            set {
                // Assigning null stores the "30S" default instead of clearing the value.
                value = value ?? "30S";
                SetConvertedValue(_pollIntervalKeyword, value, "30S");
            }
        }

        public TimeSpan PollIntervalTime => GetTimeSpan(PollInterval, "Poll Interval");

        public string Timeout {
            get => GetConvertedValue(_timeoutKeyword, "120S");
            set {
                value = value ?? "120S";
                SetConvertedValue(_timeoutKeyword, value, "120S");
            }
        }

        public Int32 Retries {
            // -1 is returned when no Retries value is set.
            get => GetConvertedValue(_retriesKeyword, -1);
            set => SetConvertedValue(_retriesKeyword, value, -1);
        }

        public bool StopWorkfllow {
            get => GetConvertedValue(_StopWorkflowKeyword, false);
            set => SetConvertedValue(_StopWorkflowKeyword, value, false);
        }

        public bool SaveEmail {
            get => GetConvertedValue(_SaveEmailKeyword, false);
            set => SetConvertedValue(_SaveEmailKeyword, value, false);
        }

        public TimeSpan TimeoutTime {
            get => GetTimeSpan(Timeout, "Timeout");
        }

        /// <summary>
        /// A trailing non-digit is read as the unit, and with no suffix the unit is seconds. For
        /// example, "30S" gives 30 seconds, "2H" gives 2 hours and "90" gives 90 seconds. Only
        /// uppercase S, M, H and D are accepted, so "5m" throws ArgumentOutOfRangeException with
        /// the field name. An empty string fails on the index, and double.Parse follows the current
        /// culture.
        /// </summary>
        private TimeSpan GetTimeSpan(string value, string fieldName)
        {

            char lastChar = 'S';
            string main = value;
            if (!char.IsDigit(main[main.Length - 1]))
            {
                lastChar = main[main.Length - 1];
                main = main.Substring(0, main.Length - 1);
            }
            double amount = double.Parse(main);
            switch (lastChar)
            {
                case 'S':
                    return TimeSpan.FromSeconds(amount);
                case 'M':
                    return TimeSpan.FromMinutes(amount);
                case 'H':
                    return TimeSpan.FromHours(amount);
                case 'D':
                    return TimeSpan.FromDays(amount);
            }

            throw new ArgumentOutOfRangeException(fieldName);
        }

        /// <summary>
        /// Starts at the moment the builder is constructed, in UTC.
        /// </summary>
        internal DateTime TokenExpiryDT = System.DateTime.UtcNow;

        public MsGraphConnectionStringBuilderForWFCommon() { }
        public MsGraphConnectionStringBuilderForWFCommon(string connectionString) : base(connectionString) { }


        /// <summary>
        /// Yields nine keywords. URL and Password are not among them.
        /// </summary>
        protected override IEnumerable<string> GetKeywords()
        {
            yield return _pollIntervalKeyword;
            yield return _userKeyword;
            yield return _delegateKeyword;
            yield return _timeoutKeyword;
            yield return _resourceKeyword;
            yield return _audienceKeyword;
            yield return _retriesKeyword;
            yield return _StopWorkflowKeyword;
            yield return _SaveEmailKeyword;
            yield break;
        }

        internal string GetMSGraphToken(MessageBus.ITokenFactory tokenFactory)
        {
            // Resource is checked before the factory, so a missing resource is reported even when
            // the factory is also null.
            if (string.IsNullOrEmpty(Resource))
                throw new Exception("No OAuth Resource provided");

            if (tokenFactory is null)
                throw new ArgumentNullException(nameof(tokenFactory));

            string token = tokenFactory.GetAccessToken(Resource, Audience);
            return token;
        }

    }
}
