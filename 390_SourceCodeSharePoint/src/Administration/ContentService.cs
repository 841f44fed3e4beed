/*
 * Runs farm-wide maintenance over every site collection of every web application in the local
 * content web service. It activates one feature everywhere, deactivates fixed sets of features and
 * then deletes their farm definitions, and hands each site to Sites or EventsIntegration for
 * workflow and event receiver cleanup. GetSiteCollections gathers the open SPSite objects that the
 * site loops walk. Every shown caller disposes each site after its pass, so the returned array
 * must not be reused once a loop ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using SourceCode.SharePoint.Utilities;

namespace SourceCode.SharePoint.Administration
{
    public class ContentService
    {
        /// <summary>
        /// Farm's content web service. Both SPWebApplications and GetSiteCollections enumerate its
        /// WebApplications, so every operation reaches all web applications it hosts.
        /// </summary>
        private SPWebService _contextService = SPWebService.ContentService;

        public Collection<SPWebApplication> SPWebApplications
        {
            get
            {
                // A new collection is built on each read, so callers can add to or remove from the
                // result without touching the service's own collection.
                var applications = new Collection<SPWebApplication>();

                foreach (var application in _contextService.WebApplications)
                {
                    applications.Add(application);
                }

                return applications;
            }
        }

        /// <summary>
        /// Activates featureId, with force, in each site collection where it is not already active.
        /// A failure on one site is logged and the loop moves on to the next.
        /// </summary>
        public void AddFeatureToAllSiteCollection(Guid featureId, Logger logger)
        {
            // Switching CatchAccessDeniedException off lets an access-denied error surface as an
            // UnauthorizedAccessException that the catch blocks can log, instead of SharePoint's
            // own access-denied handling. The old value is put back after the loop.
            var currentAccessDeniedSetting = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;

            foreach (SPSite site in this.GetSiteCollections())
            {
                try
                {
                    if (site.Features[featureId] == null)
                    {
                        site.Features.Add(featureId, true);
                    }
                }
                catch (UnauthorizedAccessException e)
                {
                    logger.LogError(LogSourceTypes.SPSystem, "Unable to add the CALRELIO Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + e.Message);
                }
                catch (Exception e)
                {
                    logger.LogError(LogSourceTypes.SPSystem, "Unable to add the CALRELIO Settings feature to the following site collecton: " + site.Url + Environment.NewLine + Environment.NewLine + "Error details: " + e.Message);
                }
                finally
                {
                    // Each SPSite from GetSiteCollections is open and is released here whether
                    // activation worked or not.
                    site.Dispose();
                }
            }

            SPSecurity.CatchAccessDeniedException = currentAccessDeniedSetting;
        }

        /// <summary>
        /// For each site collection, deactivates the seven listed features where they are active,
        /// then deletes the same seven feature definitions from the farm. All sites are processed
        /// before any definition is removed, so each site's activation is taken away while its
        /// definition still exists. The using block disposes each site after its pass.
        /// </summary>
        public void DeactivateAllK2FeaturesOnAllSiteCollections()
        {
            foreach (SPSite site in this.GetSiteCollections())
            using (site)
            {
                RemoveFeature(site, new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C"));
                RemoveFeature(site, new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA"));
                RemoveFeature(site, new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"));
                RemoveFeature(site, new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141"));
                RemoveFeature(site, new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142"));
                RemoveFeature(site, new Guid("7F7AEED4-C6C8-461F-8000-D3651C3F1146"));
                RemoveFeature(site, new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD"));
            }

            // And then remove the features from the Farm
            RemoveFeatureFromFarm(new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C"));
            RemoveFeatureFromFarm(new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA"));
            RemoveFeatureFromFarm(new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"));
            RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1141"));
            RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461f-8000-D3651C3F1142"));
            RemoveFeatureFromFarm(new Guid("7F7AEED4-C6C8-461F-8000-D3651C3F1146"));
            RemoveFeatureFromFarm(new Guid("E9BCCA5D-A4B5-4c54-BC7C-0A154AC5DDFD"));
        }

        /// <summary>
        /// Same two-phase pass as DeactivateAllK2FeaturesOnAllSiteCollections, limited to its first
        /// two feature ids.
        /// </summary>
        public void DeactivateK2LegacyFeatures()
        {
            foreach (SPSite site in this.GetSiteCollections())
            using (site)
            {
                RemoveFeature(site, new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C"));
                RemoveFeature(site, new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA"));
            }

            // Remove the feature from the Farm so that we can remove the dll's from the GAC
            RemoveFeatureFromFarm(new Guid("4CBCCF95-EB10-4c74-AF69-32419D4D0C7C"));
            RemoveFeatureFromFarm(new Guid("6A8D1313-1D91-40fe-B916-6710BECB92EA"));
        }

        /// <summary>
        /// Removes the feature with force only when the site reports it as active, so sites without
        /// it are skipped.
        /// </summary>
        private static void RemoveFeature(SPSite site, Guid featureId)
        {
            if (site.Features[featureId] != null)
            {
                site.Features.Remove(featureId, true);
            }
        }

        /// <summary>
        /// Deletes the farm-level feature definition, with force, only when the farm still has it,
        /// so repeated runs pass over definitions that are already gone.
        /// </summary>
        private void RemoveFeatureFromFarm(Guid featureId)
        {
            if (SPFarm.Local.FeatureDefinitions[featureId] != null)
            {
                SPFarm.Local.FeatureDefinitions.Remove(featureId, true);
            }
        }

        /// <summary>
        /// Wraps each site collection in Sites to deactivate its workflow integration features,
        /// then disposes the site.
        /// </summary>
        public void DeactivateAllDeployedWorkflowIntegrationFeatures()
        {
            SPSite[] allSiteCollections = this.GetSiteCollections();

            foreach (SPSite site in allSiteCollections)
            using (site)
            {
                Sites incomingSPSite = new Sites(site);
                incomingSPSite.DeactivateAllWorkflowIntegrationFeatures();
            }
        }

        /// <summary>
        /// Walks every list of every web of every site collection and has EventsIntegration strip
        /// its K2SPItemEvent_ receivers and integration items. One K2SPContext serves the whole
        /// walk. Its Site and Web are reset before each list so that the EventsIntegration
        /// constructor sees a non-null Site and reads receivers from the web being visited instead
        /// of opening the root web.
        /// </summary>
        public void RemoveAllEventReceivers()
        {
            using (K2SPContext context = new K2SPContext())
            {
                //get all site collections
                SPSite[] allSiteCollections = this.GetSiteCollections();

                //for each siteCollection
                foreach (SPSite site in allSiteCollections)
                using (site)
                {
                    // Each SPWeb from AllWebs is disposed here once its lists are done.
                    foreach (SPWeb web in site.AllWebs)
                    using (web)
                    {
                        foreach (SPList list in web.Lists)
                        {
                            context.Site = site;
                            context.Web = web;
                            using (var incomingEvents = new EventsIntegration(context))
                            {
                                incomingEvents.RemoveAllK2EventsFromList(list.ID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the open SPSite of every site collection in every web application, skipping
        /// applications with no Sites collection. With no sites it returns an empty array. The
        /// caller owns each returned site and must dispose it.
        /// </summary>
        public SPSite[] GetSiteCollections()
        {
            var sites = new List<SPSite>();
            foreach (var application in _contextService.WebApplications)
            {
                if (application.Sites == null)
                    continue;

                foreach (SPSite site in application.Sites)
                {
                    sites.Add(site);
                }
            }

            return sites.ToArray();
        }
    }
}
