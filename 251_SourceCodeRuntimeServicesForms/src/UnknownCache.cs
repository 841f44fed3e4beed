/*
 * Hands out stable placeholder names for items that cannot be resolved, with one UnknownCollection
 * per kind of item, keyed by the item's id (a long for images, a string for fonts, a Guid
 * otherwise). UnknownCache creates each collection only when its property is first read, giving it
 * a base name such as "UnknownView". A collection's indexer returns the name already paired with a
 * key. For a new key it returns the base name, or the base name followed by the lowest number from
 * 1 that no pair uses yet. Dispose clears and releases the collections it tracks and marks the
 * cache disposed, so later Dispose calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Keeps one collection per kind of unresolved item, so every lookup made through the same
    /// cache instance gets the same placeholder for the same key.
    /// </summary>
    internal class UnknownCache : IDisposable
    {
        /// <summary>
        /// Each backing field stays null until its property is first read, which is why Dispose
        /// tests for null before clearing.
        /// </summary>
        private UnknownCollection<long> _unknownImageName;
        private UnknownCollection<Guid> _unknownValidationPatternName;
        private UnknownCollection<Guid> _unknownViewName;
        private UnknownCollection<Guid> _unknownFormName;
        private UnknownCollection<Guid> _unknownSmartObjectName;
        private UnknownCollection<string> _unknownFontName;
        private UnknownCollection<Guid> _unknownEnvironmentFieldName;
        private UnknownCollection<Guid> _unknownStyleProfileName;

        public UnknownCache() { }

        #region Properties

        /// <summary>
        /// Builds the image collection on first access. The getters do not check the disposed flag,
        /// so a read after Dispose builds a fresh, empty collection.
        /// </summary>
        internal UnknownCollection<long> UnknownImageName
        {
            get
            {
                if (_unknownImageName == null)
                {
                    _unknownImageName = new UnknownCollection<long>("UnknownImage");
                }
                return _unknownImageName;
            }
        }

        internal UnknownCollection<Guid> UnknownStyleProfileName
        {
            get
            {
                if (_unknownStyleProfileName == null)
                {
                    _unknownStyleProfileName = new UnknownCollection<Guid>("UnknownStyleProfile");
                }
                return _unknownStyleProfileName;
            }
        }

        internal UnknownCollection<Guid> UnknownValidationPatternName
        {
            get
            {
                if (_unknownValidationPatternName == null)
                {
                    _unknownValidationPatternName = new UnknownCollection<Guid>("UnknownValidationPattern");
                }
                return _unknownValidationPatternName;
            }
        }

        internal UnknownCollection<Guid> UnknownViewName
        {
            get
            {
                if (_unknownViewName == null)
                {
                    _unknownViewName = new UnknownCollection<Guid>("UnknownView");
                }
                return _unknownViewName;
            }
        }

        internal UnknownCollection<Guid> UnknownFormName
        {
            get
            {
                if (_unknownFormName == null)
                {
                    _unknownFormName = new UnknownCollection<Guid>("UnknownForm");
                }
                return _unknownFormName;
            }
        }

        internal UnknownCollection<Guid> UnknownSmartObjectName
        {
            get
            {
                if (_unknownSmartObjectName == null)
                {
                    _unknownSmartObjectName = new UnknownCollection<Guid>("UnknownSmartObject");
                }
                return _unknownSmartObjectName;
            }
        }

        /// <summary>
        /// Font keys are strings, so the indexer matches them with string.Equals, which is
        /// case-sensitive.
        /// </summary>
        internal UnknownCollection<string> UnknownFontName
        {
            get
            {
                if (_unknownFontName == null)
                {
                    _unknownFontName = new UnknownCollection<string>("UnknownFont");
                }
                return _unknownFontName;
            }
        }

        internal UnknownCollection<Guid> UnknownEnvironmentFieldName
        {
            get
            {
                if (_unknownEnvironmentFieldName == null)
                {
                    _unknownEnvironmentFieldName = new UnknownCollection<Guid>("UnknownEnvironmentField");
                }
                return _unknownEnvironmentFieldName;
            }
        }
        #endregion

        #region <Dispose>
        /// <summary>
        /// Set once the first Dispose call finishes, which makes any later call a no-op.
        /// </summary>
        private bool disposed = false;

        /// <summary>Handles the disposing of this object.</summary>
        /// <param name="disposing">true if managed resources will be disposed.</param>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The collections are cleared only when called from the public Dispose; with
                // false, only the references below are dropped.
                if (disposing)
                {
                    if (_unknownImageName != null)
                    {
                        _unknownImageName.Clear();
                    }
                    if (_unknownValidationPatternName != null)
                    {
                        _unknownValidationPatternName.Clear();
                    }
                    if (_unknownViewName != null)
                    {
                        _unknownViewName.Clear();
                    }
                    if (_unknownFormName != null)
                    {
                        _unknownFormName.Clear();
                    }
                    if (_unknownSmartObjectName != null)
                    {
                        _unknownSmartObjectName.Clear();
                    }
                    if (_unknownFontName != null)
                    {
                        _unknownFontName.Clear();
                    }
                    if (_unknownEnvironmentFieldName != null)
                    {
                        _unknownEnvironmentFieldName.Clear();
                    }
                }
                // References are released whether or not disposing is true, so the collections can
                // be collected even when clearing was skipped.
                _unknownImageName = null;
                _unknownValidationPatternName = null;
                _unknownViewName = null;
                _unknownFormName = null;
                _unknownSmartObjectName = null;
                _unknownFontName = null;
                _unknownEnvironmentFieldName = null;

                disposed = true;
            }
        }
        /// <summary>Releases resources held by this object.</summary>
        public void Dispose()
        {
            // Passes true so the collections are cleared, then tells the GC that no finalization
            // is needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Stores each key with its generated placeholder name as a pair. The indexer adds a pair only
    /// after finding none for the key, so keys looked up through it map to one name each.
    /// </summary>
    internal class UnknownCollection<KeyType> : HashSet<KeyValuePair<KeyType, string>>, IDisposable
    {
        /// <summary>
        /// Prefix for generated names, fixed at construction.
        /// </summary>
        private string _basename;

        public UnknownCollection(string basename)
        {
            _basename = basename;
        }

        internal string this[KeyType key]
        {
            get
            {
                string unknownname = null;

                // Scans the set linearly for the first pair whose key equals the requested one. A
                // stored empty name counts as missing and causes a new name to be generated.
                unknownname = this.Where((i) => i.Key.Equals(key)).Select((i) => i.Value).FirstOrDefault();

                if (String.IsNullOrEmpty(unknownname))
                {
                    unknownname = _basename;

                    var x = 0;
                    // Tries the base name, then the base name plus 1, 2 and so on, scanning every
                    // pair on each try. Example with base "UnknownForm" and pairs already named
                    // "UnknownForm" and "UnknownForm1": x goes 0, 1, 2 and the key gets
                    // "UnknownForm2".
                    while (!String.IsNullOrEmpty(this.Where((i) => i.Value == unknownname).Select((i) => i.Value).FirstOrDefault()))
                    {
                        x++;
                        unknownname = _basename + x.ToString();
                    }

                    // Recording the pair makes the next lookup for this key return the same name
                    // and stops later keys from reusing it.
                    this.Add(new KeyValuePair<KeyType, string>(key, unknownname));
                }
                return unknownname;
            }
        }

        #region <Dispose>
        /// <summary>
        /// Guards against running the clean-up twice.
        /// </summary>
        private bool disposed = false;

        /// <summary>Handles the disposing of this object.</summary>
        /// <param name="disposing">true if managed resources will be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Get the objects that implement IDisposable
                    foreach (object item in this)
                    {
                        IDisposable disp = item as IDisposable;
                        if (disp != null)
                            disp.Dispose();
                    }
                    // Clear our HashSet
                    this.Clear();
                }
                // Set disposed flag so we are not called again
                disposed = true;
            }
        }
        /// <summary>Releases resources held by this object.</summary>
        public void Dispose()
        {
            // Clears the set through Dispose(true), then tells the GC that no finalization is
            // needed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
