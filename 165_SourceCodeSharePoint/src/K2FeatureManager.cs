/*
 * Activates SharePoint features on a web application, site collection or web, optionally on every
 * descendant web, and removes web parts from a gallery. The public activation methods open a Farm,
 * call AddFeature once per feature and return _featureErrors, the instance's running error text.
 * AddFeature works under an elevated context, chooses the target from the feature definition's
 * scope, and recurses through subwebs with AddFeatureOnSubWebs. Both methods append failures to
 * _featureErrors instead of throwing, so one failed feature does not stop the next. _featureErrors
 * is never cleared, so reusing an instance returns earlier errors too.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;

using SourceCode.SharePoint.Administration;
using SourceCode.SharePoint.Utilities;
using SourceCode.Web.Utilities;
using System.Collections.Generic;

namespace SourceCode.SharePoint
{
    public class K2FeatureManager
    {
        /// <summary>
        /// Activates the base K2 features.
        /// </summary>
        /// <param name="targetSiteUrl">The target site url.</param>
        /// <param name="addToSubSites">if set to true then sub-webs will be processed as well.</param>
        /// <returns>A semi-colon seperated list of errors</returns>
        public string ActivateK2Features(string targetSiteUrl, bool addToSubSites)
        {
            // The seven features are activated in this fixed order, each with its own error
            // heading. Every call runs even if an earlier one failed.
            using (Farm farm = new Farm())
            {
                this.AddFeature(farm, targetSiteUrl, new Guid("A59FF911-7EB6-4671-ABEA-079E58218FDE"), addToSubSites, resources.K2FeatureManager_SiteSettingsLinkActivationError_Text);
                this.AddFeature(farm, targetSiteUrl, new Guid("A9888E81-98AC-48db-8596-3F82FFC3A8C4"), addToSubSites, resources.K2FeatureManager_ManagementConsoleActivationError_Text);
                this.AddFeature(farm, targetSiteUrl, new Guid("AFC4C341-C5CD-4819-93AB-4BB11194AF12"), addToSubSites, resources.K2FeatureManager_SmartObjectServiceIntegrationActivationError_Text);
                this.AddFeature(farm, targetSiteUrl, new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"), addToSubSites, resources.K2FeatureManager_WorkflowIntegrationContentTypesActivationError_Text);

                this.AddFeature(farm, targetSiteUrl, new Guid("8290ca16-1700-4f7f-bf89-3fb9d345c7e6"), addToSubSites, resources.K2FeatureManager_WebPartsActivationError_Text);

                this.AddFeature(farm, targetSiteUrl, new Guid("35169109-4ae2-4884-aec9-78e752e84037"), addToSubSites, resources.K2FeatureManager_ReportingWebPartsActivationError_Text);

                this.AddFeature(farm, targetSiteUrl, new Guid("C55E050A-F36B-4a6f-8580-50C053580921"), addToSubSites, resources.K2FeatureManager_PPConfigActivationError_Text);
            }
            return this._featureErrors;
        }

        /// <summary>
        /// Activates the K2 features.
        /// </summary>
        /// <param name="targetSiteUrl">The target site url.</param>
        /// <param name="addToSubSites">if set to true then sub-webs will be processed as well.</param>
        /// <returns>A semi-colon seperated list of errors</returns>
        public string ActivateK2Feature(string targetSiteUrl, Guid featureId, bool addToSubSites)
        {
            // Whatever featureId is passed, failures are reported under this one heading.
            using (Farm farm = new Farm())
            {
                this.AddFeature(farm, targetSiteUrl, featureId, addToSubSites, resources.K2FeatureManager_ProcessDesignerActivationError_Text);
            }
            return this._featureErrors;
        }

        /// <summary>
        /// Updates the K2SP workflow integration feature (both UpdateWorkflowType and UpdateWorkflow events will be activated).
        /// </summary>
        /// <returns>An Error message or string.Empty</returns>
        public string UpdateK2SPWorkflowIntegrationFeature()
        {
            // Any exception, whether from enumerating the farm or from one site, ends the whole
            // loop. Sites already processed keep their re-activation, and only the message is
            // returned.
            try
            {
                using (Farm thisFarm = new Farm(true))
                {
                    foreach (SPSite localSite in thisFarm.GetSiteCollections(true))
                    {
                        try
                        {
                            using (K2SPContext context = new K2SPContext())
                            {
                                context.InitializeElevatedContext(localSite.Url);
                                SPFeatureDefinition fd = thisFarm.GetFeatureDefintion(new Guid("77AAF8B1-B817-4904-B203-3D6119C05A28"));

                                // Only site collections where the feature is already active are
                                // touched. Removing it and adding it again with force true runs
                                // its deactivation and activation steps again.
                                if (context.Site.Features[fd.Id] != null)
                                {
                                    //Deactivate
                                    context.Site.Features.Remove(fd.Id, true);
                                    //Activate
                                    context.Site.Features.Add(fd.Id, true);
                                }
                            }
                        }
                        finally
                        {
                            // Each SPSite from GetSiteCollections is disposed here, even when the
                            // body throws.
                            if (localSite != null)
                            {
                                localSite.Dispose();
                            }
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return "Error in UpdateK2SPWorkflowIntegrationFeature() method - " + ex.Message;
            }
        }
        
        /// <summary>
        /// Accumulates error messages across all activation calls on this instance, each one
        /// followed by '||||'.
        /// </summary>
        private string _featureErrors = string.Empty;
       
        /// <summary>
        /// Returns the accumulated error text, which the public callers ignore in favour of reading
        /// _featureErrors. errorHeading prefixes any message added for this feature.
        /// </summary>
        private string AddFeature(Farm farm, string targetSiteUrl, Guid featureId, bool addToSubSites, string errorHeading)
        {
            try
            {
                // Activate the specified feature for the site
                using (K2SPContext context = new K2SPContext())
                {
                    // Hook up to SharePoint object model
                    context.InitializeElevatedContext(targetSiteUrl);

                    // Only a site or web admin on the root web may activate. Otherwise the thrown
                    // message is caught below and recorded like any other failure.
                    if (context.Site.RootWeb.UserIsSiteAdmin || context.Site.RootWeb.UserIsWebAdmin)
                    {
                        SPFeatureDefinition specifiedFeature = farm.GetFeatureDefintion(featureId);

                        // This if is separate from the Site/Web chain below. A
                        // web-application-scoped feature is handled here, while a farm-scoped
                        // feature matches no branch and nothing is activated.
                        if (specifiedFeature.Scope == SPFeatureScope.WebApplication)
                        {
                            // Each scope checks for an existing activation first, so calling again
                            // for an already active feature adds nothing.
                            if (context.Site.WebApplication.Features[featureId] == null)
                            {
                                context.Site.WebApplication.Features.Add(featureId, true);
                            }
                        }
                        if (specifiedFeature.Scope == SPFeatureScope.Site)
                        {
                            if (context.Site.Features[specifiedFeature.Id] == null)
                            {
                                context.Site.Features.Add(specifiedFeature.Id, true);
                            }
                        }
                        else if (specifiedFeature.Scope == SPFeatureScope.Web)
                        {
                            // The target web defaults to the root web. It switches to the web at
                            // the path part of targetSiteUrl, such as '/sites/team', when one
                            // exists.
                            SPWeb subWeb = (SPWeb)context.Site.RootWeb;
                            string subSiteString = this.GetSPUrlSubSiteString(targetSiteUrl);

                            if (!string.IsNullOrEmpty(subSiteString))
                            {
                                subWeb = context.Site.OpenWeb(subSiteString);
                            }

                            if (subWeb.Features[specifiedFeature.Id] == null)
                            {
                                subWeb.Features.Add(specifiedFeature.Id, true);
                            }

                            // Recursion starts at the target web's children, and each child is
                            // disposed once its subtree is done.
                            if (addToSubSites)
                            {
                                foreach (SPWeb cWeb in subWeb.Webs)
                                {
                                    this.AddFeatureOnSubWebs(cWeb, specifiedFeature.Id);
                                    cWeb.Dispose();
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(ResourceHelper.GetResource("k2spadmin", "ActivateComponentsControl_ActivatingWorkflowFeatureError_Text").Replace("{webSiteUrl}", context.Site.RootWeb.Url ));
                    }
                }
            }
            catch (Exception ex)
            {
                // Example: heading 'Web parts' with message 'Access denied' appends 'Web parts -
                // Access denied||||'.
                string errorMessage = errorHeading + " - " + ex.Message;
                this._featureErrors = this._featureErrors + errorMessage + "||||";
            }
            return this._featureErrors;
        }

        /// <summary>
        /// Activates the feature on parentWeb, then depth-first on every descendant. A failure is
        /// recorded without a heading and stops only this web's remaining children; siblings in the
        /// caller's loop still run.
        /// </summary>
        private void AddFeatureOnSubWebs(SPWeb parentWeb, Guid featureId)
        {
            try
            {
                if (parentWeb.Features[featureId] == null)
                {
                    parentWeb.Features.Add(featureId, true);
                }

                if (parentWeb.Webs.Count > 0)
                {
                    foreach (SPWeb cWeb in parentWeb.Webs)
                    {
                        this.AddFeatureOnSubWebs(cWeb, featureId);
                        cWeb.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                this._featureErrors = this._featureErrors + ex.Message + "||||";
            }
        }

        /// <summary>
        /// Deletes gallery items whose Group property equals the group named in the condition
        /// below, ignoring case.
        /// </summary>
        public void RemoveK2WebPartsFromGallery(SPList targetWebPartGalleryList)
        {
            SPListItemCollection itemCollection = targetWebPartGalleryList.Items;

            if (itemCollection != null)
            {
                // Walks backwards so that deleting item i does not shift the indexes still to be
                // visited.
                for (int i = itemCollection.Count - 1; i > -1; i--)
                {
                    // Always check for empty reference first!
                    if ((itemCollection[i] != null) && (itemCollection[i].Properties != null) && (itemCollection[i].Properties.ContainsKey("Group")) && (itemCollection[i].Properties.Count > 0) && (itemCollection[i].Properties["Group"].ToString().ToUpper().Equals("K2 WEB PARTS")))
                    {
                        itemCollection[i].Delete();
                    }
                }
            }
        }

        #region "Private Methods"

        private string GetSPUrlSubSiteString(string url)
        {
            string subSiteString = url.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries)[1];

            string subSite = string.Empty;

            if (subSiteString.Contains("/"))
            {
                int indexOf = subSiteString.IndexOf('/');

                subSite = subSiteString.Substring(indexOf);

                return subSite;
            }

            return "";
        }

        #endregion "Private Methods"
    }
}
