/*
 * Holds a theme's guid, name and flags read from an archive and exposes single flag bits as
 * booleans. A static cache of all themes is shared by every instance: EnsureCache must run before
 * either Get overload, which throws InvalidOperationException while the cache is empty and returns
 * null for an unknown guid or name.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.Forms.Client.Caching;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a theme on the management server.
    /// </summary>
    public sealed class Theme : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        private static ThemeCollection _cache;

        #region local fields

        private Guid _guid;
        private string _name;
        private ThemeFlags _flags;

        #endregion

        #region ctor

        internal Theme()
        {

        }

        #endregion

        #region public Properties

        /// <summary>
        /// Gets the unique identifier for this item.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name for this item.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the flags for this item.
        /// </summary>
        public ThemeFlags Flags
        {
            get { return _flags; }
        }

        #endregion

        #region internal properties&methods

        public bool IsSystem
        {
            // True only when every bit of IsSystem is set in the flags; the two properties below
            // test their bits the same way.
            get { return (_flags & ThemeFlags.IsSystem) == ThemeFlags.IsSystem; }
        }

        public bool IsInternal
        {
            get { return (_flags & ThemeFlags.IsInternal) == ThemeFlags.IsInternal; }
        }

        public bool IsDisabled
        {
            get { return (_flags & ThemeFlags.IsDisabled) == ThemeFlags.IsDisabled; }
        }

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Fields are read in the archive's order: guid, then name, then an int cast straight
            // to ThemeFlags, so bits without a named member are kept.
            _guid = ax.GetGuid();
            _name = ax.GetString();
            _flags = (ThemeFlags)ax.GetInt32();
        }

        #endregion


        internal static void EnsureCache(FormsClient client)
        {
            ThemeCollection themes = Cache.GetThemes();
            // A collection from the shared Cache that differs from the held reference replaces it;
            // if Cache returns null or the same collection, the held cache is kept and is only
            // filled from the client while still empty.
            if ((themes != null) && !ReferenceEquals(themes, _cache))
            {
                _cache = themes;
            }
            else
            {
                // lock and double check
                if (_cache == null)
                {
                    // The second null check inside the lock means only one thread calls
                    // client.GetThemes when several find the cache empty at once.
                    lock (_sync)
                    {
                        if (_cache == null)
                            _cache = client.GetThemes();
                    }
                }
            }
        }

        internal static Theme Get(Guid guid)
        {
            if (_cache == null)
                throw new InvalidOperationException(
                    SR.GetString("ErrorCacheNotInitialized", "Themes"));

            // Contains is checked first so a theme missing from the cache yields null.
            if (_cache.Contains(guid))
                return _cache[guid];

            return null;
        }

        internal static Theme Get(string name)
        {
            if (_cache == null)
                throw new InvalidOperationException(
                    SR.GetString("ErrorCacheNotInitialized", "Themes"));

            if (_cache.Contains(name))
                return _cache[name];

            return null;
        }

        private static Object _sync = new Object();
    }
}
