using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.DirectoryServices;
using System.Reflection;

using Microsoft.Web.Administration;

namespace SourceCode.DeploymentTasks.Deployment.FormsGenerationClientEvent
{
    class FormsGenWebFunctions
    {
        /// <summary>
        /// Set once by the constructor. True selects the ServerManager branch in GetSiteIDfromURL
        /// and CreateVirtualDirectory, and false selects the metabase branch; the IIS6-prefixed
        /// public methods do not look at it.
        /// </summary>
        bool iis7 = false;

        public FormsGenWebFunctions()
        {
            iis7 = IsIIS7ManagementToolsInstalled();
        }

        #region Check for IIS

        /// <summary>
        /// Returns true only when IIS 7 or later is detected and Microsoft.Web.Administration can
        /// be loaded. It first queries IIsWebInfo in the WMI MicrosoftIISv2 namespace. If that
        /// query throws, for example when the namespace is not present, it falls back to the
        /// MajorVersion value under the Inetstp registry key. Every failure path returns false
        /// rather than throwing.
        /// </summary>
        public bool IsIIS7ManagementToolsInstalled()
        {
            try
            {
                ManagementScope scope = new ManagementScope(
                    "\\\\" + System.Environment.MachineName + "\\root\\MicrosoftIISv2");
                try
                {
                    ObjectQuery query
                        = new ObjectQuery("SELECT * FROM IIsWebInfo");

                    EnumerationOptions enumeration = new EnumerationOptions();
                    // Caps the WMI enumeration at one minute so a stalled provider cannot hold up
                    // the constructor indefinitely.
                    enumeration.Timeout = new TimeSpan(0, 1, 0);
                    ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, query, enumeration);

                    foreach (ManagementObject mo in mos.Get())
                    {
                        // The WMI path accepts version 7 exactly. The first object with any other
                        // version reaches the break below, and the method returns false, whereas
                        // the registry fallback accepts 7 or higher. A property that does not
                        // unbox to int throws into the inner catch, which moves on to the registry
                        // check.
                        if ((int)mo["MajorIIsVersionNumber"] == 7)
                        {
                            try
                            {
                                // LoadWithPartialName gives null when the assembly cannot be
                                // found. Calling Equals on that null throws, and the catch turns
                                // it into false, so true here means the assembly actually loaded.
                                if (!Assembly.LoadWithPartialName("Microsoft.Web.Administration").Equals(null))
                                { return true; }
                            }
                            catch { return false; }

                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch
                {
                    try
                    {
                        string WebAdminSubKey = @"Software\Microsoft\Inetstp";
                        string ValueKey = "MajorVersion";
                        // A missing key or value makes OpenSubKey or GetValue yield null, and the
                        // dereference then throws into the catch below, which returns false.
                        int IISversion = Convert.ToInt32(Registry.LocalMachine.OpenSubKey(WebAdminSubKey).GetValue(ValueKey).ToString());
                        if (IISversion >= 7)
                        {
                            try
                            {
                                if (!Assembly.LoadWithPartialName("Microsoft.Web.Administration").Equals(null))
                                { return true; }
                            }
                            catch { return false; }
                        }
                    }
                    catch { return false; }
                    return false;
                }
            }
            catch { return false; }

            return false;
        }

        /// <summary>
        /// Normalises the URL with EnsurePort and then asks the branch chosen by iis7. The IIS 7
        /// branch yields "-1" when no binding matches, while the IIS 6 branch yields an empty
        /// string, so the not-found value depends on the server.
        /// </summary>
        [System.EnterpriseServices.Description("Returns a site ID from a URL")]
        public string GetSiteIDfromURL(string sUrl)
        {
            sUrl = EnsurePort(sUrl);

            if (iis7)
            { return IIS7GetSiteIDfromURL(sUrl).ToString(); }

            return IIS6GetSiteIDfromURL(sUrl);
        }

        /// <summary>
        /// Dispatches on iis7. On IIS 6 sWebVirtualName is appended under Root as given, while on
        /// IIS 7 it is split on backslashes into nested levels.
        /// </summary>
        public bool CreateVirtualDirectory(int iSiteID, string sWebFileDir, string sWebVirtualName)
        {
            if (!iis7)
            {
                return IIS6CreateVirtualDirectory(iSiteID, sWebFileDir, sWebVirtualName);
            }
            else
            {
                return IIS7CreateVirtualDirectory(iSiteID, sWebFileDir, sWebVirtualName);
            }
        }

        string EnsurePort(string url)
        {
            string protocol = string.Empty;
            string[] workingString = url.Split(new string[] { "//" }, StringSplitOptions.None);
            string subString = string.Empty;
            string hostName = string.Empty;
            if (workingString.Length > 1)
            {
                protocol = workingString[0];
                subString = workingString[1];

                string[] pieces = subString.Split(':');

                if (pieces.Length == 1)
                {
                    //could be no port or a uri added
                    int idx = pieces[0].IndexOf('/');
                    // This value is kept only in the idx == 0 case; the other two branches
                    // recompute hostName.
                    hostName = pieces[0] + ":" + IIS6DetermineDefaultPort(protocol);
                    if (idx == 0)
                    {
                        //could be no port
                        url = protocol + @"//" + hostName;
                    }
                    else if (idx > -1)
                    {
                        // Inserts the port just before the first '/', keeping the path after it
                        // intact.
                        hostName = pieces[0].Insert(idx, @":" + IIS6DetermineDefaultPort(protocol));
                        url = protocol + "//" + hostName;
                    }
                    else
                    {
                        hostName = pieces[0] + ":" + IIS6DetermineDefaultPort(protocol);
                        url = protocol + "//" + hostName;
                    }

                }
                else if (pieces.Length > 1)
                {
                    url = protocol + "//" + subString; //we have a port and and maybe a uri, no further checks needed
                }

            }
            else
            {
                throw new Exception("Url is in the wrong format. Could not determine protocol http:// or https://");
            }
            return url;
            
        }

        public bool IIS6CreateVirtualDirectory(Int32 iSiteID, String sWebFileDir, String sWebVirtualName)
        {
            return IIS6CreateVirtualDirectory("localhost", iSiteID, sWebFileDir, sWebVirtualName);
        }

        /// <summary>
        /// Returns "443" for a protocol that starts with "https:" in any letter case. It returns
        /// "80" for everything else, including null, empty, or other schemes such as "ftp:".
        /// </summary>
        string IIS6DetermineDefaultPort(string protocol)
        {
            if(!string.IsNullOrEmpty(protocol))
            {
                if(protocol.ToLower().StartsWith("https:"))
                {
                    return "443";
                }
                else if (protocol.ToLower().StartsWith("http:"))
                {
                    return "80";                    
                }

                return "80";
            }

            return "80";
        }

        /// <summary>
        /// Returns false without touching the metabase when the site ID is not a web server under
        /// the local W3SVC. If the virtual directory already exists with the same physical path, it
        /// returns true at once. If the path differs, the path is rewritten first, and the method
        /// then still goes on to the Create call below. Any exception during creation or during the
        /// default-document copy becomes false.
        /// </summary>
        public bool IIS6CreateVirtualDirectory(string sIP, Int32 iSiteID, String sWebFileDir, String sWebVirtualName)
        {
            System.EnterpriseServices.Internal.IISVirtualRoot iisVirtualRoot = new System.EnterpriseServices.Internal.IISVirtualRoot();
            bool retValue = true;
            String errString = null;

            if (!IIS6SiteIDExists(iSiteID))
            {
                return false;
            }

            DirectoryEntry dir = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + sWebVirtualName);

            if (IIS6VirtualDirectoryExists(dir))
            {
                // The comparison is ordinal and case-sensitive, so paths that differ only in
                // letter case or a trailing separator count as different and trigger the path
                // update.
                if (sWebFileDir.Equals(IIS6GetPath(iSiteID, sWebVirtualName)))
                {
                    //If virtual dir is already there and points to the right location then just return that it is all good
                    return true;
                }
                else
                {
                    // Path needs updating, assuming I am the owner of this virtual directory.
                    IIS6SetPath(iSiteID, sWebVirtualName, sWebFileDir);
                }
            }

            //###STEP 1: Create the virtual directory.
            try
            {
                // The IIS 6 Create reports problems through errString rather than by throwing. The
                // retValue flag is set from whether errString holds any text.
                iisVirtualRoot.Create("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root", sWebFileDir, sWebVirtualName, out errString);

                retValue = string.IsNullOrEmpty(errString);

                if (retValue)
                {
                    //### STEP 2: Copy the default documents of the web server into the new virtual directory.
                    DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
                    // The default-document list is always read from the localhost service node,
                    // whatever sIP names. It is then written as a single string onto the new
                    // directory node.
                    Object objDefDoc = w3svc.Invoke("Get", new object[] { "DefaultDoc" });

                    DirectoryEntry dirTo = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + sWebVirtualName);

                    dirTo.Invoke("Put", new object[] { "DefaultDoc", objDefDoc.ToString() });
                }
            }
            catch
            {
                retValue = false;
            }

            return retValue;
        }

