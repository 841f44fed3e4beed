/*
 * Matches strings against a wildcard pattern and converts such patterns into regular-expression or
 * LIKE syntax. In a pattern '*' spans any run of characters and, with SingleMatches, '?' spans
 * one. Construction and deserialization both go through Init, which compacts the pattern and picks
 * three helpers: a character comparer, a whole-string comparer and a predicate for which
 * characters a wildcard may consume. When the pattern has no active wildcards, IsMatch uses the
 * whole-string comparer; otherwise it explores (value position, star position) states on an
 * explicit stack. Thread-static state lets a caller open a per-thread context in which Create
 * reuses cached instances and applies default options until the returned object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace SourceCode.Text.RegularExpressions
{
    [Serializable]
    public sealed class Wildcard : ISerializable
    {
        #region Fields
        /// <summary>
        /// Set in Init. In path style it rejects the characters in _directorySeperators, so a
        /// wildcard cannot span them; otherwise it accepts every character.
        /// </summary>
        private Func<char, bool> _isAny;
        private Func<char, char, bool> _charCompare;
        private bool _pathStyle;
        /// <summary>
        /// Holds the pattern with runs of '*' collapsed to one, and the matcher indexes this array;
        /// Pattern keeps the string as given, which may be null.
        /// </summary>
        private char[] _pattern;

        /// <summary>
        /// Each of these three fields is per thread, so contexts, default options and cached
        /// instances on one thread never affect another.
        /// </summary>
        [ThreadStaticAttribute]
        private static WildcardOptions? _defaultContextOptions;
        [ThreadStaticAttribute]
        private static bool _isContextActive;
        [ThreadStaticAttribute]
        private static Dictionary<Key, Wildcard> _cache;

        /// <summary>
        /// Keyed by the four combinations of IgnoreCase and CultureInvariant, and Init masks the
        /// options to those two flags before the lookup. With CultureInvariant alone, characters
        /// compare by code value.
        /// </summary>
        private static readonly Dictionary<WildcardOptions, Func<char, char, bool>> comparers =
            new Dictionary<WildcardOptions, Func<char, char, bool>>()
            {
                { WildcardOptions.None, (a, b) => CultureInfo.CurrentCulture.CompareInfo.Compare(a.ToString(), b.ToString()) == 0 },
                { WildcardOptions.CultureInvariant, (a, b) => a == b },
                { WildcardOptions.IgnoreCase, (a, b) => CultureInfo.CurrentCulture.CompareInfo.Compare(a.ToString(), b.ToString(), CompareOptions.IgnoreCase) == 0 },
                { WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant, (a, b) => CultureInfo.InvariantCulture.CompareInfo.Compare(a.ToString(), b.ToString(), CompareOptions.IgnoreCase) == 0 }
            };

        /// <summary>
        /// Built from Path.GetInvalidFileNameChars, so the contents of the set depend on the
        /// platform.
        /// </summary>
        private static readonly HashSet<char> _directorySeperators = new HashSet<char>(Path.GetInvalidFileNameChars());
        private static readonly Func<char, bool> _isAnyPath = IsAnyPath;
        private static readonly Func<char, bool> _isAnyNoPath = IsAnyNoPath;
        #endregion

        #region Properties
        public string Pattern { get; private set; }
        public WildcardOptions Options { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Wildcard"/> class.
        /// By default, Compiled, IgnoreCase, GlobalMatching, and PathStyle are enabled
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        public Wildcard(string pattern)
            : this(pattern, WildcardOptions.IgnoreCase | WildcardOptions.Compiled | WildcardOptions.GlobalMatching | WildcardOptions.PathStyle)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Wildcard"/> class.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="options">The options.</param>
        public Wildcard(string pattern, WildcardOptions options)
        {
            Init(pattern, options);
        } 
        #endregion

        #region ISerializable
        private Wildcard(SerializationInfo info, StreamingContext context) {
            // Only the pattern and options are serialized, so the derived fields are rebuilt
            // through Init.
            Init(info.GetString("Pattern"), (WildcardOptions)info.GetInt32("Options"));
        }
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Pattern", Pattern);
            info.AddValue("Options", (int)Options);
        }

        #endregion

        #region Init

        /// <summary>
        /// Initializes the specified pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <param name="options">The options.</param>
        private void Init(string pattern, WildcardOptions options)
        {
            Pattern = pattern;
            Options = options;
            if (pattern == null)
                pattern = "";

            //remove all duplicate '*'s since they only mean the same thing
            //ex: **abc** would be read as *abc*
            List<char> patternChars = new List<char>(pattern);
            // Removing at i and stepping back rechecks the same index, so "a***b" collapses to
            // "a**b" and then to "a*b".
            for (int i = 1; i < patternChars.Count; i++)
            {
                if (patternChars[i] == '*' && patternChars[i - 1] == '*')
                {
                    patternChars.RemoveAt(i);
                    i--;
                }
            }
            _pattern = patternChars.ToArray();

            WildcardOptions o1 = (options & (WildcardOptions.IgnoreCase | WildcardOptions.CultureInvariant));
            _charCompare = comparers[o1];

            // The whole-string comparer follows the same two flags, and IsMatch uses it only when
            // the pattern has no active wildcards.
            if ((options & WildcardOptions.CultureInvariant) == WildcardOptions.CultureInvariant)
            {
                if ((options & WildcardOptions.IgnoreCase) == WildcardOptions.IgnoreCase)
                {
                    _stringComparer = StringComparer.InvariantCultureIgnoreCase;
                }
                else
                {
                    _stringComparer = StringComparer.InvariantCulture;
                }
            }
            else
            {
                if ((options & WildcardOptions.IgnoreCase) == WildcardOptions.IgnoreCase)
                {
                    _stringComparer = StringComparer.CurrentCultureIgnoreCase;
                }
                else
                {
                    _stringComparer = StringComparer.CurrentCulture;
                }
            }

            _pathStyle = (options & WildcardOptions.PathStyle) == WildcardOptions.PathStyle;
            _isAny = _pathStyle ? _isAnyPath : _isAnyNoPath;
        }
        #endregion

        #region Any Checks
        private static bool IsAnyNoPath(char c)
        {
            return true;
        }

        private static bool IsAnyPath(char c)
        {
            return !_directorySeperators.Contains(c);
        }
        #endregion
        
        #region IsMatch
        /// <summary>
        /// Init assigns this field in every constructor, so the ordinal default is replaced before
        /// any IsMatch call.
        /// </summary>
        private IEqualityComparer<string> _stringComparer = StringComparer.OrdinalIgnoreCase;
        /// <summary>
        /// Determines whether the specified pattern is match.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool IsMatch(string value)
        {
            // A null Pattern takes this branch and matches only a null value. The other path needs
            // a non-null value because it calls ToCharArray.
            if (!HasWildcardCharacters())
            {
                return _stringComparer.Equals(Pattern, value);
            }

            bool singleMatch = (Options & WildcardOptions.SingleMatches) == WildcardOptions.SingleMatches;

            char[] valueChars = value.ToCharArray();

            // Each (s, p) pair is pushed at most once, guarded by _hasMatched, so (value length +
            // 1) × (pattern length + 1) entries always suffice.
            int[] _stackS = new int[(valueChars.Length + 1) * (_pattern.Length + 1)];
            int[] _stackP = new int[_stackS.Length];
            int _stackTop = -1;

            bool[,] _hasMatched = new bool[valueChars.Length + 1, _pattern.Length + 1];

            //start the seed wildcard on the initial data just like a regex '*'
            int s = 0, p = 0;
            // Matches the literal prefix before the first '*'. With SingleMatches, a '?' takes any
            // one character that _isAny allows; the loop stops at the first star or mismatch.
            for (; s < valueChars.Length && p < _pattern.Length; s++, p++)
            {
                char pc = _pattern[p];
                var sc = valueChars[s];

                if ((pc == '*' || !_charCompare(sc, pc)) && !(singleMatch && pc == '?' && _isAny(sc)))
                    break;
            }

            // Matching continues only from a star or from the end of the pattern. A mismatch in
            // the prefix leaves the stack empty, so false is returned.
            if (p == _pattern.Length || _pattern[p] == '*')
            {
                _hasMatched[s, p] = true;
                _stackS[++_stackTop] = s;
                _stackP[_stackTop] = p;
            }

            bool matched = false;

            // Each state means value[..s] matches pattern[..p] with p at a '*' or at the end;
            // states are popped until one is a full match.
            while (_stackTop >= 0 && !matched)
            {
                s = _stackS[_stackTop];
                p = _stackP[_stackTop--];

                //check if we matched, or if it was the last wildcard
                if ((s == valueChars.Length && p == _pattern.Length) || (p == _pattern.Length - 1 && _pattern[p] == '*'))
                {
                    matched = true;
                    for (int i = s; matched && i < valueChars.Length; i++)
                        matched = matched && _isAny(valueChars[i]);
                }
                else
                {
                    // Lets the star at p consume value[s..s1) for each s1, stopping once it would
                    // have to consume a character that _isAny rejects.
                    for (int s1 = s; s1 < valueChars.Length; s1++)
                    {
                        if (s1 > s && !_isAny(valueChars[s1 - 1]))
                            break;

                        int s2 = s1;
                        int p2 = p + 1;

                        if (p2 == _pattern.Length)
                        {
                            s2 = valueChars.Length;
                        }
                        else
                        {
                            // Matches the literal segment after the star up to the next '*', the
                            // end of either string, or a mismatch.
                            while (s2 < valueChars.Length && p2 < _pattern.Length)
                            {
                                char pc = _pattern[p2];
                                char sc = valueChars[s2];

                                if (pc == '*' || !_charCompare(sc, pc) && !(singleMatch && pc == '?' && _isAny(sc)))
                                    break;

                                s2++;
                                p2++;
                            }
                        }

                        // A state is kept only if the segment ran through both ends or reached the
                        // next star. Example: pattern "a*c" on "abc" seeds (1, 1); s1 = 1 fails on
                        // 'b' against 'c', while s1 = 2 reaches (3, 3), which the next pass
                        // accepts.
                        if ((p2 == _pattern.Length && s2 == valueChars.Length) || (p2 < _pattern.Length && _pattern[p2] == '*'))
                        {
                            if (!_hasMatched[s2, p2])
                            {
                                _hasMatched[s2, p2] = true;
                                _stackS[++_stackTop] = s2;
                                _stackP[_stackTop] = p2;
                            }
                        }

                    }
                }
            }

            return matched;
        }
        #endregion

        #region Static Utilities
        public static string WildcardToRegex(string pattern, WildcardOptions options)
        {
            if (pattern == null)
                pattern = "*";

            // The whole pattern is escaped first, then the escaped '?' and '*' are rewritten, and
            // '?' becomes '.' regardless of SingleMatches. In path style '*' becomes a class
            // excluding backslash, dot and slash, and GlobalMatching anchors both ends, so
            // "a?.txt" without path style gives "^a.\.txt$".
            pattern = System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\?", ".");
            if ((options & WildcardOptions.PathStyle) == WildcardOptions.PathStyle)
                pattern = pattern.Replace("\\*", @"[^\\\./]*");
            else
                pattern = pattern.Replace("\\*", ".*");

            if ((options & WildcardOptions.GlobalMatching) == WildcardOptions.GlobalMatching)
                pattern = '^' + pattern + '$';

            return pattern;
        }
        /// <summary>
        /// Converts with the options <see cref="Create(string)"/> gives: the thread's default, else
        /// those of <see cref="Wildcard(string)"/>.
        /// </summary>
        public static string WildcardToSqlLike(string pattern)
        {
            return WildcardToSqlLike(pattern, Create(pattern).Options);
        }

        public static string WildcardToSqlLike(string pattern, WildcardOptions options)
        {
            if (pattern == null)
                pattern = "*";

            string anyChar = "_";
            bool isGlobal = (options & WildcardOptions.GlobalMatching) == WildcardOptions.GlobalMatching;

            // Without SingleMatches, '?' stays a literal '?'. With it, '?' becomes '_', or in path
            // style a bracket class excluding backslash, dot and slash.
            if ((options & WildcardOptions.SingleMatches) != WildcardOptions.SingleMatches)
            {
                anyChar = "?";
            }
            else if ((options & WildcardOptions.PathStyle) == WildcardOptions.PathStyle)
            {
                anyChar = "[^\\./]";
            }

            var sb = new StringBuilder(pattern.Length + 8);
            // Without GlobalMatching the pattern may match anywhere, so it is wrapped in '%'.
            if (!isGlobal)
                sb.Append('%');
            foreach (var c in pattern)
            {
                switch (c)
                {
                    case '?':
                        sb.Append(anyChar);
                        continue;
                    case '*':
                        sb.Append('%');
                        continue;
                    // LIKE metacharacters in the input are bracketed so they stay literal; with
                    // GlobalMatching, "a*_b" becomes "a%[_]b".
                    case '[':
                        sb.Append("[[]");
                        continue;
                    case '_':
                        sb.Append("[_]");
                        continue;
                    case '%':
                        sb.Append("[%]");
                        continue;
                }

                sb.Append(c);
            }
            if (!isGlobal)
                sb.Append('%');

            return sb.ToString();
        }
        #endregion

        #region Thread Contexts
        /// <summary>
        /// Create(string) reads this value whether or not a context is open, and disposing a
        /// context resets it to null.
        /// </summary>
        public static WildcardOptions? DefaultThreadOptions
        {
            get
            {
                return _defaultContextOptions;
            }
            set
            {
                _defaultContextOptions = value;
            }
        }

        private static Dictionary<Key, Wildcard> Cache
        {
            // Created lazily for each thread and dropped when a context is disposed.
            get { return _cache ?? (_cache = new Dictionary<Key, Wildcard>(KeyComparer.Instance)); }
        }

        /// <summary>
        /// Returns null when a context is already open on this thread, so only the outermost
        /// caller's disposal ends it; a using statement accepts the null.
        /// </summary>
        public static IDisposable OpenContext()
        {
            if (_isContextActive)
                return null;

            _isContextActive = true;
            return new Disposer();
        }

        /// <summary>
        /// If a context is already open, the given options are ignored and the existing defaults
        /// stay.
        /// </summary>
        public static IDisposable OpenContext(WildcardOptions options)
        {
            if (_isContextActive)
                return null;

            _defaultContextOptions = options;
            _isContextActive = true;
            return new Disposer();
        }

        /// <summary>
        /// Outside a context every call builds a new instance; inside one, instances are shared per
        /// (pattern, options) key until the context is disposed.
        /// </summary>
        private static Wildcard Create(string pattern, WildcardOptions? options, Func<Wildcard> creator)
        {
            if (!_isContextActive)
                return creator();

            var key = new Key(pattern, options);
            Wildcard wildcard;
            if (!Cache.TryGetValue(key, out wildcard))
                Cache.Add(key, wildcard = creator());

            return wildcard;
        }

        public static Wildcard Create(string pattern)
        {
            if (pattern == null)
                pattern = "*";

            // The key carries null when no default is set, so its cache entry stays separate from
            // one made by Create(pattern, options) with the same effective options.
            WildcardOptions? options = null;
            if (_defaultContextOptions != null)
                options = _defaultContextOptions;

            return Create(pattern, options, () =>
            {
                return _defaultContextOptions != null
                    ? new Wildcard(pattern, _defaultContextOptions.Value)
                    : new Wildcard(pattern);
            });
        }
        public static Wildcard Create(string pattern, WildcardOptions options)
        {
            if (pattern == null)
                pattern = "*";

            return Create(pattern, options, () => new Wildcard(pattern, options));
        }

        /// <summary>
        /// '?' counts as a wildcard only with SingleMatches; otherwise only '*' does.
        /// </summary>
        public bool HasWildcardCharacters()
        {
            if (string.IsNullOrEmpty(Pattern))
                return false;

            if ((Options & WildcardOptions.SingleMatches) == WildcardOptions.SingleMatches)
                return Pattern.IndexOfAny(new char[] { '*', '?' }) > -1;

            return Pattern.IndexOfAny(new char[] { '*' }) > -1;
        }

        private class KeyComparer : IEqualityComparer<Key>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            /// <summary>
            /// A null Options and an explicit default(WildcardOptions) give the same
            /// GetValueOrDefault, so the separate null check keeps them apart.
            /// </summary>
            public bool Equals(Key x, Key y)
            {
                return string.Equals(x.Pattern, y.Pattern, StringComparison.Ordinal) &&
                    x.Options != null == (y.Options != null) &&
                    x.Options.GetValueOrDefault() == y.Options.GetValueOrDefault();
            }

            public int GetHashCode(Key obj)
            {
                // Pattern is never null here because both public Create overloads replace null
                // with "*".
                var value = obj.Pattern.GetHashCode();
                if (obj.Options != null)
                    value ^= obj.Options.Value.GetHashCode();

                return value;
            }
        }

        private class Disposer : IDisposable
        {
            /// <summary>
            /// Resets the calling thread's fields, so it must run on the thread that opened the
            /// context.
            /// </summary>
            public void Dispose()
            {
                var cache = _cache;
                _cache = null;
                if (cache != null)
                    cache.Clear();

                _isContextActive = false;
                _defaultContextOptions = null;
            }
        }

        private struct Key
        {
            public string Pattern;
            public WildcardOptions? Options;

            public Key(string pattern, WildcardOptions? options)
            {
                Pattern = pattern;
                Options = options;
            }
        }
        #endregion
    }
}
