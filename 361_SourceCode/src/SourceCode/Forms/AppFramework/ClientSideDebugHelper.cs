/*
 * Emits a one-time client script block that declares the JavaScript globals _debug and
 * _debuggingTypes for a page. The level comes from the _debug query string, else the DebugLevel
 * app setting, and is turned into the DebuggingTypes enum's numeric value. The type list is built
 * once from the enum names and cached.
 */
namespace SourceCode.Forms.AppFramework
{
	using System;
	using System.Configuration;
	using System.Text;
	using System.Web.UI;

	/// <summary>
	/// Client Side Debug Helper for writing to the console.
	/// </summary>
	public static class ClientSideDebugHelper
	{
		private static string _debuggingTypes;

		#region Methods
		public static void EnableDisableDebugging(Page form)
		{
			var appDebugLevel = ConfigurationManager.AppSettings["DebugLevel"];

			var queryDebugLevel = form.Request.QueryString["_debug"];

			// A non-empty query string value overrides the configured level for this request.
			var levelToUse = !string.IsNullOrEmpty(queryDebugLevel) ? queryDebugLevel : appDebugLevel;

			// With no level at all, _debug gets the bare JavaScript literal null; otherwise the
			// translated value is single-quoted, so a level parsing to 2 gives '2'.
			if (string.IsNullOrEmpty(levelToUse))
				levelToUse = "null";
			else
				levelToUse = string.Format("'{0}'", TranslateDebugLevel(levelToUse));

			var cs = form.ClientScript;

			var csKey = "InitDebug";

			// The key check makes repeated calls on one page register the block only once.
			if (!cs.IsClientScriptBlockRegistered(csKey))
			{
 				var js = string.Format("var _debug={0};var _debuggingTypes = {1};", levelToUse, debuggingTypes);

				cs.RegisterClientScriptBlock(form.GetType(), csKey, js, true);
			}
		}

		internal static string TranslateDebugLevel(string level)
		{
			DebuggingTypes debuggingLevel = DebuggingTypes.Debug;
			// Parsing ignores case, and Enum.TryParse also accepts numeric strings.
			if (Enum.TryParse<DebuggingTypes>(level, true, out debuggingLevel))
			{
				return ((int)debuggingLevel).ToString();
			}

			return "null";
		}

		private static string ConvertEnumToJSArray(Type type)
		{
			var result = new StringBuilder();

			result.Append("[");

			var names = Enum.GetNames(type);

			foreach (var name in names)
			{
				// A length of 1 means only "[" has been written, so commas go only between names:
				// names A and B give ['a','b'].
				if (result.Length != 1)
					result.Append(",");

				result.AppendFormat("'{0}'", name.ToLowerInvariant());
			}

			result.Append("]");

			return result.ToString();
		}
		#endregion

		#region Properties

		private static string debuggingTypes
		{
			get
			{
				// Built on first use and kept in a static field shared by all requests.
				if (_debuggingTypes == null)
				{
					_debuggingTypes = ConvertEnumToJSArray(typeof(DebuggingTypes));
				}
				return _debuggingTypes;
			}
		}

		#endregion
	}
}
