/*
 * Reads SharePoint site, web template and user profile data for a given SPObject context and turns
 * it into K2SP transfer objects or KeyValueCollection property bags. The site helpers work off
 * spObject.SPSite. The profile helpers build a ServerContext from that same site and look up a
 * profile through UserProfileManager. They resolve the matching site user through
 * K2SPUsersGroupsFunctions.GetUser and pass both, plus the profile property definitions, to
 * CreateUserProperties, which flattens them into name/value pairs. Profile lookups check that the
 * account exists first, so an unknown account gives an empty result rather than an exception.
 */
#region Import Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint;
using SourceCode.SharePoint.WebServices.K2SPObjects;
using Microsoft.SharePoint.Administration.Health;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint.Common;
using SourceCode.SharePoint.Workflow;
using WSResources = SourceCode.SharePoint.WebServices.K2SPFunctions.Resources.Resource;

#endregion Import Namespaces

namespace SourceCode.SharePoint.WebServices.K2SPFunctions
{
    #region K2 SharePoint Sites

    /// <summary>
    /// Provides a mechanism for connecting to SharePoint sites and returning
    /// the necessary information.
    /// </summary>
    public class K2SPSitesFunctions
    {
        public static string GetInvalidSiteErrorMsg()
        {
            // Reads the invalid-site message from the resource class; Clone returns object, so the
            // cast restores the string type.
            return (string)WSResources.errorInvalidSite.Clone();
        }

        /// <summary>
        /// Obtains the current site on which the object is being referenced.
        /// </summary>
        /// <param name="spObject">The SharePoint object specifying the context.</param>
        /// <returns>An object containing the requested information.</returns>
        public static K2SPSite GetSiteContext(SPObject spObject)
        {
            // Wraps the site collection of the passed context, so spObject and its SPSite must
            // both be set or this throws.
            return K2SPSite.CreateObject(spObject.SPSite);
        }

        /// <summary>
        /// Returns an empty list of portal sites.
        /// </summary>
        /// <param name="spObject">The SharePoint object specifying the context.</param>
        /// <returns>An empty array.</returns>
        public static K2SPSite[] GetPortalSites(SPObject spObject)
        {
            // The list is never filled, so the result is an empty array whatever context is
            // passed.
            List<K2SPSite> portalSites = new List<K2SPSite>();

            return portalSites.ToArray();
        }

        #endregion K2 SharePoint Sites

        #region K2 SharePoint Web Templates

        /// <summary>
        /// Retrieves all visible web templates of the site, including custom ones.
        /// </summary>
        /// <param name="spObject">The SharePoint object specifying the context.</param>
        /// <returns>An array of objects containing the requested information.</returns>
        public static K2SPWebTemplate[] GetWebTemplates(SPObject spObject)
        {
            // The UI culture of the calling thread picks the language of both template lists; an
            // en-US thread gives LCID 1033, which is cast to uint because GetWebTemplates and
            // GetCustomWebTemplates take an unsigned locale.
            int locale = (int)Thread.CurrentThread.CurrentUICulture.LCID;

            List<K2SPWebTemplate> webTemplates = new List<K2SPWebTemplate>();

            // Built-in templates are added first and custom ones after, each loop skipping hidden
            // templates; no deduplication is done, so a template returned by both calls appears
            // twice.
            foreach (SPWebTemplate webTemplate in spObject.SPSite.GetWebTemplates((uint)locale))
            {
                if (!webTemplate.IsHidden)
                    webTemplates.Add(K2SPWebTemplate.CreateObject(webTemplate));
            }

            foreach (SPWebTemplate webTemplate in spObject.SPSite.GetCustomWebTemplates((uint)locale))
            {
                if (!webTemplate.IsHidden)
                    webTemplates.Add(K2SPWebTemplate.CreateObject(webTemplate));
            }

            return webTemplates.ToArray();
        }

        public void DeleteWebTemplate(SPObject spObject)
        {

        }

        #endregion

        #region K2 SharePoint Site URLs

        /// <summary>
        /// Returns the URL of the first site collection in the local central administration web
        /// application, or an empty string when there is none.
        /// </summary>
        public static string AdministrationWebApplicationSiteURL()
        {
            try
            {
                // The count check keeps Sites[0] from being read on an empty collection.
                if (SPAdministrationWebApplication.Local.Sites.Count > 0)
                {
                    return SPAdministrationWebApplication.Local.Sites[0].Url.ToString();
                }

                return "";
            }
            catch
            {
                // Any failure, such as having no access to the administration web application,
                // also yields an empty string, so callers must treat "" as "not found".
                return "";
            }

        }

