using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Client;

namespace SourceCode.Forms.AppFramework
{
	public class PageCultureSwitcher
	{
		internal List<string> Search { get; set; } = new List<string>
		{
			"resourcejson.ashx",
			"jsonresources.axd"
		};

		internal string CultureQueryParameter { get; set; } = "culture";

		internal Action<CultureInfoEx> SetCulture = (culture) =>
		{
			System.Globalization.CultureInfo.CurrentUICulture = culture;
		};

		/// <summary>
		/// Switches the culture before localized labels are loaded.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="item">The item.</param>
		public void SwitchCulture(Page page, ITranslatable item)
		{
			// System items follow the system translation switch; user items need both the user
			// switch and the item's own permission. When translation is off, the page is forced to
			// English.
			if (item.IsSystem
				? !Features.SystemTranslationEnabled()
				: (!Features.UserTranslationEnabled() || !item.AllowTranslations))
			{
				SwitchCulture(page);
			}
		}

		/// <summary>
		/// Switches the culture.
		/// </summary>
		/// <param name="page">The page.</param>
		internal void SwitchCulture(Page page)
		{
			// The UI culture and the resource script links are both set, so server labels and
			// client resources agree on en-US.
			SetCulture(CultureInfoEx.CreateWithSpecificCulture("en-US"));
			ChangeAllResourcesToCulture(page, "en-US");
		}

		/// <summary>
		/// Scans the header of the page for script resources and sets their culture.
		/// </summary>
		/// <param name="page">The current page.</param>
		/// <param name="language">The language.</param>
		internal void ChangeAllResourcesToCulture(Page page, string language)
		{
			foreach (var control in page.Header.Controls)
			{
				var htmlControl = control as HtmlGenericControl;

				if (htmlControl == null ||
					!htmlControl.TagName.Equals("script", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				string scriptSource = htmlControl.Attributes["src"];

				if (!string.IsNullOrEmpty(scriptSource))
				{
					string loweredScriptSource = scriptSource.ToLowerInvariant();

					// Only sources containing the listed handler names are rewritten; the
					// lower-cased copy makes the match case-insensitive.
					if (Search.Any(x => loweredScriptSource.Contains(x)))
					{
						var updatedScriptSource = ReplaceOrAddCulture(scriptSource, language);
						htmlControl.Attributes["src"] = updatedScriptSource;
					}
				}
			}
		}

		/// <summary>
		/// Ensures the culture is set in the querystring of the url.
		/// </summary>
		/// <param name="url">The url.</param>
		/// <param name="language">The language.</param>
		/// <returns>String.</returns>
		internal string ReplaceOrAddCulture(string url, string language)
		{
			// Relative URLs need a base for UriBuilder; the base is removed again afterwards, e.g.
			// "/r/resourcejson.ashx?a=1" becomes "/r/resourcejson.ashx?a=1&culture=en-US".
			const string BASE_URL = "http://dummybase";
			UriBuilder uri = null;
			if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
			{
				uri = new UriBuilder(url);
			}
			else
			{
				uri = new UriBuilder(BASE_URL + url);
			}

			var queryString = HttpUtility.ParseQueryString(uri.Query);
			// Set replaces an existing culture value rather than adding a second one.
			queryString.Set(CultureQueryParameter, language);
			uri.Query = queryString.ToString();

			return uri.Uri.ToString().Replace(BASE_URL, string.Empty);
		}
	}
}