        public void IIS6SetPath(Int32 iSiteID, String vDir, String sPath)
        {
            IIS6SetPath("localhost", iSiteID, vDir, sPath);
        }

        /// <summary>
        /// A null or empty vDir targets the site's Root node itself; otherwise the named child of
        /// Root is targeted. Nothing here catches errors, so binding to a missing node throws to
        /// the caller from the property access or the commit.
        /// </summary>
        public void IIS6SetPath(String sIP, Int32 iSiteID, String vDir, String sPath)
        {
            DirectoryEntry vd = null;
            if(String.IsNullOrEmpty(vDir))
            {
                //set the default website path
                vd = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                //set the virtualdir path
                vd = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            
            // Replaces the value of the Path property, and CommitChanges writes it to the metabase.
            vd.Properties["Path"].Value = sPath;
            vd.CommitChanges();
        }

        public String IIS6GetPath(Int32 iSiteID, String vDir)
        {
            return IIS6GetPath("localhost", iSiteID, vDir);
        }

        /// <summary>
        /// Chooses the node the same way as IIS6SetPath. Errors from binding to a missing node are
        /// not caught and reach the caller.
        /// </summary>
        public String IIS6GetPath(String sIP, Int32 iSiteID, String vDir)
        {
            DirectoryEntry vd = null;
            if (String.IsNullOrEmpty(vDir))
            {
                //get the default website path
                vd = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root");
            }
            else
            {
                //get the virtualdir path
                vd = new DirectoryEntry("IIS://" + sIP + "/W3SVC/" + iSiteID.ToString() + "/Root/" + vDir);
            }
            return vd.Properties["Path"].Value.ToString();
        }

        /// <summary>
        /// Uses RefreshCache as an existence probe, because loading the properties of a metabase
        /// path that does not exist throws. Any exception, whatever its cause, is reported as
        /// false.
        /// </summary>
        public bool IIS6VirtualDirectoryExists(DirectoryEntry dir)
        {
            try
            {
                dir.RefreshCache();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }

        public bool IIS6SiteIDExists(Int32 sSiteId)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            return IIS6SiteIDExists(sSiteId, w3svc);
        }

        /// <summary>
        /// Scans the children of the given W3SVC entry for an IIsWebServer whose name equals the
        /// decimal ID; for example, ID 1 matches the child named "1". Children of other schema
        /// classes are skipped, and enumeration errors give false.
        /// </summary>
        public bool IIS6SiteIDExists(Int32 sSiteId, DirectoryEntry W3SVC)
        {
            try
            {
                foreach (DirectoryEntry site in W3SVC.Children)
                {
                    //is this a website record and check to see if the id matches
                    if (site.SchemaClassName == "IIsWebServer" && sSiteId.ToString() == site.Name.ToString())
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public string IIS6GetSiteIDfromURL(string sUrl)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
            return IIS6GetSiteIDfromURL(sUrl, w3svc);
        }

        public string IIS6GetSiteIDfromURL(string sUrl, DirectoryEntry entry)
        {
            foreach (DirectoryEntry site in entry.Children)
            {
                //is this a website record
                if (site.SchemaClassName == "IIsWebServer")
                {
                    //record the site id
                    string id = site.Name.ToString();

                    //get all the url's for the found site id
                    foreach (var url in IIS6ListSiteURLs(id))
                    {
                        //grab the port so we can append it to the url
                        string port = IIS6GetSitePort(Convert.ToInt32(site.Name));

                        // The port text is appended raw, such as ":80:". When IIS6GetSitePort
                        // returns null, the concatenation adds nothing and the second test repeats
                        // the first.
                        if (sUrl.StartsWith(url, StringComparison.OrdinalIgnoreCase) || (sUrl + port).StartsWith(url, StringComparison.OrdinalIgnoreCase))
                        {
                            return id;
                        }
                    }
                }
            }
            return "";
        }

        public List<string> IIS6ListSiteURLs(string sID)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
            return IIS6ListSiteURLs(sID, w3svc);
        }

        public string IIS6GetSitePort(Int32 iSiteID)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            return IIS6GetSitePort(iSiteID, w3svc);
        }

        public string IIS6GetSitePort(Int32 iSiteID, DirectoryEntry W3SVC)
        {
            string sPort = null;
            try
            {
                foreach (DirectoryEntry site in W3SVC.Children)
                {
                    //is this a website record and check to see if the id matches
                    if (site.SchemaClassName == "IIsWebServer" && iSiteID.ToString() == site.Name.ToString())
                    {
                        //the value returned is as follows 127.0.0.1:80:
                        try
                        {
                            sPort = site.Properties["ServerBindings"][0].ToString();
                            string[] parts = sPort.Split(':');
                            //only substring if not localhost
                            if (parts.Length > 2)
                            {
                                sPort = ":" + parts[1] + ":";
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return sPort;
        }

        public List<string> IIS6ListSiteURLs(string sID, DirectoryEntry entry)
        {
            List<string> uris = new List<string>();

            foreach (DirectoryEntry site in entry.Children)
            {
                if (site.SchemaClassName == "IIsWebServer" && sID == site.Name.ToString())
                {
                    //I know it looks bad, but we don't know 1) if we have bindings or securebindings.  2) if we have a mixture of strings.  3) if they use IP addresses or not
                    //we parse for each property with a switch.  There is a small overlap in client authentication and host header.  Favor host header for that one.
                    //9/2011 - ADDED CONDITIONALS FOR IP ADDRESSES / NETLB

                    for (int i = 0; i < site.Properties["ServerBindings"].Count; i++)
                    {
                        string[] bindings = site.Properties["ServerBindings"][i].ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (bindings.Length > 2)
                        {
                                uris.Add("http://" + bindings[bindings.Length - 1]);
                        }
                        else if (bindings.Length > 1 && bindings[0].Split('.').Length == 4) //entry without host header and port only but is an ip address
                        {
                            uris.Add("http://" + bindings[bindings.Length - 2] + ":" + bindings[bindings.Length - 1]);
                        }
                        else if (bindings.Length > 1)
                        {
                                uris.Add("http://" + bindings[bindings.Length - 1]);
                        }
                        else
                        {
                            // A single part is a bare port such as ":80:". The URL then comes from
                            // IIS6GetSiteURLfromID, which rebuilds it from the site's
                            // ServerComment and scans W3SVC again.
                            uris.Add(IIS6GetSiteURLfromID(sID));
                        }
                    }

                    for (int j = 0; j < site.Properties["SecureBindings"].Count; j++)
                    {
                        string[] secbindings = site.Properties["SecureBindings"][j].ToString().Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (secbindings.Length > 2)
                        {
                                uris.Add("https://" + secbindings[secbindings.Length - 1]);
                        }
                        else if (secbindings.Length > 1 && secbindings[0].Split('.').Length == 4) //entry without host header and port only but is an ip address
                        {
                            uris.Add("https://" + secbindings[secbindings.Length - 2] + ":" + secbindings[secbindings.Length - 1]);
                        }
                        else
                        {
                                uris.Add("https://" + System.Environment.MachineName + ":" + secbindings[secbindings.Length - 1]);
                        }
                    }
                }
            }

            return uris;
        }

        public string IIS6GetSiteURLfromID(string sID)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/W3SVC");
            return IIS6GetSiteURLfromID(sID, w3svc);
        }

        public string IIS6GetSiteURLfromID(string sID, DirectoryEntry entry)
        {
            foreach (DirectoryEntry site in entry.Children)
            {
                if (site.SchemaClassName == "IIsWebServer" && sID == site.Name.ToString())
                {
                    string sUrl = "";
                    string hostName = IIS6GetSiteHostHeader(site.Properties["ServerComment"].Value.ToString());
                    string sPort = IIS6GetSitePort(site.Properties["ServerComment"].Value.ToString());
                    string sSecurePort = IIS6GetSecurePort(site.Properties["ServerComment"].Value.ToString());
                    if (hostName == "")
                    {
                        if (sSecurePort != "")
                        {
                            if(site.AuthenticationType == AuthenticationTypes.Encryption)
                            {
                                sUrl = "https://" + System.Environment.MachineName + sSecurePort;
                            }
                            else
                            {
                                sUrl = "http://" + System.Environment.MachineName + sPort;    
                            }
                        }
                        else
                            sUrl = "http://" + System.Environment.MachineName + sPort;
                    }
                    else
                    {
                        if (sSecurePort != "")
                        {
                            if(site.AuthenticationType == AuthenticationTypes.Encryption)
                            {
                                sUrl = "https://" + hostName + sSecurePort;
                            }
                            else
                            {
                                sUrl = "http://" + hostName + sPort;    
                            }
                        }
                        else
                            sUrl = "http://" + hostName + sPort;
                    }

                    return sUrl;
                }
            }
            return "";
        }

        public string IIS6GetSiteHostHeader(string sSiteName)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            return IIS6GetSiteHostHeader(sSiteName, w3svc);                    
        }

        /// <summary>
        /// Takes the text after the last ':' of the first ServerBinding, which is empty for a
        /// binding like ":80:". Sites are matched by ServerComment and the loop never stops early,
        /// so when several sites share a comment the last one wins. An error, such as a site with
        /// no bindings, leaves the value found so far.
        /// </summary>
        public string IIS6GetSiteHostHeader(string sSiteName, DirectoryEntry W3SVC)
        {
            string hostName = "";
            try
            {
                foreach (DirectoryEntry site in W3SVC.Children)
                {
                    //is this a website record and check to see if the comment matches
                    if (site.SchemaClassName == "IIsWebServer" && sSiteName == site.Properties["ServerComment"].Value.ToString())
                    {
                        hostName = site.Properties["ServerBindings"][0].ToString();
                        hostName = hostName.Substring(hostName.LastIndexOf(':') + 1);
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return hostName;
        }

        public string IIS6GetSitePort(string sSiteName)
        {
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            return IIS6GetSitePort(sSiteName, w3svc);      
        }

        public string IIS6GetSitePort(string sSiteName, DirectoryEntry W3SVC)
        {
            string sPort = string.Empty;
            try
            {
                foreach (DirectoryEntry site in W3SVC.Children)
                {
                    //is this a website record and check to see if the comment matches
                    if (site.SchemaClassName == "IIsWebServer" && sSiteName == site.Properties["ServerComment"].Value.ToString())
                    {
                        sPort = site.Properties["ServerBindings"][0].ToString();
                        sPort = sPort.Substring(0, sPort.LastIndexOf(':')).ToString();
                        string[] c = sPort.Split(':');
                        sPort = ":" + c[c.Length - 1];
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error retrieving SiteID");
            }
            return sPort;
        }

        public string IIS6GetSecurePort(string sSiteName)
        {            
            DirectoryEntry w3svc = new DirectoryEntry("IIS://localhost/w3svc");
            return IIS6GetSecurePort(sSiteName, w3svc);
        }

        public string IIS6GetSecurePort(string sSiteName, DirectoryEntry W3SVC)
        {
            string sPort = "";
            try
            {
                foreach (DirectoryEntry site in W3SVC.Children)
                {
                    //is this a website record and check to see if the comment matches
                    if (site.SchemaClassName == "IIsWebServer" && sSiteName == site.Properties["ServerComment"].Value.ToString())
                    {
                        sPort = site.Properties["SecureBindings"][0].ToString();
                        sPort = sPort.Substring(0, sPort.Length - 1); //strip off the last :
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return sPort;
        }

        /// <summary>
        /// Splits sWebVirtualName on backslashes and walks the levels; for example, Forms\Client
        /// checks "/Forms" and then "/Forms/Client". Each missing level is added as an application
        /// on the site whose Id equals ID, and every added level gets the same physical path
        /// sWebFileDir. Changes are committed only when the site is found, and the result is then
        /// true; it is false when no site has this ID.
        /// </summary>
        public bool IIS7CreateVirtualDirectory(Int32 ID, String sWebFileDir, String sWebVirtualName)
        {
            string[] pieces = sWebVirtualName.Split('\\');
            string vdir = "";

            using (ServerManager mgr = new ServerManager())
            {
                foreach (Site site in mgr.Sites)
                {
                    if (site.Id == ID)
                    {
                        for (int i = 0; i < pieces.Length; i++)
                        {
                            vdir = vdir + "/" + pieces[i];
                            if (site.Applications[vdir] == null)
                            {
                                site.Applications.Add(vdir, sWebFileDir);
                            }
                        }

                        mgr.CommitChanges();
                        return true;
                    }
                }
            }

            return false;
        }

        private int IIS7GetSiteIDfromURL(string sURL)
        {
            int siteid = -1;
            using (ServerManager mgr = new ServerManager())
            {                
                foreach(Site site in mgr.Sites)
                {
                    foreach(Binding bind in site.Bindings)
                    {
                        if (sURL.ToLower().StartsWith(IIS7GetUrlFromBinding(bind).ToLower()) || IIS7GetUrlFromBinding(bind).ToLower().StartsWith(sURL.ToLower()))
                        {
                            if (sURL.ToLower().Contains(":" + IIS7GetPortFromBinding(bind) + "/") || sURL.ToLower().EndsWith(":" + IIS7GetPortFromBinding(bind)))
                            {
                                siteid = Convert.ToInt32(site.Id);
                                return siteid;
                            }                            
                        }
                    }
                }
            }
            return siteid;
        }

        /// <summary>
        /// With three or more colon parts the second is the port; for example, "*:8080:forms" gives
        /// "8080". Fewer parts give "80" whatever the protocol.
        /// </summary>
        string IIS7GetPortFromBinding(Binding b)
        {
            string [] pieces = b.BindingInformation.ToString().Split(':');
            if (pieces.Length > 2)
            {
                return pieces[1];
            }
            else
            {
                return "80";
            }
        }

        string IIS7GetUrlFromBinding(Binding b)
        {
            string[] pieces = b.BindingInformation.ToString().Split(':');
            string sHost = string.Empty;
            string sProtocol = b.Protocol.ToString();

            if (pieces.Length > 2 && !pieces[2].Equals(string.Empty))
            {
                sHost = pieces[2].ToString();
            }
            else
            {
                if (pieces.Length > 1)
                {
                    if(pieces[0].Equals("*") || string.IsNullOrEmpty(pieces[0]))
                    {
                        sHost = Environment.MachineName;
                    }
                    else
                    {
                        sHost = pieces[0].ToString();
                    }
                }
                else
                {
                    sHost = pieces[0].ToString();
                }
            }

            if (pieces.Length > 2)
            {
                return sProtocol + "://" + sHost + ":" + pieces[1];
            }
            else
            {
                return sProtocol + "://" + sHost + ":80";
            }
        }

        #endregion
    }
}
