/*
 * Holds the identity cache settings: lifetimes per identity type and section, a thread count, a
 * batch size and whether resolving is on. The constructor seeds built-in lifetimes into a
 * case-insensitive dictionary. Load then reads name/value rows from the
 * [Identity].[LoadCacheConfiguration] procedure, through a data-access object from CreateDac, and
 * overlays them. Lifetime rows are gathered in a copy that replaces the dictionary only after
 * every row is read, while thread count, batch size and the resolving flag go straight into
 * fields. The GetDefaultTimespan overloads and GetServerLockTimeout read from whichever dictionary
 * is current.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;
using SourceCode.Data.Sql;
using SourceCode.Hosting.Runtime.IdentityService.Interfaces;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Hosting.Runtime.IdentityService
{
    internal class CacheConfiguration : ICacheConfiguration
    {
        /// <summary>
        /// Name of the connection string that each data-access object from CreateDac is bound to;
        /// it is static, so every instance uses the same one.
        /// </summary>
        private static string ConnectionStringName = "HostServerDb";
        /// <summary>
        /// Lifetimes keyed by setting name with case-insensitive lookup, so "usercachetimeout" and
        /// "UserCacheTimeout" reach the same entry; Load replaces the whole dictionary rather than
        /// editing it.
        /// </summary>
        private Dictionary<string, TimeSpan> _settings;
        /// <summary>
        /// Starts at 5, but Load sets it to 1 whenever it reads a CacheThreadCount row, unless that
        /// row passes the suffix check in Load.
        /// </summary>
        private int _cachethreadcount = 5;
        private bool _resolvingEnabled = true;

        public bool ResolvingEnabled => _resolvingEnabled;

        /// <summary>
        /// Stays 1000 unless Load reads a BatchSize row that parses as an int, which is then taken
        /// as it is.
        /// </summary>
        public int BatchSize { get; internal set; } = 1000;

        internal IDataAccessProvider _provider;

        public CacheConfiguration()
            : this(SqlDataAccessProvider.Default)
        { }

        internal CacheConfiguration(IDataAccessProvider provider)
        {
            // Seeds the built-in lifetimes: 8 hours for properties and containers, 1 hour for
            // membership, 30 seconds for dynamic identities, zero for ResolvedExpiredIdentities
            // and 5 minutes for the server lock. Load later overrides any of these with stored
            // rows.
            if (_settings == null)
            {
                _settings = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase);
            }

            if (!_settings.ContainsKey("UserCacheTimeout"))
            {
                _settings["UserCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("RoleCacheTimeout"))
            {
                _settings["RoleCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("GroupCacheTimeout"))
            {
                _settings["GroupCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("UserMembershipCacheTimeout"))
            {
                _settings["UserMembershipCacheTimeout"] = new TimeSpan(1, 0, 0);
            }

            if (!_settings.ContainsKey("RoleMembershipCacheTimeout"))
            {
                _settings["RoleMembershipCacheTimeout"] = new TimeSpan(1, 0, 0);
            }

            if (!_settings.ContainsKey("GroupMembershipCacheTimeout"))
            {
                _settings["GroupMembershipCacheTimeout"] = new TimeSpan(1, 0, 0);
            }

            if (!_settings.ContainsKey("UserContainersCacheTimeout"))
            {
                _settings["UserContainersCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("RoleContainersCacheTimeout"))
            {
                _settings["RoleContainersCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("GroupContainersCacheTimeout"))
            {
                _settings["GroupContainersCacheTimeout"] = new TimeSpan(8, 0, 0);
            }

            if (!_settings.ContainsKey("DynamicUserCacheTimeout"))
            {
                _settings["DynamicUserCacheTimeout"] = new TimeSpan(0, 0, 30);
            }

            if (!_settings.ContainsKey("DynamicGroupCacheTimeout"))
            {
                _settings["DynamicGroupCacheTimeout"] = new TimeSpan(0, 0, 30);
            }

            if (!_settings.ContainsKey("DynamicRoleCacheTimeout"))
            {
                _settings["DynamicRoleCacheTimeout"] = new TimeSpan(0, 0, 30);
            }

            if (!_settings.ContainsKey("ResolvedExpiredIdentities"))
            {
                _settings["ResolvedExpiredIdentities"] = new TimeSpan(0, 0, 0);
            }

            if (!_settings.ContainsKey("ServerLockTimeout"))
            {
                _settings["ServerLockTimeout"] = new TimeSpan(0, 5, 0);
            }

            _provider = provider;
        }

        /// <summary>
        /// Creates a new data-access object on each call, which the caller disposes, as Load does
        /// with its using block.
        /// </summary>
        internal Dac CreateDac()
        {
            return new DacSettings(_provider, ConnectionStringName).Create();
        }

        /// <summary>
        /// Looks a lifetime up by setting name, ignoring case; an unknown name makes the dictionary
        /// indexer throw KeyNotFoundException. Names of any extra rows that Load stored can be
        /// looked up too.
        /// </summary>
        public TimeSpan GetDefaultTimespan(string name)
        {
            return _settings[name];
        }

        public int GetServerLockTimeout()
        {
            // The cast drops partial minutes: the 5-minute default gives 5, while a stored "90s"
            // gives 1 and "30s" gives 0.
            return (int)_settings["ServerLockTimeout"].TotalMinutes;
        }

        public int GetCacheThreadCount()
        {
            // A count below 1 or above 50 falls back to 1, and the field is overwritten, so later
            // calls also return 1.
            if (_cachethreadcount < 1 || _cachethreadcount > 50)
            {
                _cachethreadcount = 1;
            }

            return _cachethreadcount;
        }

        public TimeSpan GetDefaultTimespan(IdentityType type, bool dynamic, IdentitySection section)
        {
            // Dynamic identities ignore the section: Group, Role and User read their dynamic
            // entries (30 seconds unless overridden), and any other type gets a fixed 30 seconds.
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

            // For non-dynamic identities, the type and section pick one of nine entries; for
            // example, User with Membership reads UserMembershipCacheTimeout, which is 1 hour by
            // default.
            switch (type)
            {
                case IdentityType.Group:
                    if (section == IdentitySection.Properties)
                    {
                        return _settings["GroupCacheTimeout"];
                    }
                    else if (section == IdentitySection.Membership)
                    {
                        return _settings["GroupMembershipCacheTimeout"];
                    }
                    else if (section == IdentitySection.Containers)
                    {
                        return _settings["GroupContainersCacheTimeout"];
                    }

                    break;

                case IdentityType.Role:
                    if (section == IdentitySection.Properties)
                    {
                        return _settings["RoleCacheTimeout"];
                    }
                    else if (section == IdentitySection.Membership)
                    {
                        return _settings["RoleMembershipCacheTimeout"];
                    }
                    else if (section == IdentitySection.Containers)
                    {
                        return _settings["RoleContainersCacheTimeout"];
                    }

                    break;

                case IdentityType.User:
                    if (section == IdentitySection.Properties)
                    {
                        return _settings["UserCacheTimeout"];
                    }
                    else if (section == IdentitySection.Membership)
                    {
                        return _settings["UserMembershipCacheTimeout"];
                    }
                    else if (section == IdentitySection.Containers)
                    {
                        return _settings["UserContainersCacheTimeout"];
                    }

                    break;
            }

            // Reached when the type is not Group, Role or User, or when the section is none of
            // Properties, Membership and Containers; such lookups get a fixed 15 minutes.
            return new TimeSpan(0, 15, 0);
        }

        /// <summary>
        /// Reads the stored settings and overlays them on the current ones; each call starts from
        /// the dictionary in use, so a second call reloads on top of the first.
        /// </summary>
        public void Load()
        {
            try
            {
                //start from the current settings and let the stored rows override them
                var settings = new Dictionary<string, TimeSpan>(_settings, StringComparer.OrdinalIgnoreCase);

                using (var dac = CreateDac())
                using (var reader = dac.ExecuteReader("[Identity].[LoadCacheConfiguration]"))
                {
                    while (reader.Read())
                    {
                        // Each row carries the setting name in column 0 and its text value in
                        // column 1.
                        var key = reader.GetString(0);
                        var value = reader.GetString(1);
                        if (key.Equals("CacheThreadCount", StringComparison.OrdinalIgnoreCase))
                        {
                            var threadcount = 1;
                            if (value.ToUpper().IndexOfAny(new[] { 'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L',
                                'M','N','O','P','Q','R','S','T','U','V','W','X','Y','Z'}) > -1)
                            {
                                int.TryParse(value.Substring(0, value.Length - 1), out threadcount);
                            }
                            else
                            {
                                int.TryParse(value, out threadcount);
                            }

                            // The count is reset to 1 and changes only for a value ending in F
                            // whose number is 1 to 3: "2F" gives 2, while "4F", "10" and "2" all
                            // leave 1.
                            _cachethreadcount = 1;
                            if (value.ToUpper().EndsWith("F"))
                            {
                                int.TryParse(value.Substring(0, value.Length - 1), out threadcount);
                                if (threadcount > 0 && threadcount <= 3)
                                {
                                    _cachethreadcount = threadcount;
                                }
                            }
                        }
                        else if (key.Equals("ResolvingEnabled", StringComparison.OrdinalIgnoreCase))
                        {
                            // bool.TryParse accepts "true" or "false" in any case, and any other
                            // text leaves the flag unchanged. The flag is set as soon as the row
                            // is read, so it stays even if a later row makes Load fail.
                            if (bool.TryParse(value, out var cachingEnabled))
                            {
                                _resolvingEnabled = cachingEnabled;
                            }
                        }
                        else if (key.Equals("BatchSize", StringComparison.OrdinalIgnoreCase))
                        {
                            if (int.TryParse(value, out var batchSize))
                            {
                                BatchSize = batchSize;
                            }
                        }
                        else
                        {
                            // Any other name is a lifetime. A number followed by one unit letter
                            // gives days, hours, minutes or seconds; for example, "8h" gives 8
                            // hours and "30s" gives 30 seconds. Text without such a suffix goes to
                            // TimeSpan.TryParse, and a value that neither form accepts leaves that
                            // setting as it was.
                            var ts = new TimeSpan();
                            var days = value.Trim();
                            if (days.IndexOfAny(new[] { 'd', 'D', 'h', 'H', 'm', 'M', 's', 'S' }) > -1 &&
                                int.TryParse(days.Substring(0, days.Length - 1), out var expirevalue))
                            {
                                // A d suffix sets whole days, and the checks that follow test only
                                // other letters, so "2d" keeps 2 days.
                                if (days.EndsWith("d", StringComparison.OrdinalIgnoreCase))
                                {
                                    ts = new TimeSpan(expirevalue, 0, 0, 0);
                                }

                                if (days.EndsWith("h", StringComparison.OrdinalIgnoreCase))
                                {
                                    ts = new TimeSpan(expirevalue, 0, 0);
                                }
                                else if (days.EndsWith("m", StringComparison.OrdinalIgnoreCase) &&
                                         int.TryParse(days.Substring(0, days.Length - 1), out expirevalue))
                                {
                                    ts = new TimeSpan(0, expirevalue, 0);
                                }
                                else if (days.EndsWith("s", StringComparison.OrdinalIgnoreCase) &&
                                         int.TryParse(days.Substring(0, days.Length - 1), out expirevalue))
                                {
                                    ts = new TimeSpan(0, 0, expirevalue);
                                }

                                // set it
                                settings[key] = ts;
                            }
                            else if (TimeSpan.TryParse(days, out ts))
                            {
                                // handle a generic time span in the form 'x.x:x:x.x' that can get interpreted as days 'x' , hours 'x', minutes 'x', seconds 'x', milliseconds 'x'
                                settings[key] = ts;
                            }
                        }
                    }
                }

                // The new dictionary replaces the old one in a single assignment, so lookups get
                // either the old set or the fully read new one.
                _settings = settings;
            }
            catch (Exception ex)
            {
                // Any failure is only logged, and the lifetimes in use before Load are kept.
                IdentityService.Default.LogErrorMessage("CacheConfiguration.Load", ex);
            }
        }
    }
}
