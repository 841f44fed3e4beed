/*
 * Looks up localized strings and objects in the assembly's Properties.Resources set through one
 * shared ResourceManager that is created lazily. The constants are resource keys for callers to
 * pass in. GetString with arguments formats the stored text using the current culture, after
 * turning each argument into a string of bounded length.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SourceCode.Forms.Controls.Web.SDK
{
    internal class SR
    {
        internal const string ErrorArgumentNull = "ErrorArgumentNull";
        internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
        internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";
        internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";
        internal const string ErrorObjectDisposed = "ErrorObjectDisposed";
        internal const string ErrorCouldNotLoadAssembly = "ErrorCouldNotLoadAssembly";

        private static SR _loader;
        private ResourceManager _resources;
        private static object _internalSyncObject;

        internal SR()
        {
            // The base name is this type's namespace followed by ".Properties.Resources", and it
            // is looked up in this type's own assembly.
            _resources = new ResourceManager(GetType().Namespace + ".Properties.Resources", GetType().Assembly);
        }

        private static SR GetLoader()
        {
            // The lock is taken only while no loader exists yet. The second check stops two
            // threads that both saw null from each creating a loader.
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
            SR loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            return loader._resources.GetObject(name, Culture);
        }

        public static string GetString(string name)
        {
            SR loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            return loader._resources.GetString(name, Culture);
        }

        public static string GetString(string name, params object[] arguments)
        {
            SR loader = GetLoader();
            if (loader == null)
            {
                return null;
            }
            string format = loader._resources.GetString(name, Culture);
            // Without arguments the stored text is returned unformatted, so any braces in it are
            // not treated as placeholders.
            if (arguments == null || arguments.Length == 0)
            {
                return format;
            }

            object[] formatArguments = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                string argument = null;
                if (arguments[i] != null)
                {
                    argument = arguments[i].ToString();
                    // A long argument is cut to 1021 characters plus "...", 1024 in all, so a
                    // 2000-character string becomes 1024 characters. A null argument, or one whose
                    // ToString returns null, is shown as "null".
                    if (argument != null && argument.Length > 1024)
                    {
                        argument = argument.Substring(0, 1021) + "...";
                    }
                }
                if (argument == null)
                {
                    argument = "null";
                }
                formatArguments[i] = argument;
            }
            return string.Format(CultureInfo.CurrentCulture, format, formatArguments);
        }

        /// <summary>
        /// A null culture makes ResourceManager use the current UI culture.
        /// </summary>
        private static CultureInfo Culture => null;

        private static object InternalSyncObject
        {
            get
            {
                if (_internalSyncObject == null)
                {
                    object syncObject = new object();
                    // Only one thread's object wins the exchange, so concurrent first callers all
                    // end up locking the same object.
                    Interlocked.CompareExchange(ref _internalSyncObject, syncObject, null);
                }
                return _internalSyncObject;
            }
        }

        public static ResourceManager Resources => GetLoader()._resources;
    }
}
