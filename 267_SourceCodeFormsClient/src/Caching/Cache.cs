/*
 * Holds the client's process-wide caches and hands out per-version cache instances. Shared caches
 * hold control types, themes, users, user versions and per-user settings, while forms, views and
 * style profiles live inside a CacheInstance chosen by the user's version date and, when
 * translation is on, the culture. The user-version cache drives eviction: its Updated event runs
 * OnUserVersionsRefreshed, which drops instances whose version no longer appears. GetVersion
 * reloads user versions through the FormsClient when they have expired, so
 * GetInstance(FormsClient) and the internal Get/Set methods may call the client before they touch
 * the cache. Each kind of cache can be switched off through its CacheConfiguration, in which case
 * its getters return null and its setters do nothing.
 */
[assembly: System.CLSCompliant(true)]
namespace SourceCode.Forms.Client.Caching
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// Provides caching for the <see cref="FormsClient"/> class.  Both control type collections and theme lists are cached by this class.
	/// Configuration settings within the application configuration file control how and if the cache is enabled.
	/// </summary>
	public class Cache
	{
		internal static bool TraceEnabled { get; set; }
		/// <summary>
		/// Zero durations and the maximum date are the "no expiration" values handed to
		/// CacheConfiguration, whose expiry properties treat a duration that is not positive as
		/// unset.
		/// </summary>
		internal static readonly TimeSpan NoInitialExpiration = TimeSpan.Zero;
		internal static readonly TimeSpan NoSlidingExpiration = TimeSpan.Zero;
		internal static readonly DateTime NoAbsoluteExpiration = DateTime.MaxValue;

		internal static TimeSpan RemoveExpiredDuration { get; private set; }

		/// <summary>
		/// Guards creation and eviction of CacheInstance objects and the first creation of a user's
		/// nested settings cache.
		/// </summary>
		private static object _sync = new object();

		#region -- Construction/Destruction --

		/// <summary>
		/// Runs once before any member is used, so every configuration and cache below exists
		/// before the first lookup; each configuration reads its appSettings under the
		/// "Forms.Client.&lt;name&gt;.Cache" prefix and falls back to the defaults given here.
		/// </summary>
		static Cache()
		{
			// A configured value of 45 gives a 45-second period, and no setting gives 120 seconds;
			// a value that is not an integer makes Int32.Parse throw during static initialisation.
			RemoveExpiredDuration = TimeSpan.FromSeconds(CacheConfiguration.GetInt32("Forms.Cache.RemoveExpiredPeriod", 120));

			string prefix = "Forms.Client.";
			// Every configuration below takes this value as its own trace default, so this one
			// switch turns tracing on for all of them unless a cache's own TraceEnabled setting
			// overrides it.
			TraceEnabled = CacheConfiguration.GetBoolean(prefix + "Cache.TraceEnabled", false);

			// These three caches are off unless their Enabled setting turns them on; users get an
			// initial duration of 3000 seconds plus a 300-second sliding duration, the only
			// sliding duration set here.
			UserCacheConfiguration = new CacheConfiguration(prefix + "Users", prefix + "Users.Cache", false, TimeSpan.FromSeconds(3000), TimeSpan.FromSeconds(300), CacheItemPriority.High, true, TraceEnabled);
			UserVersionCacheConfiguration = new CacheConfiguration(prefix + "UserVersions", prefix + "UserVersions.Cache", false, TimeSpan.FromSeconds(180), NoSlidingExpiration, CacheItemPriority.NotRemovable, false, TraceEnabled);
			UserSettingCacheConfiguration = new CacheConfiguration(prefix + "UserSettings", prefix + "UserSettings.Cache", false, TimeSpan.FromSeconds(300), NoSlidingExpiration, CacheItemPriority.BelowNormal, true, TraceEnabled);

			// Forms and views pass the extra localize argument as true, style profiles do not; all
			// three are off unless configured on.
			FormCacheConfiguration = new CacheConfiguration(prefix + "Forms", prefix + "Forms.Cache", false, TimeSpan.FromSeconds(3600), NoSlidingExpiration, CacheItemPriority.Normal, true, TraceEnabled, true);
			ViewCacheConfiguration = new CacheConfiguration(prefix + "Views", prefix + "Views.Cache", false, TimeSpan.FromSeconds(3600), NoSlidingExpiration, CacheItemPriority.Normal, true, TraceEnabled, true);
			StyleProfileCacheConfiguration = new CacheConfiguration(prefix + "StyleProfiles", prefix + "StyleProfiles.Cache", false, TimeSpan.FromSeconds(3600), NoSlidingExpiration, CacheItemPriority.Normal, true, TraceEnabled);

			// Both locals end up true, so control types and themes are the only caches enabled by
			// default.
			bool controlTypeEnabled = false;
			bool themeEnabled = false;
			controlTypeEnabled = true;
			themeEnabled = true;

			ControlTypeCacheConfiguration = new CacheConfiguration(prefix + "ControlTypes", prefix + "ControlTypes.Cache", controlTypeEnabled, TimeSpan.FromSeconds(3600), NoSlidingExpiration, CacheItemPriority.High, true, TraceEnabled);
			ThemeCacheConfiguration = new CacheConfiguration(prefix + "Themes", prefix + "Themes.Cache", themeEnabled, TimeSpan.FromSeconds(3600), NoSlidingExpiration, CacheItemPriority.High, false, TraceEnabled);

			// Starts empty; GetInstance(FormsClient) fills it on demand.
			Instances = new CacheInstanceCollection();
			ControlTypes = new Cache<string, ControlTypeCollection>(ControlTypeCacheConfiguration);
			Themes = new Cache<ThemeCollection>(ThemeCacheConfiguration);
			Users = new Cache<string, User>(UserCacheConfiguration, StringComparer.OrdinalIgnoreCase);
			// Assigning through the UserVersions property rather than the field is what attaches
			// OnUserVersionsRefreshed to this cache's Updated event.
			UserVersions = new Cache<string, DateTime>(UserVersionCacheConfiguration, StringComparer.OrdinalIgnoreCase);
			// Maps a user FQN, ignoring case, to that user's own nested cache of setting
			// collections.
			UserSettings = new Cache<string, Cache<Key<int, Guid>, SettingCollection>>(UserSettingCacheConfiguration, StringComparer.OrdinalIgnoreCase);

			// Sets the expiry of these three caches to the earliest possible date, a time every
			// current clock reading is already past.
			ControlTypes.Expires = DateTime.MinValue;
			Themes.Expires = DateTime.MinValue;
			UserVersions.Expires = DateTime.MinValue;
		}

		internal static CacheConfiguration ControlTypeCacheConfiguration { get; private set; }
		internal static CacheConfiguration FormCacheConfiguration { get; private set; }
		internal static CacheConfiguration ViewCacheConfiguration { get; private set; }
		internal static CacheConfiguration StyleProfileCacheConfiguration { get; private set; }
		internal static CacheConfiguration ThemeCacheConfiguration { get; private set; }
		internal static CacheConfiguration UserCacheConfiguration { get; private set; }
		internal static CacheConfiguration UserSettingCacheConfiguration { get; private set; }
		internal static CacheConfiguration UserVersionCacheConfiguration { get; private set; }

		#endregion
		#region -- Public Properties --

		internal static Cache<ThemeCollection> Themes { get; private set; }
		internal static Cache<string, User> Users { get; private set; }

		private static ICache<string, DateTime> _userVersions;
		/// <summary>
		/// Public so the user-version cache can be replaced; the setter detaches the refresh
		/// handler from the old cache and attaches it to the new one, so only the current cache
		/// drives eviction, and assigning null leaves no handler attached.
		/// </summary>
		public static ICache<string, DateTime> UserVersions
		{
			get
			{
				return _userVersions;
			}

			set
			{
				ICache<string, DateTime> oldValue = _userVersions;
				if (oldValue != null)
					oldValue.Updated -= OnUserVersionsRefreshed;
				_userVersions = value;
				if (_userVersions != null)
					_userVersions.Updated += OnUserVersionsRefreshed;
			}
		}

		internal static Cache<string, Cache<Key<int, Guid>, SettingCollection>> UserSettings { get; private set; }

		/// <summary>
		/// The non-specific version (the empty-key entry) seen at the last refresh; a change in it
		/// means every instance is stale.
		/// </summary>
		private static DateTime _userVersionNonSpecific;

		/// <summary>
		/// Instances keyed by (version, locale); created in GetInstance(FormsClient) and evicted in
		/// OnUserVersionsRefreshed under _sync.
		/// </summary>
		internal static CacheInstanceCollection Instances { get; private set; }

		#endregion

		internal static Cache<string, ControlTypeCollection> ControlTypes { get; private set; }

		#region -- General Purpose --

		/// <summary>
		/// Empties every shared cache and removes all instances, so every later lookup starts from
		/// an empty cache.
		/// </summary>
		public static void Clear()
		{
			ControlTypes.Clear();
			Themes.Clear();
			Users.Clear();
			UserVersions.Clear();
			UserSettings.Clear();
			Instances.Clear();
		}

		/// <summary>
		/// When the event data carries no entries, has no empty-key entry, or that entry differs
		/// from the stored one, every instance is dropped and the new non-specific version stored.
		/// Otherwise only instances whose version matches no user's current version are disposed
		/// and removed. Example: entries {"": T1, "a": T2} with instances at T1, T2 and T0 keep the
		/// first two and drop T0.
		/// </summary>
		protected static void OnUserVersionsRefreshed(object sender, EventArgs e)
		{
			// Event data of any other type leaves version null, which takes the clear-everything
			// path.
			var args = e as ICacheUpdatedEventArgs<string, DateTime>;

			IDictionary<string, DateTime> version = null;
			if (args != null)
				version = args.Entries;

			// Locks on the same object that instance creation uses, so eviction and creation do not
			// change the instances at the same time.
			lock (_sync)
			{
				DateTime nonSpecificVersion = DateTime.MinValue;
				if ((version == null) || (!version.TryGetValue(string.Empty, out nonSpecificVersion)) || (nonSpecificVersion != _userVersionNonSpecific))
				{
					Instances.Clear();
					_userVersionNonSpecific = nonSpecificVersion;
					return;
				}

				// No increment in the header: after RemoveAt the next instance moves into slot i,
				// so i only advances when an instance is kept.
				for (int i = 0; i < Instances.Count;)
				{
					DateTime instanceVersion = Instances[i].Version;
					if (version.Values.Contains(instanceVersion))
					{
						i++;
						continue;
					}

					Instances[i].Dispose();
					Instances.RemoveAt(i);
				}
			}
		}
		#endregion
		#region -- Form Methods --

		/// <summary>
		/// Searches only an instance that already exists for the user's version, without creating
		/// one or refreshing versions, and returns the form stored under version 0 with an empty
		/// state; any missing step gives null.
		/// </summary>
		public static Form GetForm(string userFqn, Guid guid, FormsClient client)
		{
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);
			ThrowHelper.CheckEmpty("guid", guid);

			CacheInstance instance = GetInstance(userFqn, client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, Form> items = instance.FormCache[guid];
				if (items != null)
				{
					Form value = null;
					items.TryGetValue(new Key<int, string>(0, String.Empty), out value);
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Same lookup as the Guid overload but by form name, which the form cache compares
		/// ignoring case.
		/// </summary>
		[CLSCompliant(false)]
		public static Form GetForm(string userFqn, string name, FormsClient client)
		{
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);
			ThrowHelper.CheckNullOrEmpty("name", name);

			CacheInstance instance = GetInstance(userFqn, client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, Form> items = instance.FormCache[name];
				if (items != null)
				{
					Form value = null;
					items.TryGetValue(new Key<int, string>(0, String.Empty), out value);
					return value;
				}
			}
			return null;
		}
		#endregion
		#region -- View Methods --

		/// <summary>
		/// View counterpart of the user-FQN GetForm: only an existing instance is searched and only
		/// the version 0, empty-state entry is returned.
		/// </summary>
		public static View GetView(string userFqn, Guid guid, FormsClient client)
		{
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);
			ThrowHelper.CheckEmpty("guid", guid);

			CacheInstance instance = GetInstance(userFqn, client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, View> items = instance.ViewCache[guid];
				if (items != null)
				{
					View value = null;
					items.TryGetValue(new Key<int, string>(0, String.Empty), out value);
					return value;
				}
			}
			return null;
		}

		[CLSCompliant(false)]
		public static View GetView(string userFqn, string name, FormsClient client)
		{
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);
			ThrowHelper.CheckNullOrEmpty("name", name);

			CacheInstance instance = GetInstance(userFqn, client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, View> items = instance.ViewCache[name];
				if (items != null)
				{
					View value = null;
					items.TryGetValue(new Key<int, string>(0, String.Empty), out value);
					return value;
				}
			}
			return null;
		}
		#endregion
		#region -- Control Type Methods --

		/// <summary>
		/// Returns null while the control-type cache is off, the same result as a miss.
		/// </summary>
		internal static ControlTypeCollection GetControlTypes(string key)
		{
			if (!ControlTypeCacheConfiguration.Enabled)
				return null;
			return ControlTypes[key];
		}

		/// <summary>
		/// Returns before the null check when disabled, so a null collection is only rejected while
		/// caching is on.
		/// </summary>
		internal static void SetControlTypes(string key, ControlTypeCollection collection)
		{
			if (!ControlTypeCacheConfiguration.Enabled)
				return;

			ThrowHelper.CheckNull("collection", collection);
			ControlTypes[key] = collection;
		}

		public static void ClearControlTypes()
		{
			ControlTypes.Clear();
		}
		#endregion
		#region -- Expire Methods --

		/// <summary>
		/// Sets the user-version expiry to the earliest date and drops every instance; the next
		/// GetInstance(FormsClient) goes through GetVersion, which reloads versions when the cache
		/// reports itself expired, and builds fresh instances.
		/// </summary>
		public static void ExpireUserVersions()
		{
			if (UserVersions != null)
				UserVersions.Expires = DateTime.MinValue;
			Instances?.Clear();
		}

		/// <summary>
		/// Removes the user's whole nested settings cache; a null UserSettings is skipped.
		/// </summary>
		public static void ExpireUserSettings(string userFqn)
		{
			UserSettings?.Remove(userFqn);
		}
		#endregion
		#region -- Version Methods --

		/// <summary>
		/// Read-only lookup used by the public getters: it never creates an instance or refreshes
		/// versions, and returns null when user versions are unset or no instance matches.
		/// </summary>
		internal static CacheInstance GetInstance(string userFqn, FormsClient client)
		{
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);

			CacheInstance instance = null;
			var userVersions = UserVersions;
			if (userVersions != null)
			{
				DateTime version = userVersions[userFqn];
				// A default date means the user has no specific version, so the non-specific entry
				// under the empty key is used, as in GetVersion.
				if (version == default(DateTime))
					version = UserVersions[string.Empty];
				Instances.TryGetValue(GetCacheKey(client, version), out instance);
			}

			return instance;
		}

		/// <summary>
		/// Find-or-create lookup used by the internal getters and setters; the client and its user
		/// FQN must be set.
		/// </summary>
		internal static CacheInstance GetInstance(FormsClient client)
		{
			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNull("client.User", client.User);
			ThrowHelper.CheckNullOrEmpty("client.User.FQN", client.User.FQN);

			// GetVersion may reload user versions through the client before the key is built.
			Tuple<DateTime, string> key = GetCacheKey(client, GetVersion(client, client.User.FQN));
			CacheInstance instance = null;
			if (!Instances.TryGetValue(key, out instance))
			{
				lock (_sync)
				{
					// Checked again under _sync so two threads that both missed do not both add an
					// instance with the same key, which KeyedCollection.Add rejects with an
					// exception.
					if (!Instances.TryGetValue(key, out instance))
					{
						instance = new CacheInstance(key.Item1, key.Item2);
						Instances.Add(instance);
					}
				}
			}

			return instance;
		}

		[CLSCompliant(false)]
		public static DateTime GetVersion(FormsClient client, string identityFqn)
		{
			bool isSpecific;
			return GetVersion(client, identityFqn, out isSpecific);
		}

		/// <summary>
		/// Returns the user's own version when one exists, otherwise the non-specific version under
		/// the empty key, with isSpecific telling which. Example: with entries {"": T1, "u": T2},
		/// "u" gives T2 and true, "v" gives T1 and false, and a null FQN gives T1 and false. Throws
		/// InvalidOperationException while UserVersions is null.
		/// </summary>
		[CLSCompliant(false)]
		public static DateTime GetVersion(FormsClient client, string identityFqn, out bool isSpecific)
		{
			var userVersions = _userVersions;
			if (userVersions == null)
				throw new InvalidOperationException(Resources.ErrorCacheNotInitialized);

			// An expired cache is refilled from client.GetUserVersions() before any entry is read.
			if (userVersions.IsExpired)
				userVersions.Update(true, () => client.GetUserVersions());

			DateTime result = default(DateTime);
			isSpecific = false;
			if (identityFqn != null)
			{
				result = UserVersions[identityFqn];
				isSpecific = (result != default(DateTime));
			}

			if (isSpecific)
				return result;
			return UserVersions[string.Empty];
		}
		#endregion
		#region -- Private Helper Methods --
		/// <summary>
		/// Builds the CacheInstanceCollection key, loading Features through the client on first
		/// use. When system or user translation is on, the second part is the culture's translation
		/// name, so each culture gets its own instance; otherwise it is empty and all cultures
		/// share one.
		/// </summary>
		[CLSCompliant(false)]
		private static Tuple<DateTime, string> GetCacheKey(FormsClient api, DateTime version)
		{
			if (!Features.Initialized())
			{
				Features.EnsureFeatures(api);
			}

			if (Features.SystemTranslationEnabled() || Features.UserTranslationEnabled())
			{
				return new Tuple<DateTime, string>(version, CultureInfo.CurrentCulture.GetForTranslations());
			}

			return new Tuple<DateTime, string>(version, String.Empty);
		}
		#endregion
		#region -- Form Methods --

		/// <summary>
		/// Find-or-create path: returns the form stored for this exact version and state, with a
		/// null state read as empty, or null when the form cache is off or nothing matches.
		/// </summary>
		internal static Form GetForm(FormsClient client, Guid guid, int version, string state)
		{
			if (!FormCacheConfiguration.Enabled)
				return null;

			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckEmpty("guid", guid);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, Form> items = instance.FormCache[guid];
				if (items != null)
				{
					Form value = null;
					items.TryGetValue(new Key<int, string>(version, state ?? string.Empty), out value);
					return value;
				}
			}

			return null;
		}

		[CLSCompliant(false)]
		internal static Form GetForm(FormsClient client, string name, int version, string state)
		{
			if (!FormCacheConfiguration.Enabled)
				return null;

			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNullOrEmpty("name", name);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, Form> items = instance.FormCache[name];
				if (items != null)
				{
					Form value = null;
					items.TryGetValue(new Key<int, string>(version, state ?? string.Empty), out value);
					return value;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds the form to the version/state dictionary kept under its Guid, creating that
		/// dictionary on first store, then Set registers it under both Guid and name so either
		/// GetForm overload finds it; storing the same version and state again replaces the earlier
		/// form.
		/// </summary>
		internal static void SetForm(FormsClient client, int version, string state, Form value)
		{
			if (!FormCacheConfiguration.Enabled)
				return;

			ThrowHelper.CheckNull("value", value);
			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNull("client.User", client.User);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, Form> items = instance.FormCache[value.Guid];
				if (items == null)
					items = new Dictionary<Key<int, string>, Form>();

				items[new Key<int, string>(version, state ?? string.Empty)] = value;
				instance.FormCache.Set(value.Guid, value.Name, items);
			}
		}

		#endregion
		#region -- Theme Methods --

		/// <summary>
		/// Returns null while the theme cache is off, as on a miss.
		/// </summary>
		internal static ThemeCollection GetThemes()
		{
			return ThemeCacheConfiguration.Enabled ? Themes.Item : null;
		}

		internal static void SetThemes(ThemeCollection value)
		{
			if (!ThemeCacheConfiguration.Enabled)
				return;
			ThrowHelper.CheckNull("value", value);
			Themes.Item = value;
		}
		#endregion
		#region -- User Methods --

		/// <summary>
		/// Users ignores case, so names that differ only in case share one entry; identityName is
		/// only checked while caching is on.
		/// </summary>
		internal static User GetUser(FormsClient client, string identityName)
		{
			if (!UserCacheConfiguration.Enabled)
				return null;
			ThrowHelper.CheckNullOrEmpty("identityName", identityName);
			return Users[identityName];
		}

		internal static void SetUser(string identityName, User value)
		{
			if (!UserCacheConfiguration.Enabled)
				return;

			ThrowHelper.CheckNullOrEmpty("identityName", identityName);
			ThrowHelper.CheckNull("value", value);

			Users[identityName] = value;
		}
		#endregion
		#region -- User Settings Methods --

		/// <summary>
		/// Each user's settings sit in a nested cache keyed by the setting type's integer value and
		/// the context Guid; a user with no nested cache yet gives null.
		/// </summary>
		[CLSCompliant(false)]
		internal static SettingCollection GetUserSettings(SettingType type, Guid context, string userFqn)
		{
			if (!UserSettingCacheConfiguration.Enabled)
				return null;
			ThrowHelper.CheckEmpty("context", context);
			ThrowHelper.CheckNullOrEmpty("userFqn", userFqn);

			Cache<Key<int, Guid>, SettingCollection> collection = UserSettings[userFqn];
			return (collection == null) ? null : collection[new Key<int, Guid>((int)type, context)];
		}

		/// <summary>
		/// Creates the user's nested cache under _sync with a second check, so concurrent first
		/// stores for one user share a single nested cache rather than one replacing the other; the
		/// collection is then stored under its type and context.
		/// </summary>
		internal static void SetUserSettings(SettingCollection value)
		{
			if (!UserSettingCacheConfiguration.Enabled)
				return;

			string userFqn = value.UserFQN;
			ThrowHelper.CheckNull("value", value);
			ThrowHelper.CheckNullOrEmpty("value.UserFQN", value.UserFQN);

			Cache<Key<int, Guid>, SettingCollection> collection = UserSettings[userFqn];
			if (collection == null)
			{
				lock (_sync)
				{
					collection = UserSettings[userFqn];
					if (collection == null)
					{
						collection = new Cache<Key<int, Guid>, SettingCollection>(UserSettingCacheConfiguration);
						UserSettings[userFqn] = collection;
					}
				}
			}
			collection[new Key<int, Guid>((int)value.SettingType, value.Context)] = value;
		}
		#endregion
		#region -- View Methods --

		/// <summary>
		/// Mirrors the form methods: lookup by Guid or name, then by version and state, with a null
		/// state read as empty.
		/// </summary>
		[CLSCompliant(false)]
		internal static View GetView(FormsClient client, Guid guid, int version, string state)
		{
			if (!ViewCacheConfiguration.Enabled)
				return null;

			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckEmpty("guid", guid);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, View> items = instance.ViewCache[guid];
				if (items != null)
				{
					View value = null;
					items.TryGetValue(new Key<int, string>(version, state ?? string.Empty), out value);
					return value;
				}
			}

			return null;
		}

		[CLSCompliant(false)]
		internal static View GetView(FormsClient client, string name, int version, string state)
		{
			if (!ViewCacheConfiguration.Enabled)
				return null;

			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNullOrEmpty("name", name);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, View> items = instance.ViewCache[name];
				if (items != null)
				{
					View value = null;
					items.TryGetValue(new Key<int, string>(version, state ?? string.Empty), out value);
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// A null state is stored under the empty string, so null and empty states share one slot;
		/// the dictionary is registered by both Guid and name.
		/// </summary>
		[CLSCompliant(false)]
		internal static void SetView(FormsClient client, int version, string state, View value)
		{
			if (!ViewCacheConfiguration.Enabled)
				return;

			ThrowHelper.CheckNull("value", value);
			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNull("client.User", client.User);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, View> items = instance.ViewCache[value.Guid];
				if (items == null)
					items = new Dictionary<Key<int, string>, View>();

				items[new Key<int, string>(version, state ?? string.Empty)] = value;
				instance.ViewCache.Set(value.Guid, value.Name, items);
			}
		}

		#endregion
		#region -- Style Profile Methods --

		/// <summary>
		/// Style profiles have no state: entries are always keyed by version and the empty string.
		/// </summary>
		[CLSCompliant(false)]
		internal static StyleProfile GetStyleProfile(FormsClient client, Guid guid, int version)
		{
			if (!StyleProfileCacheConfiguration.Enabled)
				return null;

			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckEmpty("guid", guid);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, StyleProfile> items = instance.StyleProfileCache[guid];
				if (items != null)
				{
					StyleProfile value = null;
					items.TryGetValue(new Key<int, string>(version, string.Empty), out value);
					return value;
				}
			}

			return null;
		}
		/// <summary>
		/// Stores under (version, empty string) and registers the dictionary by both Guid and name,
		/// like SetForm.
		/// </summary>
		[CLSCompliant(false)]
		internal static void SetStyleProfile(FormsClient client, int version, StyleProfile value)
		{
			if (!StyleProfileCacheConfiguration.Enabled)
				return;

			ThrowHelper.CheckNull("value", value);
			ThrowHelper.CheckNull("client", client);
			ThrowHelper.CheckNull("client.User", client.User);

			CacheInstance instance = GetInstance(client);
			if (instance != null)
			{
				Dictionary<Key<int, string>, StyleProfile> items = instance.StyleProfileCache[value.Guid];
				if (items == null)
					items = new Dictionary<Key<int, string>, StyleProfile>();

				items[new Key<int, string>(version, string.Empty)] = value;
				instance.StyleProfileCache.Set(value.Guid, value.Name, items);
			}
		}
		#endregion
	}
}