        /// <summary>
        /// Returns the context site URL when its root web exists; otherwise it trims trailing path
        /// segments one at a time and returns the first shorter URL whose web exists.
        /// </summary>
        public static string ResolveSiteFromFolderURL(SPObject spObject)
        {
            try
            {
                string weburl = spObject.SPSite.Url;
                if (weburl.StartsWith("/"))
                {
                    weburl.Substring(1);
                }
                if (weburl.EndsWith("/"))
                {
                    weburl.Substring(0, weburl.Length - 1);
                }
                bool rootExists;
                // Only the Exists flag is kept; the using block disposes the SPWeb opened here
                // before any further work.
                using (SPWeb rootWeb = spObject.SPSite.OpenWeb())
                {
                    rootExists = rootWeb.Exists;
                }
                if (rootExists)
                {
                    return weburl;
                }
                else
                {
                    string[] folders = weburl.Split('/');
                    for (int x = 0; x < folders.GetUpperBound(0); x++)
                    {
                        if (weburl.LastIndexOf("/") > 0)
                        {
                            weburl = weburl.Substring(0, weburl.LastIndexOf("/"));
                            // A new SPSite is opened for every candidate URL, and both it and its
                            // web are disposed before the next attempt.
                            using (SPSite trimmedSite = new SPSite(weburl))
                            using (SPWeb trimmedWeb = trimmedSite.OpenWeb())
                            {
                                if (trimmedWeb.Exists)
                                {
                                    return weburl;
                                }
                            }
                        }
                    }
                    // Reached when no trimmed URL led to an existing web.
                    throw new Exception("No Valid SharePoint Site Found.");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the one just above, is rethrown as a plain Exception
                // whose message holds the full text of the original: type, message and stack
                // trace.
                throw new Exception(ex.ToString());
            }
        }
        #endregion
    }


    #region K2 SharePoint UserProfileFunctions

