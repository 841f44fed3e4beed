/*
 * Activates SharePoint features on a site collection and its webs, reapplies one feature across
 * the farm, and removes gallery web parts of one group. The public activate methods open a Farm,
 * call AddFeature once per feature id, and return the text gathered in _featureErrors. AddFeature
 * reads the feature definition's scope and adds the feature at web application, site collection or
 * web level, and for web scope it can walk every subweb through AddFeatureOnSubWebs. Failures are
 * caught and appended to _featureErrors, each entry ending in "||||", so one failed feature does
 * not stop the rest. The field is never cleared, so a reused instance keeps reporting earlier
 * errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Microsoft.SharePoint;
using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Resources;
using SourceCode.Web.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Summary description for K2FeatureManager
    /// </summary>
    public class K2FeatureManager
    {
        #region Fields

        /// <summary>
        /// Collects error text from every call on this instance; it stays empty while nothing has
        /// failed.
        /// </summary>
        private string _featureErrors = string.Empty;

        #endregion

        public string ActivateK2Features(string targetSiteUrl, bool addToSubSites)
        {
            using (Farm farm = new Farm())
            {
                // Each call has its own try/catch, so a failed feature only adds its heading and
                // message to _featureErrors and the following features are still attempted.
                AddFeature(farm, targetSiteUrl, new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE"), addToSubSites, resources.K2FeatureManager_SiteSettingsLinkActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("A9888E81-98AC-48db-8596-3F82FFC3A8C4"), addToSubSites, resources.K2FeatureManager_ManagementConsoleActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12"), addToSubSites, resources.K2FeatureManager_SmartObjectServiceIntegrationActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"), addToSubSites, resources.K2FeatureManager_WorkflowIntegrationContentTypesActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("8290ca16-1700-4f7f-bf89-3fb9d345c7e6"), addToSubSites, resources.K2FeatureManager_WebPartsActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("35169109-4ae2-4884-aec9-78e752e84037"), addToSubSites, resources.K2FeatureManager_ReportingWebPartsActivationError_Text);
                AddFeature(farm, targetSiteUrl, new Guid("C55E050A-F36B-4a6f-8580-50C053580921"), addToSubSites, resources.K2FeatureManager_PPConfigActivationError_Text);
            }

            // Empty when all seven activations succeeded; otherwise a run of entries shaped
            // "heading - message||||".
            return _featureErrors;
        }

        public string ActivateK2Feature(string targetSiteUrl, Guid featureId, bool addToSubSites)
        {
            using (Farm farm = new Farm())
            {
                // Whatever featureId is passed, a failure is reported under the process designer
                // error heading.
                AddFeature(farm, targetSiteUrl, featureId, addToSubSites, resources.K2FeatureManager_ProcessDesignerActivationError_Text);
            }
            return _featureErrors;
        }

        public string UpdateK2SPWorkflowIntegrationFeature()
        {
            try{
                using (Farm farm = new Farm(true))
                {
                    foreach (SPSite site in farm.GetSiteCollections(true))
                    {
                        // Each SPSite yielded by the farm is disposed once its pass finishes.
                        using (site)
                        {
                            using (K2SPContext ctxt = new K2SPContext())
                            {
                                ctxt.InitializeElevatedContext(site.Url);
                                SPFeatureDefinition id = farm.GetFeatureDefintion(new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"));
                                // Only site collections where the feature is already active are
                                // touched; removing and re-adding it with force makes its
                                // activation run again.
                                if (ctxt.Site.Features[id.Id] != null)
                                {
                                    ctxt.Site.Features.Remove(id.Id, true);
                                    ctxt.Site.Features.Add(id.Id, true);
                                }
                            }
                        }
                    }
                }
                return string.Empty;
            }
            catch(Exception ex)
            {
                // The first exception ends the whole loop, so later site collections are not
                // processed, and the message is returned rather than thrown.
                return "Error in UpdateK2SPWorkflowIntegrationFeature() method - " + ex.Message;
            }
        }

        /// <summary>
        /// Add a CALRELIO feature to a SP Site Collection, SP Site and all subsites.
        /// </summary>
        /// <param name="targetSiteUrl">The url of the SP Site to apply the CALRELIO Features too.</param>
        /// <param name="featureId">The Guid of the Feature.</param>
        private string AddFeature(Farm farm, string targetSiteUrl, Guid featureId, bool addToSubSites, string errorHeading)
        {
            try
            {
                using (K2SPContext ctxt = new K2SPContext())
                {
                    ctxt.InitializeElevatedContext(targetSiteUrl);
                    // Work goes ahead only for a root web admin; otherwise the else branch builds
                    // a message containing the root web URL and throws it into the local catch, so
                    // it ends up in _featureErrors.
                    if (ctxt.Site.RootWeb.UserIsSiteAdmin || ctxt.Site.RootWeb.UserIsWebAdmin)
                    {
                        SPFeatureDefinition featureDef = farm.GetFeatureDefintion(featureId);

                        // This check stands apart from the Site/Web chain below, so a
                        // web-application-scoped feature also falls through that chain, which
                        // matches neither branch.
                        if (featureDef.Scope == SPFeatureScope.WebApplication)
                        {
                            if (ctxt.Site.WebApplication.Features[featureId] == null)
                            {
                                ctxt.Site.WebApplication.Features.Add(featureId, true);
                            }
                        }
                        if (featureDef.Scope == SPFeatureScope.Site)
                        {
                            if (ctxt.Site.Features[featureDef.Id] == null)
                            {
                                ctxt.Site.Features.Add(featureDef.Id, true);
                            }
                        }
                        else if (featureDef.Scope == SPFeatureScope.Web)
                        {
                            SPWeb targetSite = ctxt.Site.RootWeb;

                            string url = GetSPUrlSubSiteString(targetSiteUrl);
                            if (!string.IsNullOrEmpty(url))
                            {
                                targetSite = ctxt.Site.OpenWeb(url);
                            }
  
                            if (targetSite.Features[featureDef.Id] == null)
                            {
                                targetSite.Features.Add(featureDef.Id, true);
                            }

                            if (addToSubSites)
                            {
                                // Only direct children are enumerated here; each child is handed
                                // to the recursive helper and disposed after its subtree is done.
                                foreach (SPWeb parentWeb in targetSite.Webs)
                                {
                                    AddFeatureOnSubWebs(parentWeb, featureDef.Id);
                                    parentWeb.Dispose();
                                }
                            }
                        }
                    }
                    else
                    {
                        string errorMsg = ResourceHelper.GetResource("k2spadmin", "ActivateComponentsControl_ActivatingWorkflowFeatureError_Text")
                            .Replace("{webSiteUrl}", ctxt.Site.RootWeb.Url);

                        throw new Exception(errorMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                // The heading tells which feature failed, since the caught message alone may not.
                _featureErrors = _featureErrors + errorHeading + " - " + ex.Message + "||||";
            }

            return _featureErrors;
        }

        /// <summary>
        /// Adds the CALRELIO features on sub webs.
        /// </summary>
        /// <param name="parentWeb">The SP Site.</param>
        /// <param name="featureId">The CALRELIO feature id.</param>
        private void AddFeatureOnSubWebs(SPWeb parentWeb, Guid featureId)
        {
            try
            {
                // The feature is added to this web if missing, then each child is visited
                // depth-first and disposed after its own subtree.
                if (parentWeb.Features[featureId] == null)
                {
                    parentWeb.Features.Add(featureId, true);
                }

                if (parentWeb.Webs.Count > 0)
                {
                    foreach (SPWeb web in parentWeb.Webs)
                    {
                        AddFeatureOnSubWebs(web, featureId);
                        web.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Subweb errors are appended without a heading and not rethrown, so the caller's
                // loop carries on with the next sibling.
                _featureErrors = _featureErrors + ex.Message + "||||";                             
            }
        }

        /// <summary>
        /// Removes all CALRELIO WebParts from the targeted SP WebPart Gallery
        /// </summary>
        /// <param name="targetWebPartGalleryList"></param>
        public void RemoveK2WebPartsFromGallery(SPList targetWebPartGalleryList)
        {
            SPListItemCollection webPartGalleryItems = targetWebPartGalleryList.Items;

            if (webPartGalleryItems != null)
            {
                // Walking backwards means deleting item i never shifts the indexes of items not
                // yet visited.
                for (int i = webPartGalleryItems.Count - 1; i > -1; i--)
                {
                    if (webPartGalleryItems[i] != null && webPartGalleryItems[i].Properties != null
                        && webPartGalleryItems[i].Properties.ContainsKey("Group"))
                    {
                        // ToUpper makes the group match ignore case against the uppercase literal.
                        if (webPartGalleryItems[i].Properties.Count > 0 &&
                            webPartGalleryItems[i].Properties["Group"].ToString().ToUpper().Equals("CALRELIO WEB PARTS"))
                        {
                                webPartGalleryItems[i].Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to return the 
        /// SharePoint path that follows the host. 
        /// For example, if url is 
        /// http://server:1234/portal/subwebpart/sub2
        /// The value returned will be:
        /// /portal/subwebpart/sub2
        /// </summary>
        /// <returns></returns>
        private string GetSPUrlSubSiteString(string url)
        {
            string[] tmpArray = url.Split(new string[] { "//" },
                StringSplitOptions.RemoveEmptyEntries);

            string tmpValue = tmpArray[1];

            if (tmpValue.Contains('/'))
            {
                return tmpValue.Substring(tmpValue.IndexOf('/'));
            }
            else
                return "";

        }
    }

}
