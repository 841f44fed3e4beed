/*
 * Lazily creates one shared SR holding a ResourceManager for the CommonResources resources under
 * this assembly's Properties namespace, and serves string and object lookups through it. GetLoader
 * uses double-checked locking on a sync object that is itself created lock-free with
 * Interlocked.CompareExchange. Culture is always null, so lookups use the current UI culture. The
 * formatting overload turns every argument into a string of at most 1024 characters before
 * formatting. The constants are resource key names, each equal to its own identifier.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SourceCode.Forms.Runtime
{
    internal class SR
    {
        internal SR()
        {
            // The base name combines SR's namespace with ".Properties.CommonResources", giving
            // "SourceCode.Forms.Runtime.Properties.CommonResources", searched in SR's own
            // assembly.
            _resources = new ResourceManager(GetType().Namespace + ".Properties.CommonResources", GetType().Assembly);
        }

        /// <summary>
        /// The outer null check skips the lock once the loader exists; the inner check stops a
        /// second thread that waited on the lock from replacing the instance the first one created.
        /// </summary>
        private static SR GetLoader()
        {
            if (_loader == null)
            {
                lock (InternalSyncObject)
                {
                    if (_loader == null)
                    {
                        _loader = new SR();
                    }
                }
            }
            return _loader;
        }

        public static object GetObject(string name)
        {
            SR sys = GetLoader();
            if (sys == null)
            {
                return null;
            }
            // With a null culture the ResourceManager resolves against the current UI culture; an
            // unknown name yields null.
            return sys._resources.GetObject(name, Culture);
        }

        public static string GetString(string name)
        {
            SR sys = GetLoader();
            if (sys == null)
            {
                return null;
            }
            // Returns the raw resource text with no formatting, so any placeholder braces are left
            // as written.
            return sys._resources.GetString(name, Culture);
        }

        public static string GetString(string name, params object[] arguments)
        {
            SR sys = GetLoader();
            if (sys == null)
            {
                return null;
            }

            string format = sys._resources.GetString(name, Culture);

            // With no arguments the format text is returned as is, skipping string.Format, so
            // literal braces in such resources do not throw.
            if (arguments == null || arguments.Length == 0)
            {
                return format;
            }

            // Every argument is turned into a string first, so the format call below only ever
            // sees strings.
            object[] objArray = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                string text = null;
                if (arguments[i] != null)
                {
                    text = arguments[i].ToString();
                    // Long texts are cut so the result is exactly 1024 characters: a
                    // 1500-character value becomes its first 1021 characters plus "...". A
                    // 1024-character value is kept whole.
                    if (text != null && text.Length > 1024)
                    {
                        text = text.Substring(0, 1021) + "...";
                    }
                }
                // Both a null argument and a ToString that returns null show up as the text
                // "null".
                if (text == null)
                {
                    text = "null";
                }
                objArray[i] = text;
            }

            // Lookup uses the UI culture but formatting uses CurrentCulture; a missing resource
            // leaves format null, which makes string.Format throw ArgumentNullException.
            return string.Format(CultureInfo.CurrentCulture, format, objArray);
        }

        /// <summary>
        /// Resource key names for GetString; each value matches its identifier, so renaming one
        /// requires the same key in the resources.
        /// </summary>
        internal const string ErrorArgumentNull = "ErrorArgumentNull";
        internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
        internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";
        internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";
        internal const string ErrorObjectDisposed = "ErrorObjectDisposed";

        internal const string ErrorConnectionNotInitialized = "ErrorConnectionNotInitialized";
        internal const string ErrorCommandNotInitialized = "ErrorCommandNotInitialized";

        internal const string ErrorFilterPropertyNotSupported = "ErrorFilterPropertyNotSupported";
        internal const string ErrorOperatorTypeNotSupported = "ErrorOperatorTypeNotSupported";
        internal const string ErrorResultTypeNotSupported = "ErrorResultTypeNotSupported";
        internal const string ErrorSortPropertyNotSupported = "ErrorSortPropertyNotSupported";
        internal const string ErrorGroupPropertyNotSupported = "ErrorGroupPropertyNotSupported";

        internal const string ErrorBooleanExpressionExpected = "ErrorBooleanExpressionExpected";
        internal const string ErrorNumberExpressionExpected = "ErrorNumberExpressionExpected";
        internal const string ErrorSameExpressionTypeExpected = "ErrorSameExpressionTypeExpected";
        internal const string ErrorTextExpressionExpected = "ErrorTextExpressionExpected";
        internal const string ErrorWrongExpressionType = "ErrorWrongExpressionType";
        internal const string ErrorWrongNumberOfOperands = "ErrorWrongNumberOfOperands";

        internal const string ErrorFormNotFound = "ErrorFormNotFound";
        internal const string ErrorViewNotFound = "ErrorViewNotFound";
        internal const string ErrorStateNotFound = "ErrorStateNotFound";
        internal const string ErrorDefaultOrBaseStateNotFound = "ErrorDefaultOrBaseStateNotFound";
        internal const string ErrorControlTypeNotFound = "ErrorControlTypeNotFound";
        internal const string ErrorThemeNotFound = "ErrorThemeNotFound";
        internal const string ErrorCacheNotInitialized = "ErrorCacheNotInitialized";

        internal const string ErrorLicenseNotFoundOrExpired = "ErrorLicenseNotFoundOrExpired";
        internal const string ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty = "ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty";

        internal const string ErrorLinkedControlCouldNotBeFoundInContainer = "ErrorLinkedControlCouldNotBeFoundInContainer";

        /// <summary>
        /// Reading this forces creation of the shared loader and exposes its ResourceManager
        /// directly.
        /// </summary>
        public static ResourceManager Resources
        {
            get
            {
                return GetLoader()._resources;
            }
        }

        /// <summary>
        /// Always null, which makes every lookup fall back to the thread's current UI culture.
        /// </summary>
        private static CultureInfo Culture
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Several threads may each allocate an object, but CompareExchange installs only the
        /// first, so every caller returns the same lock object.
        /// </summary>
        private static object InternalSyncObject
        {
            get
            {
                if (_internalSyncObject == null)
                {
                    object o = new object();
                    Interlocked.CompareExchange(ref _internalSyncObject, o, null);
                }
                return _internalSyncObject;
            }
        }

        /// <summary>
        /// The single shared instance, set once under the lock in GetLoader.
        /// </summary>
        private static SR _loader;
        private ResourceManager _resources;
        private static object _internalSyncObject;
    }
}
