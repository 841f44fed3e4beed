/*
 * Looks up localized strings and objects in the assembly's embedded resources, keyed by the
 * constants declared here. One lazily created instance holds the ResourceManager, and every static
 * accessor reaches it through GetLoader. GetLoader builds that instance once, under a lock on a
 * sync object that is itself created lock-free. The formatting overload shortens long string
 * arguments before substituting them.
 */
using System.Runtime.CompilerServices;
namespace SourceCode.WebDesigner.Management.Filters {
    using System.Resources;
    using System.Globalization;
    using System.Threading;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class SR {
        
        /// <summary>
        /// Each constant is a resource key whose value equals its name, so callers pass these to
        /// GetString instead of literals.
        /// </summary>
        internal const string ErrorArgumentNull = "ErrorArgumentNull";
        
        internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
        
        internal const string ErrorObjectDisposed = "ErrorObjectDisposed";
        
        internal const string ErrorConnectionNotInitialized = "ErrorConnectionNotInitialized";
        
        internal const string ErrorCommandNotInitialized = "ErrorCommandNotInitialized";
        
        internal const string ErrorFilterPropertyNotSupported = "ErrorFilterPropertyNotSupported";
        
        internal const string ErrorOperatorTypeNotSupported = "ErrorOperatorTypeNotSupported";
        
        internal const string ErrorResultTypeNotSupported = "ErrorResultTypeNotSupported";
        
        internal const string ErrorSortPropertyNotSupported = "ErrorSortPropertyNotSupported";
        
        internal const string ErrorBooleanExpressionExpected = "ErrorBooleanExpressionExpected";
        
        internal const string ErrorNumberExpressionExpected = "ErrorNumberExpressionExpected";
        
        internal const string ErrorSameExpressionTypeExpected = "ErrorSameExpressionTypeExpected";
        
        internal const string ErrorTextExpressionExpected = "ErrorTextExpressionExpected";
        
        internal const string ErrorWrongExpressionType = "ErrorWrongExpressionType";
        
        internal const string ErrorWrongNumberOfOperands = "ErrorWrongNumberOfOperands";
        
        internal const string ErrorApplicationNotFound = "ErrorApplicationNotFound";
        
        internal const string ErrorPageNotFound = "ErrorPageNotFound";
        
        internal const string ErrorViewNotFound = "ErrorViewNotFound";
        
        internal const string ErrorReportNotFound = "ErrorReportNotFound";
        
        internal const string ErrorStateNotFound = "ErrorStateNotFound";
        
        internal const string ErrorDefaultOrBaseStateNotFound = "ErrorDefaultOrBaseStateNotFound";
        
        internal const string ErrorControlTypeNotFound = "ErrorControlTypeNotFound";
        
        internal const string ErrorThemeNotFound = "ErrorThemeNotFound";
        
        private static SR _loader;

        private ResourceManager _resources;

        private static object _internalSyncObject;

        /// <summary>
        /// Resources are read from the base name made of this type's namespace plus ".Properties",
        /// i.e. SourceCode.WebDesigner.Management.Filters.Properties, in the assembly that contains
        /// SR.
        /// </summary>
        internal SR() {
            _resources = new System.Resources.ResourceManager(GetType().Namespace + ".Properties", GetType().Assembly);
        }
        
        /// <summary>
        /// Returns the shared instance and creates it on first use; the unlocked outer check avoids
        /// taking the monitor once the instance exists.
        /// </summary>
        private static SR GetLoader()
        {
            if (_loader == null)
            {
                // use double lock pattern
                object internalSyncObject = InternalSyncObject;
                Monitor.Enter(internalSyncObject);
                try
                {                    
                    // Checked again inside the lock because another thread may have created the
                    // instance between the outer check and acquiring the monitor.
                    if (_loader == null)
                    {                        
                        _loader = new SR();
                    }
                }
                finally
                {
                    Monitor.Exit(internalSyncObject);
                }
            }

            return _loader;
        }

        public static object GetObject(string name)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            return sys._resources.GetObject(name, SR.Culture);
        }

        public static string GetString(string name)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            return sys._resources.GetString(name, SR.Culture);
        }

        public static string GetString(string name, params object[] args)
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;
            // The raw format string is fetched first, and it is returned unformatted when no
            // arguments are given.
            string res = sys._resources.GetString(name, SR.Culture);

            if (args != null && args.Length > 0)
            {
                // String arguments over 1024 characters are cut to their first 1021 plus "...",
                // e.g. 2000 characters become exactly 1024. The result is written back into args,
                // so an array passed explicitly changes for the caller.
                for (int i = 0; i < args.Length; i++)
                {
                    string value = args[i] as string;
                    if (value != null && value.Length > 1024)
                    {
                        args[i] = value.Substring(0, 1021) + "...";
                    }
                }                
                // Formatting uses the current culture, while the lookup above uses Culture.
                return string.Format(CultureInfo.CurrentCulture, res, args);
            }
            else
            {
                return res;
            }
        }
                
        
        /// <summary>
        /// Always null, so ResourceManager resolves resources for the current thread's UI culture.
        /// </summary>
        private static System.Globalization.CultureInfo Culture {
            get {
                return null;
            }
        }

        /// <summary>
        /// Creates the lock object without locking: CompareExchange stores a new object only while
        /// the field is still null, so racing threads that each build a candidate all return the
        /// one that was stored.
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
        public static System.Resources.ResourceManager Resources {
            get {
                return SR.GetLoader()._resources;
            }
        }
    }
}
