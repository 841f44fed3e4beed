using System;
using System.Web;
using System.Net.Sockets;

namespace SourceCode.SharePoint.Client
{
	/// <summary>
	/// Helper methods for SharePoint Urls
	/// </summary>
	public class UrlFunctions
	{
		/// <summary>
		/// Ensures the URL is properly escaped for use in the Client Object Model methods.
		/// </summary>
		/// <param name="urlToEncode"></param>
		/// <returns></returns>
		public static string EscapeUrl(string urlToEncode)
		{
			// Null and empty input are returned unchanged, so callers may pass either without a
			// check.
			if (!(string.IsNullOrEmpty(urlToEncode)))
			{
				// Strings that are already well formed are left alone, which keeps already-escaped
				// text from being escaped a second time.
				if (!Uri.IsWellFormedUriString(urlToEncode, UriKind.RelativeOrAbsolute))
				{
					return Uri.EscapeUriString(urlToEncode);
				}
			}

			return urlToEncode;
		}
		
		/// <summary>
		/// Removes trailing sub site paths.
		/// </summary>
		/// <param name="context">SharePoint SmartObject Context</param>
		/// <returns>Site root Url</returns>
		public static string RemoveSubSite(Context context)
		{
			string webUrl = UrlFunctions.EscapeUrl(UrlFunctions.GetFormattedUrl(((Microsoft.SharePoint.Client.ClientRuntimeContext)context.ClientContext).Url, false));

			// Front slash kept and trailing slash dropped so the suffix lines up with the address,
			// which also has no trailing slash.
			string webServerRelative = UrlFunctions.EscapeUrl(GetFormattedRelativeUrl(context.ClientContext.Web.ServerRelativeUrl, true, false));

			// The empty check matters because every string ends with an empty string; a root web's
			// relative path of "/" becomes empty after the slash is stripped.
			if (webUrl.EndsWith(webServerRelative, StringComparison.OrdinalIgnoreCase) &&
					!String.IsNullOrEmpty(webServerRelative))
				webUrl = webUrl.Substring(0, webUrl.Length - webServerRelative.Length).ToLower();

			return webUrl;
		}
        
		/// <summary>
		/// Ensures the url has a trailing slash, or does not have a trailing slash
		/// </summary>
		/// <param name="originalUrl">Url to be tested</param>
		/// <param name="includeTrailingSlash">True if url should contain trailing slash, false not to have a trailing slash</param>
		/// <returns></returns>
		public static string GetFormattedUrl(string originalUrl, bool includeTrailingSlash)
		{
			string formatted = originalUrl;
			// Only one trailing slash is added or removed; "a//" with false becomes "a/".
			if (originalUrl.EndsWith("/"))
			{
				if (!includeTrailingSlash)
					formatted = originalUrl.Substring(0, originalUrl.Length - 1);
			}
			else
			{
				if (includeTrailingSlash)
					formatted = formatted + "/";
			}
			return formatted;
		}

		/// <summary>
		/// Ensures that the relativeUrl has a front slash, or does not have a front slash
		/// </summary>
		/// <param name="relativeUrl">Relative Url to be tested</param>
		/// <param name="includeFrontSlash">True if url should contain a front slash, false not to have a front slash</param>
		/// <returns></returns>
		public static string GetFormattedRelativeUrl(string relativeUrl, bool includeFrontSlash)
		{
			string formatted = relativeUrl;
			// Only one leading slash is removed, so "//x" becomes "/x".
			if (formatted.StartsWith("/"))
			{
				if (!includeFrontSlash)
					formatted = relativeUrl.Substring(1, relativeUrl.Length - 1);
			}
			else
			{
				if (includeFrontSlash)
					formatted = "/" + formatted;
			}
			return formatted;
		}

		/// <summary>
		/// Ensures that the relativeUrl has a front and trailing slash, or does not either
		/// </summary>
		/// <param name="relativeUrl"></param>
		/// <param name="includeFrontSlash"></param>
		/// <param name="includeTrailingSlash"></param>
		/// <returns></returns>
		public static string GetFormattedRelativeUrl(string relativeUrl, bool includeFrontSlash, bool includeTrailingSlash)
		{
			string formatted = relativeUrl;
			if (formatted.StartsWith("/"))
			{
				if (!includeFrontSlash)
					formatted = relativeUrl.Substring(1, relativeUrl.Length - 1);
			}
			else
			{
				if (includeFrontSlash)
					formatted = "/" + formatted;
			}

			// The trailing check runs on the result of the front step, so "/" with both flags
			// false becomes empty.
			if (formatted.EndsWith("/"))
			{
				if (!includeTrailingSlash)
					formatted = formatted.Substring(0, formatted.Length - 1);
			}
			else
			{
				if (includeTrailingSlash)
					formatted = formatted + "/";
			}
			return formatted;
		}

		/// <summary>
		/// Combines two or more relative urls with the proper format
		/// </summary>
		/// <param name="parts">Relative Url strings to combine</param>
		/// <returns></returns>
		public static string CombineRelativeUrl(params string[] parts)
		{
			string returnString = string.Empty;
			foreach (string s in parts)
			{
				// Each part gains a leading slash, so ("a", "/b") gives "/a/b"; a part that ends
				// in a slash still yields a double slash, and no parts gives an empty string.
				returnString = returnString + GetFormattedRelativeUrl(s, true);
			}
			return returnString;
		}
	}
}
