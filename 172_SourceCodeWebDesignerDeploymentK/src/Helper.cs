/*
 * Static helpers for deployment that share no state. One resolves a reference through a component
 * controller into a typed object and raises a formatted exception when nothing comes back. One
 * maps SmartObject parameter type names to Authoring type names. One tests whether a string
 * contains a square-bracketed token.
 */
using System;
using System.Text.RegularExpressions;
using SourceCode.WebDesigner.Deployment.K2Process.Properties;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;

namespace SourceCode.WebDesigner.Deployment.K2Process
{
	public class Helper
	{
		public static T ResolveReference<T>(ComponentController controller, string reference) where T : class
		{
			try
			{
				T test = controller.ResolveReference<T>(reference);

				if (test == null)
				{
					throw new Exception(string.Format(Resource.resolve_reference_failure, reference, Resource.resolve_reference_not_found));
				}

				return test;
			}
			catch (Exception ex)
			{
				// Every failure ends here with the same message, including the not-found exception
				// thrown above. The new exception carries the caught exception's InnerException,
				// not the caught exception itself.
				throw new Exception(string.Format(Resource.resolve_reference_failure, reference, Resource.resolve_reference_not_found), ex.InnerException);
			}
		}

		// Map SmartObject method parameter's type for Authoring to use
		public static string ReturnAuthoringType(string type)
		{
			// Matching is case-insensitive, so "yesno" gives "Boolean". Any unlisted type, such as
			// "Memo", falls to the default and gives "String".
			switch (type.ToUpperInvariant())
			{
				case "NUMBER":
				{
					return "Double";
				}

				case "YESNO":
				{
					return "Boolean";
				}

				case "TEXT":
				{
					return "String";
				}

				case "DATETIME":
				{
					return "Date";
				}

				case "ACTIVITY":
				{
					return "Activity";
				}

				default:
				{
					return "String";
				}
			}
		}

		public static bool IsReferenceString(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			// Succeeds when any "[...]" pair appears anywhere in the value. For example, "Total
			// [Field1]" matches, and so does "a[]".
			Regex r = new Regex(".*?(\\[.*?\\])", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return r.Match(value).Success;
		}
	}
}
