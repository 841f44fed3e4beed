using System;
using System.Net;
using SourceCode.Net.Dns;

namespace SourceCode.Net.Dns
{
    /// <summary>
    /// Stores DNS query parameters.
    /// </summary>
    [Serializable()]
    public class DnsRequest
    {
        /// <summary>
        /// This holds native DnsQuery option flags; the Boolean properties below each toggle one
        /// bit, and some of them are inverted.
        /// </summary>
        internal DnsQueryType _queryType;
        private string _hostName;
        /// <summary>
        /// Gets or sets a value indicating whether the TCP protocol should be
        /// used exclusively when transmitting packets. By default, the TCP
        /// protocol is used as a fallback.
        /// </summary>
        public Boolean UseOnlyTcp
        {
            get { return ((_queryType & DnsQueryType.USE_TCP_ONLY) == DnsQueryType.USE_TCP_ONLY); }
            set
            {
                if (value)
                    _queryType |= DnsQueryType.USE_TCP_ONLY;
                else
                    _queryType &= ~DnsQueryType.USE_TCP_ONLY;
            }
        }
        /// <summary>
        /// Gets or sets boolean value indicating whether the TCP protocol should be
        /// used as a fallback if the UDP protocol fails.By default, the TCP
        /// protocol is used as a fallback.
        /// </summary>
        public Boolean UseTcpFallover
        {
            // The property is the inverse of the flag: when truncated responses are accepted, no
            // TCP retry takes place.
            get { return ((_queryType & DnsQueryType.ACCEPT_TRUNCATED_RESPONSE) != DnsQueryType.ACCEPT_TRUNCATED_RESPONSE); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.ACCEPT_TRUNCATED_RESPONSE;
                else
                    _queryType &= ~DnsQueryType.ACCEPT_TRUNCATED_RESPONSE;
            }
        }
        public Boolean Recursion
        {
            // Setting this to false sets NO_RECURSION, so the query goes out with recursion turned
            // off.
            get { return ((_queryType & DnsQueryType.NO_RECURSION) != DnsQueryType.NO_RECURSION); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.NO_RECURSION;
                else
                    _queryType &= ~DnsQueryType.NO_RECURSION;
            }
        }
        /// <summary>
        /// Gets or sets boolean value indicating whether the DNS cache should be consulted.
        /// By default, the cache is consulted on all DNS queries. This may result in an out
        /// of date response.
        /// </summary>
        public Boolean UseCache
        {
            get { return ((_queryType & DnsQueryType.BYPASS_CACHE) != DnsQueryType.BYPASS_CACHE); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.BYPASS_CACHE;
                else
                    _queryType &= ~DnsQueryType.BYPASS_CACHE;
            }
        }
        /// <summary>
        /// Gets or sets boolean value indicating whether only the DNS cache should be consulteded.
        /// By default, this is set to `false`.
        /// </summary>
        public Boolean UseOnlyCache
        {
            // Setting this at the same time as UseOnlyNetwork produces contradictory flags; the
            // setters do not prevent it.
            get { return ((_queryType & DnsQueryType.NO_WIRE_QUERY) == DnsQueryType.NO_WIRE_QUERY); }
            set
            {
                if (value)
                    _queryType |= DnsQueryType.NO_WIRE_QUERY;
                else
                    _queryType &= ~DnsQueryType.NO_WIRE_QUERY;
            }
        }
        /// <summary>
        /// Gets or sets boolean value indicating whether DNS servers should be queried directly, by-passing
        /// the local DNS cache. This is set to true when the UseCache property is false.
        /// </summary>
        public Boolean UseOnlyNetwork
        {
            get { return ((_queryType & DnsQueryType.WIRE_ONLY) == DnsQueryType.WIRE_ONLY); }
            set
            {
                if (value)
                    _queryType |= DnsQueryType.WIRE_ONLY;
                else
                    _queryType &= ~DnsQueryType.WIRE_ONLY;
            }
        }
        public Boolean HandleLocalName
        {
            get { return ((_queryType & DnsQueryType.NO_LOCAL_NAME) != DnsQueryType.NO_LOCAL_NAME); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.NO_LOCAL_NAME;
                else
                    _queryType &= ~DnsQueryType.NO_LOCAL_NAME;
            }
        }
        public Boolean UseHostsFile
        {
            get { return ((_queryType & DnsQueryType.NO_HOSTS_FILE) != DnsQueryType.NO_HOSTS_FILE); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.NO_HOSTS_FILE;
                else
                    _queryType &= ~DnsQueryType.NO_HOSTS_FILE;
            }
        }
        public Boolean UseNetBt
        {
            get { return ((_queryType & DnsQueryType.NO_NETBT) != DnsQueryType.NO_NETBT); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.NO_NETBT;
                else
                    _queryType &= ~DnsQueryType.NO_NETBT;
            }
        }
        public Boolean QueryReturnMessage
        {
            get { return ((_queryType & DnsQueryType.RETURN_MESSAGE) == DnsQueryType.RETURN_MESSAGE); }
            set
            {
                if (value)
                    _queryType |= DnsQueryType.RETURN_MESSAGE;
                else
                    _queryType &= ~DnsQueryType.RETURN_MESSAGE;
            }
        }
        public Boolean TreatAsFqdn
        {
            get { return ((_queryType & DnsQueryType.TREAT_AS_FQDN) == DnsQueryType.TREAT_AS_FQDN); }
            set
            {
                if (value)
                    _queryType |= DnsQueryType.TREAT_AS_FQDN;
                else
                    _queryType &= ~DnsQueryType.TREAT_AS_FQDN;
            }
        }
        public Boolean ResetTtlValues
        {
            get { return ((_queryType & DnsQueryType.DONT_RESET_TTL_VALUES) != DnsQueryType.DONT_RESET_TTL_VALUES); }
            set
            {
                if (!value)
                    _queryType |= DnsQueryType.DONT_RESET_TTL_VALUES;
                else
                    _queryType &= ~DnsQueryType.DONT_RESET_TTL_VALUES;
            }
        }
        public string HostName 
        { 
            get { return _hostName; } 
            set 
            {
                // An empty string is accepted here, but every lookup later rejects an empty host
                // name.
                if (value == null) throw new ArgumentNullException("value");
                _hostName = value;
            } 
        }
        public DnsRecordTypes RecordTypes { get; set; }
        /// <summary>
        /// The default request is for "localhost" with the Any record type.
        /// </summary>
        public DnsRequest() : this("localhost") { }
        public DnsRequest(string hostName) : this(hostName, DnsRecordTypes.Any) { }
        public DnsRequest(string hostName, DnsRecordTypes recordTypes)
        { 
            if (hostName == null) throw new ArgumentNullException("hostName");
            // Cache parameters.
            _hostName = hostName; 
            // Every new request begins with only TREAT_AS_FQDN set, so the suffix search list is
            // skipped and every other flag is at its native default.
            _queryType = DnsQueryType.TREAT_AS_FQDN;
            RecordTypes = recordTypes;
        }
    }
}
