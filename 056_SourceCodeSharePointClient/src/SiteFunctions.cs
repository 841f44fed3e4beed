using System;
using System.Web.Services.Protocols;
using SourceCode.SharePoint15.Client.AdminService;

namespace SourceCode.SharePoint.Client
{
	/// <summary>
	/// Helpers for creating and deleting sites.
	/// </summary>
	public class SiteFunctions
	{
		Context _context = null;

		#region  Properties

		public Context Context
		{
			get { return _context; }
		}
		#endregion

		public SiteFunctions(Context context)
		{
			_context = context;
		}
		public SiteFunctions()
		{ }

		/// <summary>
		/// CreateSite - Creates a new SharePoint site at the given Url.
		/// </summary>
		/// <param name="url">Url to create the site at</param>
		/// <param name="title">Title of new site</param>
		/// <param name="description">Description of new site</param>
		/// <param name="lcid">Language of new site</param>
		/// <param name="webTemplateIdOrName">Id or Name of the template for new site</param>
		/// <param name="ownerLogin">Site Owner's login name</param>
		/// <param name="ownerName">Site owner's display name</param>
		/// <param name="ownerEmail">Site owner's email address</param>
		/// <param name="portalUrl">Url to root of portal site</param>
		/// <param name="portalName">Name of the portal</param>
		public void CreateSite(string url, string title, string description, int lcid, string webTemplateIdOrName, string ownerLogin,
					string ownerName, string ownerEmail, string portalUrl, string portalName)
		{
			WebFunctions webs = new WebFunctions(_context);

			SourceCode.SharePoint15.Client.AdminService.Admin WS = new SourceCode.SharePoint15.Client.AdminService.Admin();
			ServiceFunctions.CreateWSClient(WS, Context, Resources.AdminWebService);
			// The template is looked up before the service call, and its Name is what the service
			// receives, so an Id given here is turned into the matching name.
			Microsoft.SharePoint.Client.WebTemplate template = webs.GetWebTemplate(webTemplateIdOrName);

			try
			{
				WS.CreateSite(url, title, description, lcid, template.Name, ownerLogin, ownerName, ownerEmail,
					portalUrl, portalName);
			}
			catch (SoapException s)
			{
				// Only the first detail element's text is kept, so the fault code and stack trace
				// are lost to callers.
				throw new System.Exception(s.Detail.FirstChild.InnerText);
			}
			catch (Exception e)
			{
				// Rethrowing with just the message drops the original type, stack and inner
				// exception.
				throw new Exception(e.Message);
			}
		}
		/// <summary>
		/// Deletes the site at the given url.
		/// </summary>
		/// <param name="url"></param>
		public void DeleteSite(string url)
		{
			SourceCode.SharePoint15.Client.AdminService.Admin WS = new SourceCode.SharePoint15.Client.AdminService.Admin();
			// The admin service client is set up from the same context as site creation, so a
			// SiteFunctions built with the parameterless constructor has no context to use.
			ServiceFunctions.CreateWSClient(WS, Context, Resources.AdminWebService);

			WS.DeleteSite(url);
		}

		public void LoadSite()
		{

			// Only these site properties are requested; reading any other property after this call
			// needs its own Load.
			_context.ClientContext.Load(_context.ClientContext.Site, s => s.AllowDesigner,
																	s => s.Features,
																	s => s.Id,
																	s => s.RootWeb,
																	s => s.Url);
			// The single round trip happens here; nothing loaded above is filled in until it
			// returns.
			_context.ClientContext.ExecuteQuery();
		}
	}
}
