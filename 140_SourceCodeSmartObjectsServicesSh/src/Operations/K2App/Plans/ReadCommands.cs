/*
 * Builds SharePoint client commands that read a settings list into a K2SettingsList and keep one
 * instance per site URL in a process-wide cache. GetVelvaDexettingsCommand queues a query for
 * every item of the plan's list and sends it. It maps item titles to the nine settings, falls back
 * to the web's associated owner and member group IDs for blank designer or participant values, and
 * stores the result in plan data and the cache. GetVelvaDexettingsFromCacheCommand serves a cached
 * entry through plan data, and FlagK2SettingsListForDirtyCommand marks a cached entry dirty in
 * place, where every holder of that shared object sees it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans
{
    /// <summary>
    /// The read plan commands.
    /// </summary>
    public static class ReadCommands
    {
        /// <summary>
        ///     The get k settings list from cache.
        /// </summary>
        /// <param name="cacheKey">
        /// The cache Key.
        /// </param>
        /// <returns>
        /// The <see cref="K2SettingsList"/> from cache.
        /// </returns>
        public static K2SettingsList GetK2SettingsListFromCache(string cacheKey)
        {
            // Returns null when no entry exists for the key; a null key makes the underlying
            // ConcurrentDictionary lookup throw ArgumentNullException.
            return _velvaDexettingsListCache.GetK2SettingsListFromCache(cacheKey);
        }

        /// <summary>
        /// The get CALRELIO application settings command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">
        /// The execution plan context.
        /// </param>
        /// <param name="isTerminal">
        /// The is terminal.
        /// </param>
        /// <returns>
        /// The get CALRELIO application settings command.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// The execution plan context is not terminal.
        /// </exception>
        public static SPClientCommand GetVelvaDexettingsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // Plan data is captured here and read again inside the delegate, so values put on it
            // between building and running the command are what the delegate sees.
            var planData = clientExecutionPlanContext.PlanData;

            // When the caller has not chosen which item fields to fetch, only Id is requested in
            // addition to the default properties that IncludeWithDefaultProperties adds later.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
            {
                planData.ListItemRetrievals = new Expression<Func<ListItem, object>>[]
                        {
                            li => li.Id
                        };
            }

            RunResultQuery<K2SettingsList> GetK2SettingsListItemsDelegate = (K2SettingsList) =>
            {
                #region ##### Get the settings from the K2SettingsCSOMSmartObject list based on the keys ####

                // The list comes from plan data at run time and must already be set when the
                // command runs.
                List k2SettingsList = planData.List;
                var settings = new K2SettingsList();

                // One flag per setting; once all nine are true the item loop below stops early.
                var read_smartFormsRuntimeUrl = false;
                var read_solutionDesigners = false;
                var read_solutionParticipants = false;
                var read_k2ApplicationFullControl = false;
                var read_k2ApplicationFormsBaseURL = false;
                var read_k2ApplicationVersion = false;
                var read_envLibSFDesignerFieldName = false;
                var read_envLibSFRuntimeFieldName = false;
                var read_siteCollectionAutoActivate = false;

                // An all-items CAML query fetches every item, and matching on Title is done
                // client-side in the loop.
                ListItemCollection listItemCollection =
                    k2SettingsList.GetItems(CamlQuery.CreateAllItemsQuery());

                Expression<Func<ListItem, object>>[] listItemRetrievals = planData.ListItemRetrievals;

                // Both calls only queue work on the client context; nothing reaches the server
                // until ExecuteQuery, and the collection cannot be enumerated before then.
                clientExecutionPlanContext.Context.ClientContext.Load(listItemCollection);
                clientExecutionPlanContext.Context.ClientContext.LoadQuery(
                    listItemCollection.IncludeWithDefaultProperties(listItemRetrievals));

                // The context's own IsTerminal, not the isTerminal argument, decides here; a
                // non-terminal context throws before any request is sent.
                if (!clientExecutionPlanContext.IsTerminal)
                {
                    throw new InvalidOperationException("GetK2SettingsListItemsDelegate");
                }

                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                // Items are taken in the order the server returns them. Until all nine flags are
                // set, a later item with the same title overwrites an earlier one: two
                // SmartFormsRuntimeUrl items seen before the loop ends leave the second value.
                foreach (ListItem item in listItemCollection)
                {
                    // Items with no title or no non-null Value field are skipped and set no flag.
                    if (item.FieldValues[PropertyDefinitions.Title.Name] != null
                        && item.FieldValues.ContainsKey("Value") && item.FieldValues["Value"] != null)
                    {
                        // String.Equals without a comparison argument is ordinal and
                        // case-sensitive, so titles must match exactly.
                        var key = item.FieldValues[PropertyDefinitions.Title.Name].ToString();

                        if (key.Equals(PropertyDefinitions.SmartFormsRuntimeUrl.Name))
                        {
                            settings.SmartFormsRuntimeUrl = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_smartFormsRuntimeUrl = true;
                        }
                        else if (key.Equals(PropertyDefinitions.SolutionDesigners.Name))
                        {
                            settings.SolutionDesigners = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_solutionDesigners = true;
                        }
                        else if (key.Equals(PropertyDefinitions.SolutionParticipants.Name))
                        {
                            settings.SolutionParticipants = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_solutionParticipants = true;
                        }
                        else if (key.Equals(PropertyDefinitions.SmartFormsDesignerFieldName.Name) || key.Equals("BeltaTia_Field_Name"))
                        {
                            // Reached for either the defined property name or the literal
                            // alternative title in the condition above.
                            settings.EnvLibSFDesignerFieldName = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_envLibSFDesignerFieldName = true;
                        }
                        else if (key.Equals(PropertyDefinitions.SmartFormsRuntimeFieldName.Name) || key.Equals("K2_Runtime_Field_Name"))
                        {
                            settings.EnvLibSFRuntimeFieldName = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_envLibSFRuntimeFieldName = true;
                        }
                        else if (key.Equals(PropertyDefinitions.ApplicationFullControl.Name) || key.Equals("K2_Application_Full_Control"))
                        {
                            settings.K2ApplicationFullControl = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_k2ApplicationFullControl = true;
                        }
                        else if (key.Equals(PropertyDefinitions.FormsBaseUrl.Name) || key.Equals("K2_Application_Forms_Base_URL"))
                        {
                            settings.K2ApplicationFormsBaseURL = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_k2ApplicationFormsBaseURL = true;
                        }
                        else if (key.Equals(PropertyDefinitions.ApplicationVersion.Name) || key.Equals("K2_Application_Forms_Base_URL"))
                        {
                            settings.K2ApplicationVersion = item.FieldValues["Value"] == null
                                ? null
                                : item.FieldValues["Value"].ToString();
                            read_k2ApplicationVersion = true;
                        }
                        else if (key.Equals(PropertyDefinitions.SiteCollectionAutoActivate.Name))
                        {
                            // Value is already known to be non-null from the outer check, so this
                            // gives the same result as the conditional assignments above.
                            settings.SiteCollAutoActivate = item.FieldValues["Value"]?.ToString();
                            read_siteCollectionAutoActivate = true;
                        }
                    }

                    // Checked after every item, including skipped ones, so the loop ends right
                    // after the item that completes the set.
                    if (read_smartFormsRuntimeUrl && read_solutionDesigners && read_solutionParticipants &&
                        read_k2ApplicationFullControl && read_k2ApplicationFormsBaseURL &&
                        read_k2ApplicationVersion && read_envLibSFDesignerFieldName 
                        && read_envLibSFRuntimeFieldName && read_siteCollectionAutoActivate)
                    {
                        break;
                    }
                }

                // Whitespace-only values count as missing here, so they are also replaced by group
                // IDs.
                if (String.IsNullOrWhiteSpace(settings.SolutionDesigners) ||
                    String.IsNullOrWhiteSpace(settings.SolutionParticipants))
                {
                    var associatedOwnerMemberGroupIDs = String.Empty;

                    // Called before the Web's AssociatedOwnerGroup and AssociatedMemberGroup are
                    // read below.
                    new UserGroupFunctions(clientExecutionPlanContext.Context).SetAssociatedOwnerMemberGroups();

                    if (clientExecutionPlanContext.Context.ClientContext.Web.AssociatedOwnerGroup != null)
                    {
                        // The owner group ID goes first; with owner 3 and member 5 the result is
                        // "3;5", with only a member group it is "5".
                        associatedOwnerMemberGroupIDs =
                            clientExecutionPlanContext.Context.ClientContext.Web.AssociatedOwnerGroup.Id.ToString();
                    }

                    if (clientExecutionPlanContext.Context.ClientContext.Web.AssociatedMemberGroup != null)
                    {
                        if (String.IsNullOrEmpty(associatedOwnerMemberGroupIDs))
                        {
                            associatedOwnerMemberGroupIDs =
                                clientExecutionPlanContext.Context.ClientContext.Web.AssociatedMemberGroup.Id.ToString();
                        }
                        else
                        {
                            associatedOwnerMemberGroupIDs = associatedOwnerMemberGroupIDs + ";" +
                                                            clientExecutionPlanContext.Context.ClientContext.Web.AssociatedMemberGroup.Id.ToString();
                        }
                    }
                    // If neither group exists, blank values stay as read from the list.
                    if (!String.IsNullOrEmpty(associatedOwnerMemberGroupIDs))
                    {
                        if (String.IsNullOrWhiteSpace(settings.SolutionDesigners))
                        {
                            settings.SolutionDesigners = associatedOwnerMemberGroupIDs;
                        }

                        if (String.IsNullOrWhiteSpace(settings.SolutionParticipants))
                        {
                            settings.SolutionParticipants = associatedOwnerMemberGroupIDs;
                        }
                    }
                }

                // IsDirty is cleared here and again by the refresh, so the returned object is
                // always clean.
                settings.IsDirty = false;
                planData.K2SettingsList = settings;
                //refresh cached list
                planData.SiteUrlCacheKey = clientExecutionPlanContext.Context.SiteUrl;
                // RefreshVelvaDexettingsListCache reads PlanData.K2SettingsList and
                // PlanData.SiteUrlCacheKey, so both must be assigned above first. The object
                // stored in the cache is the same one returned here, so later changes to it, such
                // as setting IsDirty, are seen by every reader of that cache entry.
                settings = _velvaDexettingsListCache.RefreshVelvaDexettingsListCache(clientExecutionPlanContext);
                return settings;

                #endregion
            };

            // The isTerminal argument configures the command itself; the delegate separately
            // checks the context's IsTerminal when it runs.
            return new SPClientCommand(isTerminal, GetK2SettingsListItemsDelegate, clientExecutionPlanContext);
        }

        /// <summary>The get k2 application settings from cache command.</summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="siteUrlCacheKey"></param>
        /// <param name="isTerminal">The is terminal.</param>
        /// <returns>The <see cref="SPClientCommand"/>.</returns>
        public static SPClientCommand GetVelvaDexettingsFromCacheCommand(
            ClientExecutionPlanContext clientExecutionPlanContext, string siteUrlCacheKey, bool isTerminal)
        {
            // The cache is read once, when the command is built, not when it runs; a miss puts
            // null into plan data.
            var planData = clientExecutionPlanContext.PlanData;

            K2SettingsList k2SettingsList =
                _velvaDexettingsListCache.GetK2SettingsListFromCache(siteUrlCacheKey);

            planData.K2SettingsList = k2SettingsList;

            RunResultQuery<K2SettingsList> GetK2SettingsListItemsDelegateCache =
                (K2SettingsListCache) =>
                {
                    // Returns whatever plan data holds at run time, which is the cached instance
                    // unless something replaced it in between.
                    var k2SettingsList2 = planData.K2SettingsList;
                    return (K2SettingsList)(k2SettingsList2);
                };
            // No client context request is queued or sent by this command.
            return new SPClientCommand(true, GetK2SettingsListItemsDelegateCache, clientExecutionPlanContext);
        }

        /// <summary>
        /// Builds a void command that, when run, marks the cached settings for the given site URL
        /// as dirty; nothing is read from SharePoint.
        /// </summary>
        public static SPClientCommand FlagK2SettingsListForDirtyCommand(ClientExecutionPlanContext clientExecutionPlanContext, string siteUrlCacheKey, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;

            // Stored in plan data for code that reads SiteUrlCacheKey from it; the delegate itself
            // uses the captured parameter.
            planData.SiteUrlCacheKey = siteUrlCacheKey;
            RunVoidQuery FlagK2SettingsListDelegateCache =
               (K2SettingsListCache) =>
               {
                   // Looked up at run time, so an entry added after the command was built is still
                   // flagged; with no entry for the key the command does nothing.
                   var k2SettingsList2 = _velvaDexettingsListCache.GetK2SettingsListFromCache(siteUrlCacheKey);
                   if (k2SettingsList2 != null)
                   {
                       // This changes the shared cached instance, so every holder of it sees the
                       // flag. Only RefreshVelvaDexettingsListCache sets it back to false.
                       k2SettingsList2.IsDirty = true;
                   }

                   return;
               };
            return new SPClientCommand(isTerminal, FlagK2SettingsListDelegateCache, clientExecutionPlanContext);
        }

        /// <summary>
        /// k2_ApplicationSettingsListCache
        /// </summary>
        private static VelvaDexettingsListCache _velvaDexettingsListCache = new VelvaDexettingsListCache();

        /// <summary>
        /// The application settings list cache.
        /// </summary>
        private class VelvaDexettingsListCache
        {
            /// <summary>
            /// Static, so every instance of this class shares one dictionary for the whole process;
            /// keys are site URLs and values are the shared settings objects.
            /// </summary>
            private static ConcurrentDictionary<string, K2SettingsList> 
                _settingsListCache = new ConcurrentDictionary<string, K2SettingsList>();

            /// <summary>
            /// Stores plan data's K2SettingsList under plan data's SiteUrlCacheKey, replacing any
            /// existing entry, and returns the same instance. A null K2SettingsList fails when
            /// IsDirty is set; a null key makes AddOrUpdate throw ArgumentNullException.
            /// </summary>
            public K2SettingsList RefreshVelvaDexettingsListCache(IClientExecutionPlanContext executionPlanContext)
            {
                var planData = executionPlanContext.PlanData;
                K2SettingsList res = planData.K2SettingsList;
                res.IsDirty = false;
                string siteUrlKey = planData.SiteUrlCacheKey;
                // The update lambda ignores the old value, so the new object always wins; anyone
                // still holding the old object keeps it, including its dirty flag.
                _settingsListCache.AddOrUpdate(siteUrlKey, res, (key, setting) => { return res; });

                return res;
            }

            public K2SettingsList GetK2SettingsListFromCache(string siteUrlKey)
            {
                K2SettingsList res;

                // TryGetValue never adds an entry, so a miss leaves the cache unchanged and the
                // method returns null.
                if (_settingsListCache.TryGetValue(siteUrlKey, out res))
                {
                    return res;
                }
                return null;
            }

        }

        /// <summary>
        /// The CALRELIO settings read from the settings list.
        /// </summary>
        public class K2SettingsList
        {
            /// <summary>
            /// Defines whether the CALRELIO SettingsList in memory is dirty
            /// and needs to be reloaded.
            /// </summary>
            public bool IsDirty { get; set; }
            public String SmartFormsRuntimeUrl { get; set; }

            public String SolutionDesigners { get; set; }

            public String SolutionParticipants { get; set; }

            public String K2ApplicationFullControl { get; set; }

            public String K2ApplicationFormsBaseURL { get; set; }

            public String K2ApplicationVersion { get; set; }

            public String EnvLibSFDesignerFieldName { get; set; }

            public String EnvLibSFRuntimeFieldName { get; set; }

            public String SiteCollAutoActivate { get; set; }

            /// <summary>
            /// Leaves every setting null and IsDirty false.
            /// </summary>
            public K2SettingsList()
            { }

            /// <summary>
            /// IsDirty is not set here and stays false; the arguments are stored as given, nulls
            /// included.
            /// </summary>
            public K2SettingsList(string smartFormsRuntimeUrl, string solutionDesigners, string solutionParticipants,
                string k2ApplicationFullControl, string k2ApplicationFormsBaseURL, string k2ApplicationVersion, string envLibSFDesignerFieldName, string envLibSFRuntimeFieldName, string siteCollAutoActivate)
            {
                SmartFormsRuntimeUrl = smartFormsRuntimeUrl;
                SolutionDesigners = solutionDesigners;
                SolutionParticipants = solutionParticipants;
                K2ApplicationFullControl = k2ApplicationFullControl;
                K2ApplicationFormsBaseURL = k2ApplicationFormsBaseURL;
                K2ApplicationVersion = k2ApplicationVersion;
                EnvLibSFDesignerFieldName = envLibSFDesignerFieldName;
                EnvLibSFRuntimeFieldName = envLibSFRuntimeFieldName;
                SiteCollAutoActivate = siteCollAutoActivate;
            }

            /// <summary>
            /// Checks whether the cached data is valid, that is, whether every setting has a value.
            /// </summary>
            /// <returns></returns>
            public bool ValidCache()
            {
                // Uses IsNullOrEmpty rather than IsNullOrWhiteSpace, so a value of a single space
                // counts as present. IsDirty is not considered, so a dirty but complete object
                // still returns true.
                return !String.IsNullOrEmpty(this.SmartFormsRuntimeUrl) &&
                    !String.IsNullOrEmpty(this.SolutionDesigners) &&
                    !String.IsNullOrEmpty(this.SolutionParticipants) &&
                    !String.IsNullOrEmpty(this.K2ApplicationFullControl) &&
                    !String.IsNullOrEmpty(this.K2ApplicationFormsBaseURL) &&
                    !String.IsNullOrEmpty(this.K2ApplicationVersion) &&
                    !String.IsNullOrEmpty(this.EnvLibSFDesignerFieldName) &&
                    !String.IsNullOrEmpty(this.EnvLibSFRuntimeFieldName) &&
                    !String.IsNullOrEmpty(this.SiteCollAutoActivate);
            }
        }
    }
}
