/*
 * Holds cache expiry timeouts for each identity kind, a batch size and a cache worker thread
 * count. The constructor seeds them with built-in defaults, and Load can override them from the
 * database. Load reads key/value rows from the [Identity].[LoadCacheConfiguration] procedure
 * through a connection from CreateDac, parses each value as a count or a duration, and swaps the
 * finished dictionary in at the end. The GetDefaultTimespan overloads and GetServerLockTimeout
 * read whichever dictionary is current, so calling them before Load yields the defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.Interfaces;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime
{
    internal class CacheConfiguration : ICacheConfiguration
    {
        /// <summary>
        /// Connection string name handed to DacSettings on every CreateDac call.
        /// </summary>
        static string ConnectionStringName = "HostServerDb";

        /// <summary>
        /// Maps a setting name to a duration, compared without regard to case; Load replaces it as
        /// a whole rather than editing it in place.
        /// </summary>
        private Dictionary<string, TimeSpan> _settings;
        internal IDataAccessProvider _provider;
        /// <summary>
        /// Rows per batch; starts at 1000 and changes only when Load reads a BatchSize row whose
        /// value parses as an integer.
        /// </summary>
        public int BatchSize { get; internal set; } = 1000;

        /// <summary>
        /// The parameterless form binds to the shared SQL provider, while the internal overload
        /// lets another provider be supplied.
        /// </summary>
        public CacheConfiguration() : this(SqlDataAccessProvider.Default) { }

        /// <summary>Initializes a new instance of the <see cref="CacheConfiguration" /> class.</summary>
        /// <param name="provider">The provider to use for database configuration.</param>
        internal CacheConfiguration(IDataAccessProvider provider)
        {
            // Initialize sane defaults upfront
            if (_settings == null)
                _settings = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);

            // Defaults are 8 hours for the basic and containers sections, 1 hour for membership,
            // 30 seconds for dynamic lookups, zero for ResolvedExpiredIdentities and 5 minutes for
            // the server lock.
            if (!_settings.ContainsKey("UserCacheTimeout"))
                _settings["UserCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("RoleCacheTimeout"))
                _settings["RoleCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("GroupCacheTimeout"))
                _settings["GroupCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("UserMembershipCacheTimeout"))
                _settings["UserMembershipCacheTimeout"] = new TimeSpan(01, 00, 00);

            if (!_settings.ContainsKey("RoleMembershipCacheTimeout"))
                _settings["RoleMembershipCacheTimeout"] = new TimeSpan(01, 00, 00);

            if (!_settings.ContainsKey("GroupMembershipCacheTimeout"))
                _settings["GroupMembershipCacheTimeout"] = new TimeSpan(01, 00, 00);

            if (!_settings.ContainsKey("UserContainersCacheTimeout"))
                _settings["UserContainersCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("RoleContainersCacheTimeout"))
                _settings["RoleContainersCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("GroupContainersCacheTimeout"))
                _settings["GroupContainersCacheTimeout"] = new TimeSpan(8, 00, 00);

            if (!_settings.ContainsKey("DynamicUserCacheTimeout"))
                _settings["DynamicUserCacheTimeout"] = new TimeSpan(00, 00, 30);

            if (!_settings.ContainsKey("DynamicGroupCacheTimeout"))
                _settings["DynamicGroupCacheTimeout"] = new TimeSpan(00, 00, 30);

            if (!_settings.ContainsKey("DynamicRoleCacheTimeout"))
                _settings["DynamicRoleCacheTimeout"] = new TimeSpan(00, 00, 30);

            if (!_settings.ContainsKey("ResolvedExpiredIdentities"))
                _settings["ResolvedExpiredIdentities"] = new TimeSpan(00, 00, 00);

            if (!_settings.ContainsKey("ServerLockTimeout"))
                _settings["ServerLockTimeout"] = new TimeSpan(00, 05, 00);

            _provider = provider;
        }

        /// <summary>Create and opens a validated and availble database connection.</summary>
        /// <returns>A <see cref="Data.Dac" />.</returns>
        internal Dac CreateDac()
        {
            // A new Dac is built on each call; Load wraps it in using, so the connection is closed
            // once the reader is drained.
            return new DacSettings(_provider, ConnectionStringName).Create();
        }

        /// <summary>
        /// Gets the default timespan for a given setting name.
        /// </summary>
        /// <param name="name">Name of the entity.</param>
        public TimeSpan GetDefaultTimespan(string name)
        {
            // Uses the dictionary indexer, so a name that is neither a default nor loaded from the
            // database throws KeyNotFoundException; the lookup ignores case.
            return _settings[name];
        }

        public int GetServerLockTimeout()
        {
            // Returns whole minutes with the fraction dropped: the default 5 minutes gives 5, a
            // loaded "90s" gives 1 and "30s" gives 0.
            return (int)_settings["ServerLockTimeout"].TotalMinutes;
        }

        private int _cachethreadcount = 5;
        public int GetCacheThreadCount()
        {
            // Any value outside 1..50 is replaced by 1 and kept; the initial 5 passes through
            // unchanged until Load runs.
            if (_cachethreadcount < 1 || _cachethreadcount > 50)
                _cachethreadcount = 1;

            return _cachethreadcount;
        }

        /// <summary>
        /// Gets the default timespan for a given identity type and section.
        /// </summary>
        /// <param name="type">The identity's type.</param>
        /// <param name="dynamic">If this is a dynamic cache request</param>
        /// <param name="section">The cache section.</param>
        public TimeSpan GetDefaultTimespan(IdentityType type, bool dynamic, IdentitySection section)
        {
            // Dynamic requests ignore the section and use only the dynamic timeout for the type;
            // an unrecognized type gets a fixed 30 seconds that is not taken from the settings.
            if (dynamic)
            {
                switch (type)
                {
                    case IdentityType.Group:
                        return _settings["DynamicGroupCacheTimeout"];
                    case IdentityType.Role:
                        return _settings["DynamicRoleCacheTimeout"];
                    case IdentityType.User:
                        return _settings["DynamicUserCacheTimeout"];
                    default:
                        return new TimeSpan(0, 0, 30);
                }
            }
            else
            {
                // Example: a non-dynamic User request for Members returns
                // UserMembershipCacheTimeout, which is 1 hour by default; any type or section not
                // matched below falls through to a fixed 15 minutes.
                if (type == IdentityType.Group)
                {
                    if (section == IdentitySection.Basic)
                        return _settings["GroupCacheTimeout"];
                    else if (section == IdentitySection.Members)
                        return _settings["GroupMembershipCacheTimeout"];
                    else if (section == IdentitySection.Containers)
                        return _settings["GroupContainersCacheTimeout"];
                }
                else if (type == IdentityType.Role)
                {
                    if (section == IdentitySection.Basic)
                        return _settings["RoleCacheTimeout"];
                    else if (section == IdentitySection.Members)
                        return _settings["RoleMembershipCacheTimeout"];
                    else if (section == IdentitySection.Containers)
                        return _settings["RoleContainersCacheTimeout"];
                }
                else if (type == IdentityType.User)
                {
                    if (section == IdentitySection.Basic)
                        return _settings["UserCacheTimeout"];
                    else if (section == IdentitySection.Members)
                        return _settings["UserMembershipCacheTimeout"];
                    else if (section == IdentitySection.Containers)
                        return _settings["UserContainersCacheTimeout"];
                }

                return new TimeSpan(0, 15, 0);
            }
        }

        public void Load()
        {
            try
            {
                // Stored rows override the current settings, so a key the database omits keeps
                // its built-in default.
                var settings = new Dictionary<string, TimeSpan>(_settings, StringComparer.OrdinalIgnoreCase);
                using (var dac = CreateDac())
                {
                    using (var reader = dac.ExecuteReader("[Identity].[LoadCacheConfiguration]"))
                    {
                        while (reader.Read())
                        {
                            // Column 0 is the setting name and column 1 its value as text; both
                            // are read as strings.
                            var key = reader.GetString(0);
                            var value = reader.GetString(1);

                            if (key.Equals("CacheThreadCount", StringComparison.OrdinalIgnoreCase))
                            {
                                int threadaddcount = 1;
                                if (value.ToUpper().IndexOfAny(new char[]{'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z'})>-1)
                                    int.TryParse(value.Substring(0, value.Length-1), out threadaddcount);
                                else
                                    int.TryParse(value, out threadaddcount);

                                // Whatever was parsed above, the count is reset to 1 and changes
                                // only for a value ending in F whose number is 1 to 3: "2F" gives
                                // 2, while "2", "4F" or "xF" leave 1.
                                _cachethreadcount = 1;
                                if (value.ToUpper().EndsWith("F"))
                                {
                                    int.TryParse(value.Substring(0, value.Length - 1), out threadaddcount);
                                    if (threadaddcount > 0 && threadaddcount <= 3)
                                        _cachethreadcount = threadaddcount;
                                }

                                continue;
                            }

                            // BatchSize, like the thread count above, is written to the instance
                            // as soon as its row is read, so unlike the timeouts it keeps the new
                            // value even if a later row makes Load fail; a non-integer BatchSize
                            // is ignored.
                            if (key.Equals("BatchSize", StringComparison.OrdinalIgnoreCase))
                            {
                                if (int.TryParse(value, out var batchSize))
                                {
                                    BatchSize = batchSize;
                                }
                                continue;
                            }

                            TimeSpan result;
                            result = new TimeSpan();
                            int span;
                            string v1 = value.Trim();
                            // Short form is a number followed by one unit letter, d, h, m or s in
                            // either case: "2d" is 2 days, "45m" is 45 minutes and "30s" is 30
                            // seconds; everything before the last character must parse as an
                            // integer.
                            if (v1.IndexOfAny(new char[]{'d','D','h','H','m','M','s','S'}) > -1 && int.TryParse(v1.Substring(0, v1.Length-1), out span))
                            {
                                // The day check sits outside the else-if chain below, but a value
                                // ending in d matches none of the later tests, so the day result
                                // survives.
                                if (v1.EndsWith("d", StringComparison.OrdinalIgnoreCase))
                                    result = new TimeSpan(span, 0, 0, 0);
                                if (v1.EndsWith("h", StringComparison.OrdinalIgnoreCase))
                                    result = new TimeSpan(span, 0, 0);
                                else if (v1.EndsWith("m", StringComparison.OrdinalIgnoreCase) && int.TryParse(v1.Substring(0, v1.Length-1), out span))
                                    result = new TimeSpan(0, span, 0);
                                else if (v1.EndsWith("s", StringComparison.OrdinalIgnoreCase) && int.TryParse(v1.Substring(0, v1.Length-1), out span))
                                    result = new TimeSpan(0, 0, span);

                                settings[key] = result;
                                continue;
                            }
                            
                            // Values not in the short form fall back to standard TimeSpan text,
                            // such as "01:30:00" for 1.5 hours; a value matching neither form is
                            // skipped and its key keeps its current duration.
                            if (TimeSpan.TryParse(v1, out result))
                            {
                                settings[key] = result;
                                continue;
                            }
                        }
                    }
                }

                // The copy is assigned only after every row is read, so the dictionary in use is
                // never modified while rows are parsed.
                _settings = settings;
            }
            catch (Exception ex)
            {
                // A failed load is logged rather than rethrown, and the settings in use before
                // Load are kept.
                IdentityService.Default.LogErrorMessage("CacheConfiguration.Load", ex);
            }
        }
    }
}
