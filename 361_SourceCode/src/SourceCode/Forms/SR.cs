/*
 * Lazily creates one shared resource wrapper and uses it to look up resource objects and strings
 * by name, optionally formatting strings with arguments. GetLoader builds the instance under a
 * lock and checks for null a second time inside it, so concurrent first callers create only one
 * instance. The ResourceManager reads the resources named by the class's namespace plus
 * .Properties.Resources, from the same assembly.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SourceCode.Forms
{
	/// <summary>
	/// Resource Manager Wrapper Class
	/// </summary>
	internal class SR
	{
        /// <summary>
        /// Each constant equals the resource key it names, so it can be passed straight to
        /// GetString.
        /// </summary>
        internal const string ErrorArgumentNull = "ErrorArgumentNull";
        internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
        internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";
        internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";

        internal const string ErrorObjectDisposed = "ErrorObjectDisposed";

        internal const string ErrorAttributeNotSupported = "ErrorAttributeNotSupported";
        internal const string ErrorElementNotSupported = "ErrorElementNotSupported";
        internal const string ErrorPropertyNotSupported = "ErrorPropertyNotSupported";

		private static SR _loader;
		private ResourceManager _resources;
		private static object _internalSyncObject;

		internal SR()
		{
			_resources = new ResourceManager(GetType().Namespace + ".Properties.Resources", GetType().Assembly);
		}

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

		/// <summary>
		/// Getes the full object from the resource dictionary
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static object GetObject(string name)
		{
			SR sr = GetLoader();
			if (sr == null)
			{
				return null;
			}
			return sr._resources.GetObject(name, Culture);
		}

		/// <summary>
		/// Convenience function to retrieve a specified resource.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string GetString(string name)
		{
			SR sr = GetLoader();
			if (sr == null)
			{
				return null;
			}
			return sr._resources.GetString(name, Culture);
		}

		/// <summary>
		/// Returns an object entry from the resource file.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="arguments"></param>
		/// <returns></returns>
		public static string GetString(string name, params object[] arguments)
		{
			SR sr = GetLoader();
			if (sr == null)
			{
				return null;
			}
			// Before formatting, each argument is converted to text. A null argument becomes
			// "null", and text longer than 1024 characters is cut to 1021 characters plus "...",
			// so a 2000-character argument becomes 1024 characters.
			string @string = sr._resources.GetString(name, Culture);
			if (arguments == null || arguments.Length == 0)
			{
				return @string;
			}
			object[] array = new object[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				string text = null;
				if (arguments[i] != null)
				{
					text = arguments[i].ToString();
					if (text != null && text.Length > 1024)
					{
						text = text.Substring(0, 1021) + "...";
					}
				}
				if (text == null)
				{
					text = "null";
				}
				array[i] = text;
			}
			// The placeholders are filled using the current culture, while the lookup itself uses
			// the Culture property.
			return string.Format(CultureInfo.CurrentCulture, @string, array);
		}

		private static CultureInfo Culture
		{
			// A null culture makes ResourceManager use the current thread's UI culture for each
			// lookup.
			get { return null; }
		}

		private static object InternalSyncObject
		{
			get
			{
				if (_internalSyncObject == null)
				{
					object value = new object();
					// CompareExchange stores the new object only if none is set yet, so racing
					// threads all end up locking the same object.
					Interlocked.CompareExchange(ref _internalSyncObject, value, null);
				}
				return _internalSyncObject;
			}
		}

		/// <summary>
		/// The ResourceManager instance used for this class.
		/// </summary>
		public static ResourceManager Resources
		{
			// Exposes the shared ResourceManager and creates the loader on first use.
			get { return GetLoader()._resources; }
		}
	}
}