    public static class K2SPUserProfileFunctions
    {
        /// <summary>
        /// Builds the service context from SPServiceContext.Current rather than from the passed
        /// site, so it depends on an ambient SharePoint request context.
        /// </summary>
        public static List<K2SPProfileProperty> GetProperties(SPObject spObject)
        {
            try
            {
                List<K2SPProfileProperty> profileProps = new List<K2SPProfileProperty>();
                UserProfileConfigManager mgr = new UserProfileConfigManager(SPServiceContext.Current);
                foreach (Property property in mgr.GetProperties())
                {
                    profileProps.Add(K2SPProfileProperty.CreateObject(property));
                }
                return profileProps;
            }
            catch (Exception ex)
            {
                // The profile-service-missing case is detected only by message text and is wrapped
                // with a fixed message; every other exception is rethrown as is, keeping its stack
                // trace.
                if (ex.Message.Contains("No User Profile Application available to service the request"))
                {
                    throw new Exception("Failed to load user profile properties", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns an empty collection when the account is not among the web's users. Otherwise it
        /// combines the site user fields with the user's profile values. Property definitions are
        /// loaded only when a profile exists, so a user without a profile yields just the five site
        /// fields.
        /// </summary>
        public static KeyValueCollection GetUser(SPObject spObject, string accountName)
        {
            try
            {
                ServerContext context = ServerContext.GetContext(spObject.SPSite);
                UserProfileManager profileManager = new UserProfileManager(context);

                if (!UserExist(spObject, accountName))
                {
                    return new KeyValueCollection();
                }

                K2SPUser spUser = K2SPUsersGroupsFunctions.GetUser(accountName, spObject, false);
                UserProfile profile = GetUserProfile(profileManager, accountName);

                PropertyCollection pcol = null;
                if (profile != null)
                {
                    UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                    pcol = cfg.GetProperties();
                }

                return CreateUserProperties(spUser, profile, pcol);
            }
            catch (Exception ex)
            {
                // Same message-based wrapping as GetProperties.
                if (ex.Message.Contains("No User Profile Application available to service the request"))
                {
                    throw new Exception("Failed to load user profile properties", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        public static bool UserProfileServiceExists()
        {
            // Delegates to the farm-level service check for the user profile service type.
            bool result = SourceCode.SharePoint.Administration.Management.ServiceExists(SourceCode.SharePoint.Administration.SPServicesTypes.UserProfileService);
            return result;
        }

        /// <summary>
        /// Loads the property definitions once and produces one entry for every site user. A user
        /// with no profile still gets an entry, with each property name mapped to an empty string.
        /// </summary>
        public static List<KeyValueCollection> GetSiteUsers(SPObject spObject)
        {
            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);
            UserProfileConfigManager cfg = new UserProfileConfigManager(context);
            PropertyCollection pcol = cfg.GetProperties();

            List<KeyValueCollection> result = new List<KeyValueCollection>();
            List<K2SPUser> users = new List<K2SPUser>();
            users.AddRange(K2SPUsersGroupsFunctions.GetSiteUsers(spObject, false));
            foreach (K2SPUser spUser in users)
            {
                UserProfile profile = GetUserProfile(profileManager, spUser.LoginName);
                result.Add(CreateUserProperties(spUser, profile, pcol));
            }

            return result;
        }

        /// <summary>
        /// The property definitions are loaded only when at least one colleague exists. An unknown
        /// account or one with no colleagues gives an empty list.
        /// </summary>
        public static List<KeyValueCollection> GetUserColleagues(SPObject spObject, string accountName)
        {
            List<KeyValueCollection> result = new List<KeyValueCollection>();

            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);

            UserProfile profile = GetUserProfile(profileManager, accountName);
            if (profile == null)
            {
                return result;
            }

            Colleague[] colleges = profile.Colleagues.GetItems();
            PropertyCollection pcol = null;
            if (colleges.Length != 0)
            {
                UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                pcol = cfg.GetProperties();
            }
            foreach (Colleague college in colleges)
            {
                UserProfile profile2 = college.Profile;
                // Each colleague's AccountName profile value is used to resolve the matching site
                // user, so this depends on that property being set.
                K2SPUser spUser = K2SPUsersGroupsFunctions.GetUser(profile2["AccountName"].Value.ToString(), spObject, false);
                result.Add(CreateUserProperties(spUser, profile2, pcol));
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetUserColleagues, but with the peers returned by the
        /// profile.
        /// </summary>
        public static List<KeyValueCollection> GetUserPeers(SPObject spObject, string accountName)
        {
            List<KeyValueCollection> result = new List<KeyValueCollection>();

            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);

            UserProfile profile = GetUserProfile(profileManager, accountName);
            if (profile == null)
            {
                return result;
            }

            UserProfile[] peers = profile.GetPeers();
            PropertyCollection pcol = null;
            if (peers.Length != 0)
            {
                UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                pcol = cfg.GetProperties();
            }
            foreach (UserProfile profile2 in peers)
            {
                K2SPUser spUser = K2SPUsersGroupsFunctions.GetUser(profile2["AccountName"].Value.ToString(), spObject, false);
                result.Add(CreateUserProperties(spUser, profile2, pcol));
            }

            return result;
        }

        /// <summary>
        /// Returns an empty collection when the account has no profile or an empty Manager
        /// property.
        /// </summary>
        public static KeyValueCollection GetUserManager(SPObject spObject, string accountName)
        {
            KeyValueCollection result = new KeyValueCollection();

            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);

            UserProfile profile = GetUserProfile(profileManager, accountName);
            if (profile == null)
            {
                return result;
            }

            // The manager's profile object comes from GetManager, while the site user lookup below
            // uses the Manager property string.
            UserProfile manager = profile.GetManager();
            if (profile["Manager"].Value == null) { return result; }
            K2SPUser spUser = null;
            string managerName = profile["Manager"].Value.ToString();
            // The site user is looked up only when the manager account is among the web's users.
            if (UserExist(spObject, managerName))
            {
                spUser = K2SPUsersGroupsFunctions.GetUser(managerName, spObject, false);
            }

            // Definitions are loaded only when the site user was found. If the manager is not a
            // site user, spUser and pcol are both null, and CreateUserProperties returns an empty
            // collection even though a manager profile exists.
            PropertyCollection pcol = null;
            if ((spUser != null) && (profile != null))
            {
                UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                pcol = cfg.GetProperties();
            }

            return CreateUserProperties(spUser, manager, pcol);
        }

        /// <summary>
        /// Builds one entry for each profile in the management chain returned by GetManagers,
        /// loading the definitions only when the chain is non-empty.
        /// </summary>
        public static List<KeyValueCollection> GetUserManagers(SPObject spObject, string accountName)
        {
            List<KeyValueCollection> result = new List<KeyValueCollection>();

            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);

            UserProfile profile = GetUserProfile(profileManager, accountName);
            if (profile == null)
            {
                return result;
            }

            UserProfile[] managers = profile.GetManagers();
            PropertyCollection pcol = null;
            if (managers.Length != 0)
            {
                UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                pcol = cfg.GetProperties();
            }
            foreach (UserProfile profile2 in managers)
            {
                K2SPUser spUser = K2SPUsersGroupsFunctions.GetUser(profile2["AccountName"].Value.ToString(), spObject, false);
                result.Add(CreateUserProperties(spUser, profile2, pcol));
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetUserManagers, but with the user's direct reports.
        /// </summary>
        public static List<KeyValueCollection> GetUserDirectReports(SPObject spObject, string accountName)
        {
            List<KeyValueCollection> result = new List<KeyValueCollection>();

            ServerContext context = ServerContext.GetContext(spObject.SPSite);
            UserProfileManager profileManager = new UserProfileManager(context);

            UserProfile profile = GetUserProfile(profileManager, accountName);
            if (profile == null)
            {
                return result;
            }

            UserProfile[] reports = profile.GetDirectReports();
            PropertyCollection pcol = null;
            if (reports.Length != 0)
            {
                UserProfileConfigManager cfg = new UserProfileConfigManager(context);
                pcol = cfg.GetProperties();
            }
            foreach (UserProfile profile2 in reports)
            {
                K2SPUser spUser = K2SPUsersGroupsFunctions.GetUser(profile2["AccountName"].Value.ToString(), spObject, false);
                result.Add(CreateUserProperties(spUser, profile2, pcol));
            }

            return result;
        }

        #region Profile functions

        /// <summary>
        /// The existence check means an unknown account returns null instead of reaching
        /// GetUserProfile; every public profile method relies on this null to return an empty
        /// result.
        /// </summary>
        private static UserProfile GetUserProfile(UserProfileManager upm, string accountName)
        {
            if (upm.UserExists(accountName))
            {
                return upm.GetUserProfile(accountName);
            }
            else
            {
                return null;
            }
        }        

        /// <summary>
        /// Asks the web's AllUsers collection for the single login name; a count of zero means the
        /// account is not known to this web.
        /// </summary>
        internal static bool UserExist(SPObject spObject, string accountName)
        {
            List<string> accountNames = new List<string>();
            accountNames.Add(accountName);
            SPUserCollection users = spObject.SPWeb.AllUsers.GetCollection(accountNames.ToArray());
            if (users.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Property order is fixed: Email, ID, LoginName, Name and Notes from the site user come
        /// first, then one pair for each profile property definition. With both inputs null the
        /// result is empty, and with pcol null no profile properties are added at all.
        /// </summary>
        private static KeyValueCollection CreateUserProperties(K2SPUser spUser, UserProfile profile, PropertyCollection pcol)
        {
            KeyValueCollection result = new KeyValueCollection();

            if ((spUser == null) && (profile == null))
            {
                return result;
            }
            if (spUser != null)
            {
                result.KeyValuePairs.Add(new KeyValuePair("Email", spUser.Email));
                result.KeyValuePairs.Add(new KeyValuePair("ID", spUser.ID.ToString()));
                result.KeyValuePairs.Add(new KeyValuePair("LoginName", spUser.LoginName));
                result.KeyValuePairs.Add(new KeyValuePair("Name", spUser.Name));
                result.KeyValuePairs.Add(new KeyValuePair("Notes", spUser.Notes));
            }
            if (pcol != null)
            {
                foreach (Property p in pcol)
                {
                    if (profile != null)
                    {
                        // A multi-valued property is joined with ", ", so values "A" and "B"
                        // become "A, B"; an empty value collection gives "".
                        UserProfileValueCollection valueCol = profile[p.Name];

                        string values = "";
                        foreach (object value in valueCol)
                        {
                            if (values.Length > 0)
                            {
                                values += ", ";
                            }
                            values += value.ToString();
                        }
                        result.KeyValuePairs.Add(new KeyValuePair(p.Name, values));
                    }
                    else
                    {
                        // When definitions are known but there is no profile, every property name
                        // is still emitted with an empty value, so all entries share the same
                        // keys.
                        result.KeyValuePairs.Add(new KeyValuePair(p.Name, ""));
                    }
                }
            }

            return result;
        }     

        #endregion
    }
    #endregion
}
