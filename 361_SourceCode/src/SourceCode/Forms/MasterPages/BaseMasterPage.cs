#region Using Directives

using SourceCode.Forms.AppFramework;
using System;
using System.Configuration;
using System.Threading;
using System.Web;
using System.Web.UI;

#endregion Using Directives

namespace SourceCode.Forms.MasterPages
{
	public class BaseMasterPage : MasterPage
	{
		#region Local Variables

		/// <summary>
		/// Read once per instance from the "Style" app setting; a value without a theme bundle
		/// entry is replaced by Platinum when resources are registered.
		/// </summary>
		private string _style = ConfigurationManager.AppSettings["Style"];

		#endregion Local Variables

		public BaseMasterPage() : base()
		{
		}

		#region Public Properties

		public string Style
		{
			get { return _style; }
			set { _style = value; }
		}

		public static bool UseBundledFiles
		{
			get { return BasePage.UseBundledFiles; }
		}

		#endregion Public Properties

		protected override void OnInit(EventArgs e)
		{
			string url = Page.Request.Url.OriginalString.ToLowerInvariant();

			// Defaulting all static resource requests to Platinum for now as this is the theme that is mostly in use if not by all
			EnsureClientResources(Page, Style);

			// Theme bundles are registered before the base init runs.
			base.OnInit(e);
		}

		/// <summary>
		/// Registers one CSS bundle per entry in the theme's bundle list, named by index. A
		/// Platinum theme with 3 entries registers "~/Bundles/Css/PlatinumStyleBundle0" to
		/// "...Bundle2". If Platinum itself has no entry, nothing is registered.
		/// </summary>
		public static void EnsureClientResources(Page page, string style)
		{
			// Ensure we have a style dependency - default to Platinum if not found
			if(!BundlingUtility.DesignThemeBundles.ContainsKey(style))
				style = "Platinum";

			// Ensure bundles are referenced
			if(BundlingUtility.DesignThemeBundles.ContainsKey(style))
			{
				for(int idx = 0; idx < BundlingUtility.DesignThemeBundles[style].Count; idx++)
				{
					var bundlePath = "~/Bundles/Css/" + style + "StyleBundle" + idx.ToString();

					RegisterCssBundle(page, bundlePath);
				}
			}
		}

		public Control BaseFindControl(string id)
		{
			return base.FindControl(id);
		}

		/// <summary>
		/// Searches this master first, then each enclosing master in turn, so controls declared in
		/// outer masters can be found.
		/// </summary>
		public override Control FindControl(string id)
		{
			return FindMyControl(id, this);
		}

		/// <summary>
		/// Gives "rtl" or "ltr" from the current thread's UI culture.
		/// </summary>
		public string HtmlDirectionality()
		{
			return (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft ? "rtl" : "ltr");
		}

		/// <summary>
		/// Find a control
		/// </summary>
		private Control FindMyControl(string id, BaseMasterPage master)
		{
			if(master == null)
			{
				return null;
			}
			Control result = master.BaseFindControl(id);
			if(result == null)
			{
				// Every enclosing master must derive from BaseMasterPage or this cast throws; a
				// null master ends the search with null.
				return FindMyControl(id, (BaseMasterPage)master.Master);
			}
			else
			{
				return result;
			}
		}

		/// <summary>
		/// Registers the specified minified CSS bundle
		/// </summary>
		protected static void RegisterCssBundle(Page page, string path)
		{
			BasePage.RegisterCssBundle(page, path);
		}

		/// <summary>
		/// Registers the specified minified JS bundle
		/// </summary>
		protected static void RegisterJsBundle(Page page, string path)
		{
			BasePage.RegisterJSBundle(page, path);
		}
	}
}
