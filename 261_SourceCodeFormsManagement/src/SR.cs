/*
 * Looks up localized message and rights texts from a resource set embedded in the same assembly,
 * keyed by the string constants declared here. Callers use the static GetString or GetObject
 * methods, which go through one lazily created shared instance that owns a ResourceManager. The
 * formatting overload turns each argument into a string, shortens long ones and inserts them into
 * the looked-up template. The lock object and the shared instance are both created on first use,
 * so no setup call is needed before lookups.
 */
namespace SourceCode.Forms.Management
{
    using System.Resources;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    class SR
    {
        /// <summary>
        /// Each constant's value equals its name, and the value is the key looked up in the
        /// resource set, so renaming a value without renaming the resource entry breaks the lookup.
        /// </summary>
        internal const string ErrorArgumentNull = "ErrorArgumentNull";
        internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
        internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";
        internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";
        internal const string ErrorObjectDisposed = "ErrorObjectDisposed";
        internal const string ErrorConnectionNotInitialized = "ErrorConnectionNotInitialized";
        internal const string ErrorConnectionNotAuthenticated = "ErrorConnectionNotAuthenticated";
        internal const string ErrorConnectionNotConnected = "ErrorConnectionNotConnected";
        internal const string ErrorInvalidConnectionString = "ErrorInvalidConnectionString";
        internal const string ErrorArgumentDuplicateDualKey = "ErrorArgumentDuplicateDualKey";
        internal const string ErrorArgumentNullDualKey = "ErrorArgumentNullDualKey";
        internal const string ErrorInvalidControlTypeName = "ErrorInvalidControlTypeName";
        internal const string ErrorInvalidHostName = "ErrorInvalidHostName";
        internal const string ErrorInvalidFormName = "ErrorInvalidFormName";
        internal const string ErrorInvalidPassword = "ErrorInvalidPassword";
        internal const string ErrorInvalidSettingName = "ErrorInvalidSettingName";
        internal const string ErrorInvalidSecurityLabel = "ErrorInvalidSecurityLabel";
        internal const string ErrorInvalidValidationPatternName = "ErrorInvalidValidationPatternName";
        internal const string ErrorInvalidVersionNumber = "ErrorInvalidVersionNumber";
        internal const string ErrorInvalidViewName = "ErrorInvalidViewName";
        internal const string ErrorInvalidUserName = "ErrorInvalidUserName";
        internal const string ErrorDefaultEventNotInEventCollection = "ErrorDefaultEventNotInEventCollection";
        internal const string ErrorCollectionAlreadyContainsValue = "ErrorCollectionAlreadyContainsValue";
        internal const string ErrorKeyNotFound = "ErrorKeyNotFound";
        internal const string ErrorBooleanExpressionExpected = "ErrorBooleanExpressionExpected";
        internal const string ErrorSameExpressionTypeExpected = "ErrorSameExpressionTypeExpected";
        internal const string ErrorNumberExpressionExpected = "ErrorNumberExpressionExpected";
        internal const string ErrorTextExpressionExpected = "ErrorTextExpressionExpected";
        internal const string ErrorWrongExpressionType = "ErrorWrongExpressionType";
        internal const string ErrorWrongNumberOfOperands = "ErrorWrongNumberOfOperands";
        internal const string ErrorStyleProfileNotFound = "ErrorStyleProfileNotFound";
        internal const string ErrorStyleProfileInUse = "ErrorStyleProfileInUse";
        internal const string ErrorStyleProfileNotCheckedOut = "ErrorStyleProfileNotCheckedOut";
        internal const string ErrorStyleProfilesInUse = "ErrorStyleProfilesInUse";
        internal const string ErrorStyleProfilesNotFound = "ErrorStyleProfilesNotFound";
        internal const string ErrorStyleProfilesNotCheckedOut = "ErrorStyleProfilesNotCheckedOut";
        internal const string ErrorStyleProfilesNotCheckedIn = "ErrorStyleProfilesNotCheckedIn";
        internal const string ErrorStyleProfilesCheckInNotAuthorized = "ErrorStyleProfilesCheckInNotAuthorized";
        internal const string ErrorViewNotFound = "ErrorViewNotFound";
        internal const string ErrorViewInUse = "ErrorViewInUse";
        internal const string ErrorViewsNotFound = "ErrorViewsNotFound";
        internal const string ErrorViewsInUse = "ErrorViewsInUse";
        internal const string ErrorViewNotCheckedOut = "ErrorViewNotCheckedOut";
        internal const string ErrorViewsNotCheckedOut = "ErrorViewsNotCheckedOut";
        internal const string ErrorViewsNotCheckedIn = "ErrorViewsNotCheckedIn";
        internal const string ErrorViewsCheckInNotAuthorized = "ErrorViewsCheckInNotAuthorized";
        internal const string ErrorFormNotFound = "ErrorFormNotFound";
        internal const string ErrorFormInUse = "ErrorFormInUse";
        internal const string ErrorFormsNotFound = "ErrorFormsNotFound";
        internal const string ErrorFormsInUse = "ErrorFormsInUse";
        internal const string ErrorFormNotCheckedOut = "ErrorFormNotCheckedOut";
        internal const string ErrorFormsNotCheckedOut = "ErrorFormsNotCheckedOut";
        internal const string ErrorFormsNotCheckedIn = "ErrorFormsNotCheckedIn";
        internal const string ErrorFormsCheckInNotAuthorized = "ErrorFormsCheckInNotAuthorized";
        internal const string ErrorValidationPatternExists = "ErrorValidationPatternExists";
        internal const string ErrorFontExists = "ErrorFontExists";
        internal const string ErrorNotFound = "ErrorNotFound";
        internal const string ErrorNotCheckedIn = "ErrorNotCheckedIn";
        internal const string ErrorNotCheckedOut = "ErrorNotCheckedOut";
        internal const string ErrorCheckedOutByOtherUser = "ErrorCheckedOutByOtherUser";
        internal const string ErrorNotAuthorized = "ErrorNotAuthorized";
        internal const string ErrorNotAuthorizedRequiresRights = "ErrorNotAuthorizedRequiresRights";
        internal const string ErrorNotAuthorizedObjectName = "ErrorNotAuthorizedObjectName";
        internal const string ErrorInUse = "ErrorInUse";
        internal const string ErrorCacheNotInitialized = "ErrorCacheNotInitialized";
        /// <summary>
        /// These keys share the resource set with the error keys above but carry a Rights prefix
        /// instead of Error.
        /// </summary>
        internal const string RightsCreateControlType = "RightsCreateControlType";
        internal const string RightsDeleteControlType = "RightsDeleteControlType";
        internal const string RightsSaveControlType = "RightsSaveControlType";
        internal const string RightsSetDefaultControlType = "RightsSetDefaultControlType";
        internal const string RightsSetDefaultReadOnlyControlType = "RightsSetDefaultReadOnlyControlType";

        /// <summary>
        /// Written only inside the lock in GetLoader and never reset, so every lookup after the
        /// first reuses the same instance.
        /// </summary>
        static SR loader;    // lazy loaded static instance
        ResourceManager resources;

        internal SR()
        {
            // The base name is built from the runtime type's namespace, which gives
            // SourceCode.Forms.Management.Resources for this class, and is searched in the
            // assembly that holds the type.
            this.resources = new ResourceManager(this.GetType().Namespace + ".Resources", this.GetType().Assembly);
        }

        /// <summary>
        /// Double-checked creation: the outer test avoids taking the lock once the instance exists,
        /// and the inner test stops a second thread that waited on the lock from creating another
        /// instance.
        /// </summary>
        static SR GetLoader()
        {
            if (loader == null)
            {
                lock (InternalSyncObject)
                {
                    if (loader == null)
                    {
                        loader = new SR();
                    }
                }
            }
            return loader;
        }

        /// <summary>
        /// Returns the raw resource object for a key, resolved with the null Culture and so with
        /// the thread's UI culture.
        /// </summary>
        public static object GetObject(string name)
        {
            SR s = GetLoader();
            return ((s == null) ? (null) : (s.resources.GetObject(name, Culture)));
        }

        public static string GetString(string name)
        {
            SR s = GetLoader();
            return ((s == null) ? (null) : (s.resources.GetString(name, Culture)));
        }

        /// <summary>
        /// Looks up a template by key and fills its placeholders with the given arguments converted
        /// to strings.
        /// </summary>
        public static string GetString(string name, params object[] arguments)
        {
            SR s = GetLoader();
            if (s == null)
                return null;

            string res;
            res = s.resources.GetString(name, Culture);

            // With no arguments the template is returned as stored, without passing through
            // string.Format, so doubled braces in it are not reduced.
            if (arguments == null || arguments.Length == 0)
                return res;

            // A separate array holds the converted text, leaving the caller's array unchanged.
            object[] args = new object[arguments.Length];

            for (int i = 0; i < arguments.Length; ++i)
            {
                string s2 = null;
                if (arguments[i] != null)
                {
                    s2 = arguments[i].ToString();
                    // Over-long text is cut to 1021 characters plus three dots, 1024 in all; a
                    // 2000-character argument becomes its first 1021 characters followed by "...".
                    if (s2 != null && s2.Length > 1024)
                        s2 = s2.Substring(0, 1021) + "...";
                }
                // Both a null argument and a ToString result of null become the literal text null
                // in the message.
                if (s2 == null)
                    s2 = "null";
                args[i] = s2;
            }

            // Because every argument is already a string, the culture passed here does not change
            // how the arguments are shown.
            return string.Format(CultureInfo.CurrentCulture, res, args);
        }

        /// <summary>
        /// A null culture makes ResourceManager resolve lookups with the current thread's UI
        /// culture at each call.
        /// </summary>
        static CultureInfo Culture
        {
            get
            {
                return null; // use the current thread's culture
            }
        }

        static object internalSyncObject;

        /// <summary>
        /// Created without a lock: when several threads race, CompareExchange stores only the first
        /// object, and every caller returns the stored field rather than its own candidate.
        /// </summary>
        static object InternalSyncObject
        {
            get
            {
                if (internalSyncObject == null)
                {
                    object o = new object();
                    System.Threading.Interlocked.CompareExchange(ref internalSyncObject, o, null);
                }
                return internalSyncObject;
            }
        }

        /// <summary>
        /// Gives direct access to the shared ResourceManager, creating the shared instance if
        /// needed.
        /// </summary>
        public static ResourceManager Resources
        {
            get
            {
                return SR.GetLoader().resources;
            }
        }
    }
}
