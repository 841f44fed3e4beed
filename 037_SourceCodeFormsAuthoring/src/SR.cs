using System.Globalization;
using System.Resources;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Stores all the resource intrinsics for the assembly.
	/// </summary>
	internal class SR
	{

		private static SR Loader;

		private ResourceManager _resources;

		private static object _internalSyncObject;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal SR()
		{
			this._resources = new global::System.Resources.ResourceManager(GetType().Namespace + ".Properties.Resources", GetType().Assembly);
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private static SR GetLoader()
		{
			// Double-checked locking keeps concurrent first callers from each building their own
			// ResourceManager.
			if (Loader == null)
			{
				lock (InternalSyncObject)
				{
					if (Loader == null)
					{
						Loader = new SR();
					}
				}
			}

			return Loader;
		}

		public static object GetObject(string name)
		{
			SR sys = GetLoader();
			if ((sys == null))
				return null;
			// Culture is always null, so lookups fall back to the current thread's UI culture.
			return sys._resources.GetObject(name, Culture);
		}

		public static string GetString(string name)
		{
			SR sys = GetLoader();
			if ((sys == null))
				return null;
			return sys._resources.GetString(name, Culture);
		}

		public static string GetString(string name, params object[] arguments)
		{
			SR sys = GetLoader();
			if ((sys == null))
				return null;
			string res = sys._resources.GetString(name, Culture);
			// Each argument is converted to a string, and null becomes the text "null" before
			// formatting.
			if (((arguments != null)
						&& (arguments.Length > 0)))
			{
				object[] formattedArguments = new object[arguments.Length];

				for (int i = 0; (i < arguments.Length); i++)
				{
					string arg = null;
					if ((arguments[i] != null))
					{
						arg = arguments[i].ToString();
						// Arguments longer than 1024 characters are cut to 1021 characters plus
						// "...", which makes exactly 1024.
						if (((arg != null)
									&& (arg.Length > 1024)))
						{
							// this is a somewhat arbitrary limitation on the number of characters that we 
							// can accept as a formattable parameter, which is focused primarily on preventing
							// arbitrary and potentially exploitable lengths of string parameters from causing
							// unexpected problems.
							arg = (arg.Substring(0, 1021) + "...");
						}
					}

					if ((arg == null))
						arg = "null";
					formattedArguments[i] = arg;
				}
				// String.Format throws if the resource is missing, which yields a null format, or
				// if the resource has more placeholders than arguments supplied.
				return string.Format(CultureInfo.CurrentCulture, res, formattedArguments);
			}
			return res;
		}

		/// <summary>
		/// Overrides the current thread's CurrentUICulture property for all resource lookups using
		/// this strongly typed resource class.
		/// </summary>
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1811:AvoidUncalledPrivateCode")]
		private static CultureInfo Culture
		{
			get
			{
				// Returning null tells ResourceManager to use CurrentUICulture for every lookup.
				return null;
			}
		}

		private static object InternalSyncObject
		{
			get
			{
				if ((_internalSyncObject == null))
				{
					object o = new object();
					// CompareExchange installs only the first object created, so every thread gets
					// the same lock object.
					System.Threading.Interlocked.CompareExchange(ref _internalSyncObject, o, null);
				}
				return _internalSyncObject;
			}
		}

		/// <summary>
		/// Gets the resource manager used for all resource lookups.
		/// </summary>
		public static ResourceManager Resources
		{
			get
			{
				// Unlike GetString, this does no null check on the loader.
				return GetLoader()._resources;
			}
		}

		internal const string ErrorArgumentEmpty = "ErrorArgumentEmpty";

		internal const string ErrorArgumentNull = "ErrorArgumentNull";

		internal const string ErrorArgumentNullOrEmpty = "ErrorArgumentNullOrEmpty";

		internal const string ErrorArgumentInvalid = "ErrorArgumentInvalid";

		internal const string ErrorArgumentOutOfRange = "ErrorArgumentOutOfRange";

		internal const string ErrorObjectDisposed = "ErrorObjectDisposed";

		/// <summary>
		/// Looks up a localized string similar to An item with Key &quot;{0}&quot; wasn&apos;t found..
		/// </summary>
		internal const string ErrorKeyNotFound = "ErrorKeyNotFound";

		/// <summary>
		/// Looks up a localized string similar to An item with Key &quot;{0}&quot; already exists..
		/// </summary>
		internal const string ErrorKeyAlreadyExists = "ErrorKeyAlreadyExists";

		/// <summary>
		/// Looks up a localized string similar to Cannot change name {0}, a view with that name already exists..
		/// </summary>
		internal const string ErrorControlNameExists = "ErrorControlNameExists";

		/// <summary>
		/// Looks up a localized string similar to Section [{0}] already contains the ControlType &quot;{1}&quot;. You can&apos;t set the same ControlType property for multiple SourceCode Authoring Controls..
		/// </summary>
		internal const string ErrorSectionTypeExists = "ErrorSectionTypeExists";

		/// <summary>
		/// Looks up a localized string similar to View has null or empty Name..
		/// </summary>
		internal const string ValidationViewNameNullOrEmpty = "ValidationViewNameNullOrEmpty";

		/// <summary>
		/// Looks up a localized string similar to No object guid specified..
		/// </summary>
		internal const string ValidationViewObjectGuidNotSpecified = "ValidationViewObjectGuidNotSpecified";

		/// <summary>
		/// Looks up a localized string similar to The View doesn&apos;t contain any fields..
		/// </summary>
		internal const string ValidationViewHasNoFields = "ValidationViewHasNoFields";

		/// <summary>
		/// Looks up a localized string similar to The View contains no Controls..
		/// </summary>
		internal const string ValidationViewHasNoControls = "ValidationViewHasNoControls";

		/// <summary>
		/// Looks up a localized string similar to The expression should be boolean type..
		/// </summary>
		internal const string ErrorBooleanExpressionExpected = "ErrorBooleanExpressionExpected";

		/// <summary>
		/// Looks up a localized string similar to The expression should be number type..
		/// </summary>
		internal const string ErrorNumberExpressionExpected = "ErrorNumberExpressionExpected";

		/// <summary>
		/// Looks up a localized string similar to All operands should be same type..
		/// </summary>
		internal const string ErrorSameExpressionTypeExpected = "ErrorSameExpressionTypeExpected";

		/// <summary>
		/// Looks up a localized string similar to The expression should be text type..
		/// </summary>
		internal const string ErrorTextExpressionExpected = "ErrorTextExpressionExpected";

		/// <summary>
		/// Looks up a localized string similar to The expression should be same type..
		/// </summary>
		internal const string ErrorWrongExpressionType = "ErrorWrongExpressionType";

		/// <summary>
		/// Looks up a localized string similar to Wrong no. of operands..
		/// </summary>
		internal const string ErrorWrongNumberOfOperands = "ErrorWrongNumberOfOperands";

		/// <summary>
		/// Looks up a localized string similar to The function name refers an unknown function..
		/// </summary>
		internal const string ErrorFunctionNameInvalid = "ErrorFunctionNameInvalid";

		/// <summary>
		/// Looks up a localized string similar to Controls can be accessed only after it is added to the view..
		/// </summary>
		internal const string ErrorBaseControlObjectNotAddedToContainer = "ErrorBaseControlObjectNotAddedToContainer";

		/// <summary>
		/// Looks up a localized string similar to ViewInstanceGuid and SubFormGuid cannot both be non-empty values..
		/// </summary>
		internal const string ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty = "ErrorViewInstanceGuidAndSubFormGuidCannotBothBeNonEmpty";

		/// <summary>
		/// Looks up a localized string similar to Linked control could not be found in container..
		/// </summary>
		internal const string ErrorLinkedControlCouldNotBeFoundInContainer = "ErrorLinkedControlCouldNotBeFoundInContainer";
	}
}
