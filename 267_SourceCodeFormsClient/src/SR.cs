/*
 * Looks up localized strings and objects by key from the ".Resources" resource set of this
 * assembly. All lookups go through one shared ResourceManager, which is created under a lock on
 * first use. The constants are the resource keys that callers pass in. The formatting overload
 * turns each argument into text, caps it at 1024 characters and replaces nulls with "null" before
 * filling the resource's format string.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SourceCode.Forms.Client
{
	internal class SR
	{
		internal const string ErrorArgumentNull = "ErrorArgumentNull";
		internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";
		internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";
		internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";
		internal const string ErrorObjectDisposed = "ErrorObjectDisposed";
		internal const string ErrorObsoleteMember = "ErrorObsoleteMember";
		internal const string ErrorConnectionNotInitialized = "ErrorConnectionNotInitialized";
		internal const string ErrorConnectionNotAuthenticated = "ErrorConnectionNotAuthenticated";
		internal const string ErrorConnectionNotConnected = "ErrorConnectionNotConnected";
		internal const string ErrorInvalidConnectionString = "ErrorInvalidConnectionString";
		internal const string ErrorInvalidHostName = "ErrorInvalidHostName";
		internal const string ErrorInvalidFormName = "ErrorInvalidFormName";
		internal const string ErrorInvalidPassword = "ErrorInvalidPassword";
		internal const string ErrorInvalidSettingName = "ErrorInvalidSettingName";
		internal const string ErrorInvalidSecurityLabel = "ErrorInvalidSecurityLabel";
		internal const string ErrorInvalidStateName = "ErrorInvalidStateName";
		internal const string ErrorInvalidVersionNumber = "ErrorInvalidVersionNumber";
		internal const string ErrorInvalidViewName = "ErrorInvalidViewName";
		internal const string ErrorInvalidUserName = "ErrorInvalidUserName";
		internal const string ErrorBooleanExpressionExpected = "ErrorBooleanExpressionExpected";
		internal const string ErrorNumberExpressionExpected = "ErrorNumberExpressionExpected";
		internal const string ErrorSameExpressionTypeExpected = "ErrorSameExpressionTypeExpected";
		internal const string ErrorTextExpressionExpected = "ErrorTextExpressionExpected";
		internal const string ErrorWrongExpressionType = "ErrorWrongExpressionType";
		internal const string ErrorWrongNumberOfOperands = "ErrorWrongNumberOfOperands";
		internal const string ErrorControlTypeNotFound = "ErrorControlTypeNotFound";
		internal const string ErrorLinkedControlCouldNotBeFoundInContainer = "ErrorLinkedControlCouldNotBeFoundInContainer";
		internal const string ErrorCacheNotInitialized = "ErrorCacheNotInitialized";

		static SR _loader;
		ResourceManager _resources;
		static object _internalSyncObject;

		internal SR()
		{
			// The base name is the namespace plus ".Resources", so the embedded resource must keep
			// that name for any lookup to succeed.
			_resources = new ResourceManager(GetType().Namespace + ".Resources", GetType().Assembly);
		}

		/// <summary>
		/// Double-checked creation: the unlocked test skips the lock once the loader exists. The
		/// second test inside the lock stops two threads that both saw null from building two
		/// instances.
		/// </summary>
		private static SR GetLoader()
		{
			if (_loader == null)
			{
				lock (InternalSyncObject)
				{
					if (_loader == null)
						_loader = new SR();
				}
			}

			return _loader;
		}

		public static object GetObject(string name)
		{
			var loader = GetLoader();

			if (loader == null)
				return null;

			return loader._resources.GetObject(name, Culture);
		}

		public static string GetString(string name)
		{
			var loader = GetLoader();

			if (loader == null)
				return null;

			return loader._resources.GetString(name, Culture);
		}

		public static string GetString(string name, params object[] arguments)
		{
			var loader = GetLoader();

			if (loader == null)
				return null;

			string format = loader._resources.GetString(name, Culture);

			// With no arguments the raw format is returned without formatting, so any braces in it
			// stay as written.
			if (arguments == null || arguments.Length == 0)
				return format;

			var formatted = new object[arguments.Length];

			for (int i = 0; i < arguments.Length; i++)
			{
				string value = null;

				if (arguments[i] != null)
				{
					value = arguments[i].ToString();

					// Caps long values at 1024 characters: a 2000-character value becomes its
					// first 1021 characters plus "...", which is exactly 1024.
					if (value != null && value.Length > 1024)
						value = value.Substring(0, 1021) + "...";
				}

				if (value == null)
					value = "null";

				formatted[i] = value;
			}

			// The current culture governs number and date formatting here, while the resource
			// lookup itself uses Culture.
			return string.Format(CultureInfo.CurrentCulture, format, formatted);
		}

		/// <summary>
		/// A null culture makes ResourceManager use the current UI culture of the calling thread.
		/// </summary>
		private static CultureInfo Culture
		{
			get { return null; }
		}

		private static object InternalSyncObject
		{
			get
			{
				if (_internalSyncObject == null)
				{
					var syncObject = new object();
					// CompareExchange stores the new object only if the field is still null.
					// Racing threads therefore all lock the same object, and the objects made by
					// the losers are discarded.
					Interlocked.CompareExchange(ref _internalSyncObject, syncObject, null);
				}

				return _internalSyncObject;
			}
		}

		public static ResourceManager Resources
		{
			get { return GetLoader()._resources; }
		}
	}
}
