using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Administration
{
    public class ContentService
    {
				#region Internal Members

				private SPWebService _contextService = SPWebService.ContentService;

				#endregion

				#region Internal Properties

				/// <summary>
				/// Gets the SP web applications.
				/// </summary>
				/// <value>The SP web applications.</value>
				public Collection<SPWebApplication> SPWebApplications
				{
					get
					{
						Collection<SPWebApplication> spWebApps = new Collection<SPWebApplication>();
						foreach (var webApp in _contextService.WebApplications)
							spWebApps.Add(webApp);

						return spWebApps;
					}
				}

				#endregion

				#region Public Methods

				/// <summary>
				/// Adds a feature to all site collection. This method will fail silently if the feature is already added or the login has no admin rights to the site
				/// </summary>
				/// <param name="featureId">The feature id.</param>
				public void AddFeatureToAllSiteCollection(Guid featureId, Logger logger)
				{
					// The previous CatchAccessDeniedException setting is saved so it can be
					// restored after the loop. It is not restored if an exception escapes the
					// loop.
					bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
					SPSecurity.CatchAccessDeniedException = false;
					foreach (SPSite spWeb in GetSiteCollections())
					using (spWeb)
					{
						try
						{
							// A feature already active on the site is skipped, and per-site
							// failures are logged so the loop continues.
							if (spWeb.Features[featureId] == null)
								spWeb.Features.Add(featureId, true);
						}
						catch (UnauthorizedAccessException ex)
						{
							logger.LogError(LogSourceTypes.K2SharePointAdministration,
															  "Unable to add the CALRELIO Settings feature to the following site collecton: " + spWeb.Url +
															  Environment.NewLine + Environment.NewLine + "Error details: " + ex.Message);
						}
						catch (Exception ex)
						{
							logger.LogError(LogSourceTypes.K2SharePointAdministration,
														  "Unable to add the CALRELIO Settings feature to the following site collecton: " + spWeb.Url +
														  Environment.NewLine + Environment.NewLine + "Error details: " + ex.Message);
						}
					}
					SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
				}

		/// <summary>
		///     Disables all CALRELIO features for the complete site collection.
		/// </summary>
		public void DeactivateAllK2FeaturesOnAllSiteCollections()
		{
			// Site-scoped activations are removed first, and only then the farm definitions, so no
			// definition is removed while a site still has it active.
			foreach (SPSite site in GetSiteCollections())
			using (site) {
				// site scoped features
				RemoveFeature(site, new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C")); // CALRELIO Settings Feature
				RemoveFeature(site, new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA")); // CALRELIO Site Columns
				RemoveFeature(site, new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28")); //CALRELIO Site Columns Initialization with
				RemoveFeature(site,
									new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141")); //CALRELIO for SharePoint Integration with 
				RemoveFeature(site,
									new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142")); //CALRELIO for SharePoint Integration with 
				RemoveFeature(site,
									new Guid("7F7AEED4-C6C8-461F-8000-D3651C3F1146")); //CALRELIO for SharePoint Integration with 
				RemoveFeature(site, new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD")); // BDC Metadata Server Settings
			}

			// farm level features
			RemoveFeatureFromFarm(new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C")); // CALRELIO Settings Feature
			RemoveFeatureFromFarm(new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA")); // CALRELIO Site Columns
			RemoveFeatureFromFarm(new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28")); // CALRELIO Site Columns 
			RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141")); //CALRELIO for SharePoint Integration with 
			RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142")); //CALRELIO for SharePoint Integration with 
			RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461F-8000-D3651C3F1146")); //CALRELIO for SharePoint Integration with 
			RemoveFeatureFromFarm(new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD")); // BDC Metadata Server Settings
		}

		/// <summary>
		///     Deactivates the CALRELIO legacy features on all site collections and the farm.
		/// </summary>
		public void DeactivateK2LegacyFeatures()
		{
			foreach (SPSite site in GetSiteCollections())
			using (site) {
				RemoveFeature(site, new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C")); //CALRELIO Settings Feature
				RemoveFeature(site, new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA")); //CALRELIO Site Columns
			}

			// farm level features
			RemoveFeatureFromFarm(new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C")); // CALRELIO Settings Feature
			RemoveFeatureFromFarm(new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA")); // CALRELIO Site Columns
		}

		private static void RemoveFeature(SPSite site, Guid featureId)
		{
			// Only features that are active are removed; the true argument forces removal.
			if (site.Features[featureId] != null) {
				site.Features.Remove(featureId, true);
			}
		}

		private void RemoveFeatureFromFarm(Guid featureId)
		{
			if (SPFarm.Local.FeatureDefinitions[featureId] != null) {
				SPFarm.Local.FeatureDefinitions.Remove(featureId, true);
			}
		}

				/// <summary>
				/// Deactivates all deployed workflow integration features on all site collections.
				/// </summary>
				public void DeactivateAllDeployedWorkflowIntegrationFeatures()
				{
					foreach (SPSite site in GetSiteCollections())
					using (site)
					{
						Sites sites = new Sites(site);
						sites.DeactivateAllWorkflowIntegrationFeatures();
					}
				}

			public void RemoveAllEventReceivers()
			{
				using (K2SPContext spContext = new K2SPContext())
				{

					foreach (SPSite site in GetSiteCollections())
					using (site)
					{
						// Each list is handled with its own events integration object, and the
						// shared context is pointed at the current site and web before each list.
						foreach (SPWeb web in site.AllWebs)
						using (web)
						{
							foreach (SPList list in web.Lists)
							{
								spContext.Site = site;
								spContext.Web = web;
								using (EventsIntegration eventsIntegration = new EventsIntegration(spContext))
								{
									eventsIntegration.RemoveAllK2EventsFromList(list.ID);
								}
							}
						}
					}
				}
			}
			#endregion

			#region Private Methods

			/// <summary>
			/// Every site collection of every content web application is collected. The returned
			/// SPSite objects are not disposed here.
			/// </summary>
			public SPSite[] GetSiteCollections()
			{
				List<SPSite> siteCollections = new List<SPSite>();

				foreach (SPWebApplication webApp in _contextService.WebApplications)
				{
					//find all site collections
					if (webApp.Sites != null)
					{
						foreach (SPSite site in webApp.Sites)
						{
							siteCollections.Add(site);
						}
					}
				}
				return siteCollections.ToArray();
			}
			#endregion

    }
}
