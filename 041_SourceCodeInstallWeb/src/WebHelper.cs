/*
 * Manages IIS configuration for an installer through the Microsoft.Web.Administration
 * ServerManager API: web applications under a site, application pools, and HTTPS bindings. Most
 * methods open their own ServerManager, read or edit the configuration, and call CommitChanges
 * only when a change should be saved, so no state is kept between calls. The Application methods
 * pass virtual paths through Helper.FixVirtualPath first, and AssociateToAppPool checks
 * AppPool.AppPoolExists before it switches pools. CreateSslBinding builds on the other Bindings
 * methods: it reads the current certificate hash to skip an unchanged binding and asks GetOpenPort
 * for a port when it is given -1. Results come back as return values and log lines, and several
 * methods catch exceptions and return false or an empty value instead of throwing.
 */
using Microsoft.Web.Administration;
using SourceCode.Install.Logging;
using SourceCode.Install.Reflection;
using SourceCode.Install.Security;
using SourceCode.Install.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SourceCode.Install.Web
{
    /// <summary>
    /// Web applications under an existing IIS site, addressed by site name plus virtual path; each
    /// method normalises the path with Helper.FixVirtualPath before use.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Creates a new web application.
        /// </summary>
        /// <param name="parentSiteName">Name of the parent site.</param>
        /// <param name="physicalPath">Path to the web application.</param>
        /// <param name="webAppPath">Full virtual path of the web application.</param>
        /// <returns></returns>
        public static bool Create(string parentSiteName, string physicalPath, string webAppPath)
        {
            // Normalised before the log line, so the log shows the path that is actually looked up
            // and added.
            webAppPath = Helper.FixVirtualPath(webAppPath);
            Log.Write("Starting to create new web app: {0}", webAppPath);

            try
            {
                // The ServerManager is disposed on every path out of the using block, including
                // the early returns below, so uncommitted edits are dropped.
                using (var serverManager = new ServerManager())
                {
                    var site = serverManager.Sites[parentSiteName];
                    // A missing site is not an error: it falls through to the "Site does not
                    // exist." log and returns false without touching the configuration.
                    if (site != null)
                    {
                        // A leading slash is forced because site.Applications is keyed by the
                        // absolute virtual path; for example "app" becomes "/app", while "/app" is
                        // left as it is.
                        if (!webAppPath.StartsWith("/"))
                        {
                            webAppPath = $@"/{webAppPath}";
                        }

                        // An application already at this path makes the call return false, so
                        // running Create twice adds the application once and reports false the
                        // second time.
                        var webApp = site.Applications[webAppPath];
                        if (webApp != null)
                            return false;

                        // Adding only changes the in-memory configuration; nothing reaches IIS
                        // until CommitChanges on the next line.
                        site.Applications.Add(webAppPath, physicalPath);
                        serverManager.CommitChanges();

                        Log.Write("Done creating web app.");
                        return true;
                    }
                    Log.Write("Site does not exist.");
                }
                // Reached only when the site was not found; a found site either returned early or
                // committed and returned true.
                return false;
            }
            catch (Exception ex)
            {
                // Any failure from ServerManager or the commit is logged with its message only,
                // and the method then falls through to return false.
                Log.Write("Exception found when attempting to Create web application: {0}", ex.Message);
            }
            Log.Write("No Web App created.");
            return false;
        }

        /// <summary>
        /// Removes the specified web app.
        /// </summary>
        /// <param name="parentSiteName">Name of the parent site.</param>
        /// <param name="webAppPath">The web application virtual path.</param>
        /// <returns></returns>
        public static bool Remove(string parentSiteName, string webAppPath)
        {
            // Removal goes through appcmd rather than ServerManager. The return value is whatever
            // ProcessWrapper.ExecuteSimpleAppCmd reports for that command.
            webAppPath = Helper.FixVirtualPath(webAppPath);
            // Double quotes are stripped from both parts so neither can close the quoted argument
            // early. The site name and path are joined with nothing between them, so the
            // separating slash must come from the path: "Default Web Site" and "/app" give delete
            // app "Default Web Site/app".
            return ProcessWrapper.ExecuteSimpleAppCmd($"delete app \"{parentSiteName?.Replace("\"", string.Empty)}{webAppPath?.Replace("\"", string.Empty)}\"");
        }

        /// <summary>
        /// Returns whether  web application has been created
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="virtualPath">The Web application virtual path.</param>
        /// <returns></returns>
        [Logging.CommonAttribute.AvailableAsVariable("WebApplicationExists")]
        public static bool Exists(string siteName, string virtualPath)
        {
            virtualPath = Helper.FixVirtualPath(virtualPath);
            using (var mgr = new ServerManager())
            {
                // The null-conditional makes an unknown site return false instead of throwing; an
                // unknown application under a known site also yields null and therefore false.
                return mgr.Sites[siteName]?.Applications[virtualPath] != null;
            }
        }

        /// <summary>
        /// Checks if a physical path exists for a web application
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <param name="virtualPath">Virtual path of the web application.</param>
        /// <param name="physicalPath">Physical path to check against.</param>
        /// <returns>True if matches.</returns>
        [Logging.CommonAttribute.AvailableAsVariable("IsWebApplicationPhysicalLocation")]
        public static bool IsPhysicalPath(string siteName, string virtualPath, string physicalPath)
        {
            Log.Write("Start.");
            virtualPath = Helper.FixVirtualPath(virtualPath);
            // The application's physical path is read through VirtualDirectory, passing "/" as the
            // last argument as the other callers of this helper do.
            string webAppPhysicalPath = VirtualDirectory.GetPhysicalPath(siteName, virtualPath, @"/");
            // The comparison ignores case, so "C:\Web\App" matches "c:\web\app"; trailing slashes
            // are not trimmed, and two nulls also count as equal.
            return string.Equals(physicalPath, webAppPhysicalPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Sets the specified attribute of a provided web application with a new value
        /// </summary>
        /// <param name="siteName">Site name</param>
        /// <param name="webAppVirtualPath">Virtual path of the web application.</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="value">Attribute value</param>
        /// <returns></returns>
        public static bool SetAttribute(string siteName, string webAppVirtualPath, string attributeName, string value)
        {
            Log.Write("Start.");
            webAppVirtualPath = Helper.FixVirtualPath(webAppVirtualPath);

            Log.Write("siteName: {0}", siteName);
            Log.Write("webApp: {0}", webAppVirtualPath);
            Log.Write("attributeName: {0}", attributeName);
            Log.Write("value: {0}", value);

            // Stays false when the site or application is missing, so the caller cannot tell a
            // missing application from a value that did not stick.
            var success = false;

            using (var manager = new ServerManager())
            {
                var app = manager.Sites[siteName]?.Applications[webAppVirtualPath];
                if (app != null)
                {
                    // There is no try/catch here, so an unknown attribute name or a value IIS
                    // rejects throws out to the caller, unlike GetAttribute below.
                    app.SetAttributeValue(attributeName, value);
                    manager.CommitChanges();
                    // Success is judged by reading the attribute back after the commit and
                    // comparing text without regard to case; for a boolean attribute the stored
                    // value prints as "True", so passing "true" still counts as a match.
                    success = app.GetAttribute(attributeName).Value.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase);
                }
            }
            Log.Write($"Successful: {success}");

            return success;
        }
        /// <summary>
        /// Gets the attribute specified for the web app provided.
        /// </summary>
        /// <param name="sitename">Site name.</param>
        /// <param name="webAppVirtualPath">Virtual location of the web application.</param>
        /// <param name="attribute">Attribute to retrieve.</param>
        /// <returns></returns>
        public static string GetAttribute(string sitename, string webAppVirtualPath, string attribute)
        {
            Log.Write("Start.");
            webAppVirtualPath = Helper.FixVirtualPath(webAppVirtualPath);

            Log.Write("siteName: {0}", sitename);
            Log.Write("webApp: {0}", webAppVirtualPath);
            Log.Write("attribute: {0}", attribute);

            // Empty string is the result both when the site or application is missing and when
            // reading fails, so callers cannot tell those cases from an attribute that is actually
            // empty.
            string value = string.Empty;
            try
            {
                using (var manager = new ServerManager())
                {
                    var app = manager.Sites[sitename]?.Applications[webAppVirtualPath];
                    if (app != null)
                    {
                        // The attribute value is an object whose text form comes from ToString; a
                        // boolean reads back as "True" or "False".
                        value = app.GetAttribute(attribute).Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as an unknown attribute name are swallowed here, leaving value as
                // the empty string.
                Log.Write($"Could not get web app attribute. {ex.Message}");
            }
            Log.Write($"Done. Result: {value}");

            return value;
        }
        /// <summary>
        /// Set Web App Application Pool
        /// </summary>
        /// <param name="siteName">Site name</param>
        /// <param name="webAppVirtualPath">Virtual Path of Web App</param>
        /// <param name="appPoolName">Application Pool Name</param>
        /// <returns></returns>
        public static bool AssociateToAppPool(string siteName, string webAppVirtualPath, string appPoolName)
        {
            try
            {
                webAppVirtualPath = Helper.FixVirtualPath(webAppVirtualPath);

                Log.Write("Set application pool for site {0}{1} to {2}", siteName, webAppVirtualPath, appPoolName);
                using (var serverManager = new ServerManager())
                {
                    // Sites and applications are searched by hand with case-insensitive
                    // comparisons, so "default web site" finds "Default Web Site". The indexers
                    // used in the other methods are not used here.
                    var sites = serverManager.Sites;
                    foreach (var site in sites)
                    {
                        if (site.Name.Equals(siteName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            Log.Write("Found site");
                            foreach (var application in site.Applications)
                            {
                                // The path comparison is exact apart from case, so the normalised
                                // path must match the stored application path, for example "/app".
                                if (application.Path.Equals(webAppVirtualPath, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    Log.Write("Found application, current application pool: {0}", application.ApplicationPoolName);
                                    // AppPoolExists opens a second ServerManager while this one is
                                    // still open. If the pool is missing, nothing is changed and
                                    // the loop goes on, ending in return false.
                                    if (AppPool.AppPoolExists(appPoolName))
                                    {
                                        application.ApplicationPoolName = appPoolName;
                                        serverManager.CommitChanges();
                                        // Returns on the first matching application, so at most
                                        // one application is changed per call.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    // False covers an unknown site, an unknown application, and an application
                    // pool that does not exist, with only the log to tell them apart.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception found when attempting to associate app pool to site: {0}", ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// IIS application pools, looked up by name. Each method opens its own ServerManager, and the
    /// reads never change the configuration.
    /// </summary>
    public static class AppPool
    {
        /// <summary>
        /// Sets app pool setting to specified value
        /// </summary>
        /// <param name="appPoolName">Application pool name</param>
        /// <param name="settingName">Setting name</param>
        /// <param name="value">Setting value</param>
        /// <returns></returns>
        public static bool SetAppPoolSetting(string appPoolName, string settingName, string value)
        {
            Log.Write("appPoolName: {0}", appPoolName);
            Log.Write("settingName: {0}", settingName);
            Log.Write("value: {0}", value);

            var retVal = false;

            using (var serverManager = new ServerManager())
            {
                // The ApplicationPools indexer yields null for an unknown name, which leaves
                // retVal false and skips the commit.
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool != null)
                {
                    // The setting is applied by reflection through PropertyMethods, so settingName
                    // names a property path on the ApplicationPool object and value arrives as
                    // text to be converted.
                    retVal = PropertyMethods.SetPropertyValue(appPool, settingName, value);
                }
                // Commits only when the reflective set reports success; otherwise the edit is
                // discarded when the ServerManager is disposed.
                if (retVal)
                {
                    serverManager.CommitChanges();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the value of a specified property on an app pool.
        /// </summary>
        /// <param name="appPoolName">Name of the app pool.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Value</returns>
        public static object GetAppPoolSettingValue(string appPoolName, string propertyName)
        {
            Log.Write("Start getting the value of {0} on {1}.", propertyName, appPoolName);
            using (var serverManager = new ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool != null)
                {
                    // GetPropertyInfo also returns, through the out parameter, the object that
                    // owns the property; the value is then read from that object rather than from
                    // appPool itself.
                    PropertyInfo info = PropertyMethods.GetPropertyInfo(appPool, propertyName, out object property);
                    // A null PropertyInfo means the property name could not be resolved, which
                    // gives the same null result as a missing pool.
                    if (info == null)
                    {
                        Log.Write("No property returned.");
                        Log.Write("No value for {0} on {1}.", propertyName, appPoolName);
                        return null;
                    }

                    // The out variable is reused to hold the property's value, and that value is
                    // what the method returns.
                    property = info.GetValue(property, null);

                    Log.Write("The value for {0} is {1} on {2}.", propertyName, property.ToString(), appPoolName);
                    return property;
                }
            }
            Log.Write("No value for {0} on {1}.", propertyName, appPoolName);
            // Null is returned both for an unknown pool and for an unknown property name.
            return null;
        }

        /// <summary>
        /// Returns a list of current App Pools
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAppPools()
        {
            Log.Write("Getting list of Application Pools");
            // Only names are copied out, so the list stays usable after the ServerManager is
            // disposed.
            var appPools = new List<string>();
            using (var serverManager = new ServerManager())
            {
                var pools = serverManager.ApplicationPools;
                foreach (var pool in pools)
                {
                    appPools.Add(pool.Name);
                    Log.WriteDebug("Adding {0} to the Application Pool list", pool.Name);
                }
            }
            Log.Write("Done getting list of Application Pools");
            return appPools;
        }

        /// <summary>
        /// App Pool exists
        /// </summary>
        /// <param name="appPoolName"></param>
        /// <returns>True if app pool exists</returns>
        [Logging.CommonAttribute.AvailableAsVariable]
        public static bool AppPoolExists(string appPoolName)
        {
            Log.Write("Checking if application pool {0} exists", appPoolName);
            // Matching ignores case with ordinal comparison, so "defaultapppool" finds
            // "DefaultAppPool". Every call lists all pools through GetAppPools, which opens a
            // ServerManager of its own.
            if (GetAppPools().Any(sAppPool => sAppPool.Equals(appPoolName, StringComparison.OrdinalIgnoreCase)))
            {
                Log.Write("Application pool {0} exists", appPoolName);
                return true;
            }
            Log.Write("Application pool {0} does not exists", appPoolName);
            return false;
        }

        /// <summary>
        /// Add Application Pool
        /// </summary>
        /// <param name="appPoolName"></param>
        /// <returns></returns>
        public static bool Add(string appPoolName)
        {
            bool retVal = false;
            Log.Write($"Start adding app pool: {appPoolName}.");
            // An existing pool makes Add a no-op that returns false, so callers should read false
            // as "not newly added" rather than as a failure.
            if (!AppPoolExists(appPoolName))
            {
                Log.Write("Adding AppPool: {0}", appPoolName);

                using (var serverManager = new ServerManager())
                {
                    // The new pool is created with default settings only; identity and other
                    // settings are set afterwards through SetUserAndPassword or SetAppPoolSetting.
                    serverManager.ApplicationPools.Add(appPoolName);
                    serverManager.CommitChanges();
                    Log.Write("AppPool added: {0}", appPoolName);
                    retVal = true;
                }
            }
            Log.Write($"Done. Result: {retVal}");
            return retVal;
        }

        /// <summary>
        /// Remove App Pool
        /// </summary>
        /// <param name="appPoolName">App pool nane to remove</param>
        public static void Remove(string appPoolName)
        {
            Log.Write("Removing AppPool: {0}", appPoolName);

            using (var serverManager = new ServerManager())
            {
                var appPool = serverManager.ApplicationPools[appPoolName];
                if (appPool != null)
                {
                    serverManager.ApplicationPools.Remove(appPool);
                    serverManager.CommitChanges();
                    Log.Write("AppPool removed: {0}", appPoolName);
                }
            }
        }

        /// <summary>
        /// Sets the application pool user.
        /// </summary>
        /// <param name="appPoolName">Name of the app pool.</param>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public static bool SetUserAndPassword(string appPoolName, string user, string password)
        {
            bool retVal = false;
            try
            {
                Log.Write("Start setting app pool user and password");

                using (var serverManager = new ServerManager())
                {
                    var tmp = serverManager.ApplicationPools[appPoolName];
                    if (tmp != null)
                    {
                        // The identity type is switched to SpecificUser so that the user name and
                        // password below are what IIS uses; all three changes are saved together
                        // by one CommitChanges.
                        tmp.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                        tmp.ProcessModel.UserName = user;
                        tmp.ProcessModel.Password = password;
                        serverManager.CommitChanges();
                        retVal = true;
                    }
                    else
                    {
                        // A missing pool leaves retVal false without throwing; exceptions from the
                        // commit are caught below and also give false.
                        Log.Write($"App Pool '{appPoolName}' does not exist.");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write($"Could not set user for app pool. Ex: {e.Message}");
                retVal = false;
            }
            Log.Write($"Done. Success: {retVal}");
            return retVal;
        }

        /// <summary>
        /// Gets the configured user for the app pool.
        /// </summary>
        /// <param name="appPoolName">Name of the app pool.</param>
        /// <returns></returns>
        public static string GetUser(string appPoolName)
        {
            Log.Write($"Get user for '{appPoolName}'");
            string user;

            using (var serverManager = new ServerManager())
            {
                var tmp = serverManager.ApplicationPools[appPoolName];
                // The pool is used without a null check, so an unknown pool name throws to the
                // caller instead of returning a value.
                user = tmp.ProcessModel.UserName;
            }

            Log.Write($"Username: '{user}'");
            return user;
        }
    }

    /// <summary>
    /// HTTPS bindings on IIS sites. CreateSslBinding uses the other methods here to find a free
    /// port and to detect a binding that already uses the wanted certificate.
    /// </summary>
    public static class Bindings
    {

        /// <summary>
        /// Custom Check SSL Binding and update cert if it's already there
        /// </summary>
        /// <param name="siteName">Site name</param>
        /// <param name="certThumbprint">Certificate Thumbprint</param>
        /// <param name="siteUrl">Site URL</param>
        /// <param name="port">Port to bind to</param>
        /// <param name="forUpdate">Used to determine whether this binding creation is part of a site update i.e. updating SSL cert</param>
        /// <returns></returns>
        public static bool CreateSslBinding(string siteName, string certThumbprint, string siteUrl, int port, bool forUpdate = false)
        {
            bool retVal = false;
            try
            {
                // A port of -1 asks GetOpenPort to choose one. If the site already has an HTTPS
                // binding, GetOpenPort hands back -1 again, and that existing binding's own
                // information then replaces the built string further down.
                if (port == -1)
                {
                    port = GetOpenPort(siteName);
                }
                Log.Write("Bind {0} with {1}", siteName, certThumbprint);

                // The comparison ignores case because GetCertificateHash returns uppercase hex
                // while a thumbprint may be supplied in lowercase. A match returns true before
                // anything is opened or changed.
                var currentThumb = GetCertificateHash(siteName);
                if (!string.IsNullOrEmpty(currentThumb) && currentThumb.Equals(certThumbprint, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Write("Site SSL binding already set to {0}, skipping binding.", certThumbprint);
                    return true;
                }

                Log.Write("Binding does not already exist");

                using (var serverManager = new ServerManager())
                {
                    var sites = serverManager.Sites;

                    foreach (var site in sites)
                    {
                        Log.Write("Checking site: {0}", site.Name);
                        if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Write("Found site match");

                            // If FindCertificate finds nothing, reading Subject throws and the
                            // outer catch logs it and returns false, so no binding is removed
                            // without a replacement.
                            var cert = Certificates.FindCertificate(certThumbprint);
                            Log.Write("Found cert: {0}", cert.Subject);

                            Binding currentBinding = null;

                            // Only the first HTTPS binding on the site is taken as the current
                            // one; any later HTTPS bindings are left as they are.
                            foreach (var bind in site.Bindings)
                            {
                                Log.Write("Checking binding: {0}", bind.BindingInformation);

                                if (bind.Protocol == "https")
                                {
                                    currentBinding = bind;
                                    break;
                                }
                                Log.Write("Binding not HTTPS");
                            }

                            // The binding string has the form address:port:host. With port 443 and
                            // siteUrl "portal.local" it becomes "*:443:portal.local"; when siteUrl
                            // equals the machine name the host part stays empty, giving "*:443:",
                            // which binds all host names.
                            string binding = $"*:{port}:";

                            if (!siteUrl.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                            {
                                binding = $"*:{port}:{siteUrl}";
                            }
                                

                            if (currentBinding != null)
                            {
                                Log.Write("Found existing matching binding '{0}' in IIS", currentBinding.BindingInformation);

                                // During an update the existing HTTPS binding is kept as it is and
                                // true is returned, even though the certificate hash differs from
                                // the one wanted.
                                if (forUpdate)
                                {
                                    Log.Write("For update - No need to recreate the binding with new cert");
                                    return true;
                                }

                                // The old binding's address, port and host are reused, so
                                // replacing the certificate keeps the site on the same endpoint
                                // whatever port and siteUrl were passed.
                                binding = currentBinding.BindingInformation;
                                site.Bindings.Remove(currentBinding);

                                Log.Write("Old binding removed");
                            }

                            // "MY" names the personal certificate store, where the certificate
                            // found by thumbprint is expected to be; the binding stores that
                            // certificate's hash.
                            site.Bindings.Add(binding, cert.GetCertHash(), "MY");

                            //Accept SSL without client certificates
                            var config = serverManager.GetApplicationHostConfiguration();
                            // The section is read for the site's location path, so sslFlags is set
                            // for this site only; "None" lets HTTPS requests through without
                            // client certificates.
                            var section = config.GetSection("system.webServer/security/access", siteName);

                            section["sslFlags"] = "None";

                            // One commit saves the removed binding, the new binding and the
                            // sslFlags change together, so a failure leaves none of them applied.
                            serverManager.CommitChanges();

                            Log.Write("Binding created");

                            retVal = true;

                            // Stops after the first site whose name matches, ignoring case. If no
                            // site matches, retVal stays false.
                            break;
                        }
                        else
                        {
                            Log.Write("Site name '{0}' does not match", site.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged here, not just the message, and the method
                // goes on to return false.
                Log.Write("Could not create/update SSL binding: {0}", ex.ToString());
            }
            Log.Write("Done creating binding");
            return retVal;
        }

        /// <summary>
        /// Gets the certificate hash.
        /// </summary>
        /// <param name="siteName">Name of the site.</param>
        /// <returns></returns>
        [Logging.CommonAttribute.AvailableAsVariable("GetCertificateThumbprint")]
        public static string GetCertificateHash(string siteName)
        {
            Log.Write($"Get the certificate hash for site: {siteName}");
            using (var serverManager = new ServerManager())
            {
                var site = serverManager.Sites[siteName];
                if (site == null)
                    return null;

                // Only the first HTTPS binding is read, matching the one CreateSslBinding would
                // replace.
                foreach (var bind in site.Bindings)
                {
                    if (bind.Protocol == "https")
                    {
                        Log.Write("Done. Certificate hash found.");
                        // BitConverter gives hyphen-separated uppercase pairs, so hash bytes 0x1A,
                        // 0x2B become "1A-2B" and then "1A2B" once the hyphens are removed, the
                        // same form as a certificate thumbprint.
                        return BitConverter.ToString(bind.CertificateHash).Replace("-", string.Empty);
                    }
                }
            }
            Log.Write("Done. No hash found.");
            return null;
        }

        /// <summary>
        /// Find an open IIS port for the desired site
        /// </summary>
        /// <returns>Open port number</returns>
        public static int GetOpenPort(string siteName, bool ssl = true, List<int> reservedPorts = null)
        {
            Log.Write("Try to get open ssl port for site: {0}", siteName);

            // A site that already has an HTTPS binding gets -1, which CreateSslBinding reads as
            // "keep the existing binding's port"; this check runs even when ssl is false.
            if (SslBindingExists(siteName))
                return -1;

            var ports = new List<int>();
            using (var serverManager = new ServerManager())
            {
                // Ports are gathered from every site, including the target site, so a port in use
                // anywhere on the server counts as taken.
                foreach (var site in serverManager.Sites)
                {
                    Log.Write("Checking site: {0}", site.Name);
                    foreach (var binding in site.Bindings)
                    {
                        try
                        {
                            // Binding information is address:port:host, so index 1 is the port. A
                            // binding with no colon throws and is skipped by the empty catch, and
                            // a non-numeric second part simply fails TryParse.
                            if (int.TryParse(binding.BindingInformation.Split(':')[1], out int port))
                            {
                                ports.Add(port);
                            }
                        }
                        catch { }
                    }
                }
            }

            Log.Write("Found {0} ports bound to other sites", ports.Count);

            // Reserved ports are treated like bound ones, so a caller can keep ports it plans to
            // use from being handed out.
            if (reservedPorts != null)
            {
                ports.AddRange(reservedPorts);
            }

            // The standard port is tried first: 443 for SSL, 80 otherwise.
            if (ssl)
            {
                if (!ports.Contains(443))
                {
                    Log.Write("443 port is not bound, using port");
                    return 443;
                }
            }
            else
            {
                if (!ports.Contains(80))
                {
                    Log.Write("80 port is not bound, using port");
                    return 80;
                }
            }

            /* If that didn't return we need to iterate */
            int port1 = ssl ? 4444 : 81;
            Log.Write("443|80 port is bound to other site, start loop to find open port");
            for (var i = port1; i < 5000; i++)
            {
                if (!ports.Contains(i))
                {
                    Log.Write("Found open port to use: {0}", i);
                    return i;
                }
            }
            Log.Write("Could not find any open ports to use");
            return -100;
        }

        /// <summary>
        /// Check whether an existing SSL binding exists for this site.
        /// </summary>
        /// <param name="siteName">Name of the site</param>
        /// <returns></returns>
        public static bool SslBindingExists(string siteName)
        {
            using (var serverManager = new ServerManager())
            {
                foreach (var site in serverManager.Sites)
                {
                    Log.Write("Checking site: {0}", site.Name);
                    // The site name is compared ignoring case, and any HTTPS binding at all
                    // counts, whatever its port or certificate.
                    if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (var binding in site.Bindings)
                        {
                            if (binding.Protocol == "https")
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Remove the SSL binding on the specified port
        /// </summary>
        /// <param name="sitename">Site name</param>
        /// <param name="port">Binding port to remove</param>
        public static void RemoveSslBinding(string sitename, int port)
        {
            using (var serverManager = new ServerManager())
            {
                var site = serverManager.Sites[sitename];
                // Only the first HTTPS binding whose binding information contains the port number
                // as text is removed. An unknown site gives null through the null-conditional, and
                // then nothing is changed.
                var binding = site?.Bindings.FirstOrDefault(binding => binding.Protocol.Equals("https", StringComparison.OrdinalIgnoreCase) && binding.BindingInformation.Contains(port.ToString()));

                if(binding != null)
                {
                    site.Bindings.Remove(binding);
                    serverManager.CommitChanges();
                }
            }
        }
    }
}
