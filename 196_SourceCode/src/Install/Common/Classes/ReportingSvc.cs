/*
 * Finds the Reporting Services instances on the local machine through WMI and keeps each
 * instance's configuration settings as a string map keyed by instance name. The constructor calls
 * populateSSRSInstances once per provider version, in the order V9, V10, V11, V12, V16. Each call
 * gets the configuration-setting class through getServerClass and passes it to iterateInstances.
 * iterateInstances copies every property of every instance into _instancesDict and, for V10 and
 * later, adds report server URLs read by getV10ReportServerUrls. Problems are collected into
 * message strings instead of being thrown. GetInstanceProperty reads the finished map, and the
 * static WMIIsInstalled runs the same namespace discovery without building it.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Services = SourceCode.Install.Windows.Services;

namespace SourceCode.Install.Common.Classes
{
    public class ReportingSvc
    {
        //2005
        private static string _wmiNamespace9 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\v9\Admin";
        /// <summary>
        /// The v9 namespace and class paths are used as they are. The later pairs hold a {0} slot
        /// that is filled with each namespace name from getSql2008NsInstances: a name "RS_A" gives
        /// \\localhost\root\Microsoft\SqlServer\ReportServer\RS_A\v10\Admin.
        /// </summary>
        private static string _wmiRSClass9 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\v9\admin:MSReportServer_ConfigurationSetting";
        //2008
        private static string _wmiNamespace10 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v10\Admin";
        private static string _wmiRSClass10 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v10\admin:MSReportServer_ConfigurationSetting";
        //2012
        private static string _wmiNamespace11 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v11\Admin";
        private static string _wmiRSClass11 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v11\admin:MSReportServer_ConfigurationSetting";
        //2014
        private static string _wmiNamespace12 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v12\Admin";
        private static string _wmiRSClass12 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v12\admin:MSReportServer_ConfigurationSetting";
        //2016
        private static string _wmiNamespace16 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v13\Admin";
        /// <summary>
        /// The V16 pair points at the v13 paths, and the V16 branches elsewhere use the same v13
        /// text.
        /// </summary>
        private static string _wmiRSClass16 = @"\\localhost\root\Microsoft\SqlServer\ReportServer\{0}\v13\admin:MSReportServer_ConfigurationSetting";

        /// <summary>
        /// Outer key is the instance's InstanceName property value. The inner map holds every WMI
        /// property as a string, and for V10 and later also VirtualDirectory, ReportServerUrl and
        /// ReportServerSSLUrl.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _instancesDict;
        public Dictionary<string, Dictionary<string, string>> Instances
        {
            get { return _instancesDict; }
            set { _instancesDict = value; }
        }

        /// <summary>
        /// Msg2005 receives the log of the V9 pass. Msg2008 is written by each of the four later
        /// passes in turn, so after construction it holds the V16 pass's log.
        /// </summary>
        public string Msg2005 = string.Empty;
        public string Msg2008 = string.Empty;

        public ReportingSvc()
        {
            bool ssrs2005 = false;
            bool ssrs2008 = false;
            bool ssrs2012 = false;
            bool ssrs2014 = false;
            bool ssrs2016 = false;
            _instancesDict = new Dictionary<string, Dictionary<string, string>>();
            // Order matters: iterateInstances skips an instance name that is already in the map,
            // so an instance found by an earlier version keeps that earlier entry.
            ssrs2005 = populateSSRSInstances(_instancesDict, SSRS_WMI_Version.V9, out Msg2005);
            ssrs2008 = populateSSRSInstances(_instancesDict, SSRS_WMI_Version.V10, out Msg2008);
            ssrs2012 = populateSSRSInstances(_instancesDict, SSRS_WMI_Version.V11, out Msg2008);
            ssrs2014 = populateSSRSInstances(_instancesDict, SSRS_WMI_Version.V12, out Msg2008);
            ssrs2016 = populateSSRSInstances(_instancesDict, SSRS_WMI_Version.V16, out Msg2008);
            // A pass returns false only when an exception escapes it, so this throws only when all
            // five passes hit an exception.
            if (!ssrs2005 && !ssrs2008 && !ssrs2012 && !ssrs2014 && !ssrs2016)
            {
                throw new Exception("No SSRS WMI providers could be found for either SQL Reporting Services 2005 or 2008. Msg_2005: " + Msg2005 + " Msg_2008: " + Msg2008);
            }
        }

        /// <summary>
        /// Reads every instance of the given configuration-setting class into instancesDict and
        /// returns a log of the problems in msg. A failure on one instance is caught and logged, so
        /// the remaining instances are still read. A failure while enumerating ends the whole loop
        /// in the outer catch.
        /// </summary>
        private void iterateInstances(ManagementClass serverClass, SSRS_WMI_Version WMIVersion, Dictionary<string, Dictionary<string, string>> instancesDict, out string msg)
        {
            msg = string.Empty;
            ManagementObjectCollection rsCollection = null;
            try
            {
                rsCollection = serverClass.GetInstances();
                foreach (ManagementObject rsObject in rsCollection)
                {
                    string instanceName = string.Empty;
                    try
                    {
                        if (rsObject != null)
                        {
                            Dictionary<string, string> instanceDict = new Dictionary<string, string>();
                            bool b2008 = false;

                            foreach (PropertyData props in rsObject.Properties)
                            {
                                if (props != null)
                                {
                                    if (props.Name.Equals("Version"))
                                    {
                                        // A Version value such as "10.50.x" has Major 10 and flags
                                        // the instance. A null or unparsable value throws, which
                                        // drops this instance through the per-instance catch.
                                        if (new System.Version(props.Value.ToString()).Major == 10)
                                        {
                                            b2008 = true;
                                        }
                                    }

                                    if (props.Name.Equals("InstanceName"))
                                    {
                                        instanceName = props.Value.ToString();
                                    }
                                    // Null values are stored as empty strings. Dictionary.Add
                                    // would throw if a property name appeared twice for one
                                    // instance.
                                    instanceDict.Add(props.Name, props.Value != null ? props.Value.ToString() : string.Empty);
                                }
                                else
                                {
                                    msg += Environment.NewLine + " At least one property returned for at least one instance returned for the WMI provider with namespace " + serverClass.ClassPath.NamespacePath + " is null.";
                                }
                            }
                            // The indexer throws KeyNotFoundException when the instance has no
                            // WebSite property. The per-instance catch logs that and skips the
                            // instance. For the V9 pass, an empty WebSite also marks the instance
                            // as not being a v9 one.
                            if (WMIVersion == SSRS_WMI_Version.V9 && string.IsNullOrEmpty(instanceDict["WebSite"]))
                            {
                                b2008 = true;
                            }

                            // The first entry recorded for a name wins. A later pass that sees the
                            // same name adds nothing and does not fetch URLs.
                            if (!instancesDict.ContainsKey(instanceName))
                            {
                                // b2008 is consulted only in the V9 pass, where flagged instances
                                // are left out. The later versions add every new instance
                                // regardless of the flag.
                                if (WMIVersion == SSRS_WMI_Version.V9 && !b2008)
                                {
                                    instancesDict.Add(instanceName, instanceDict);
                                }
                                else if (WMIVersion == SSRS_WMI_Version.V10)
                                {
                                    // Copies VirtualDirectoryReportServer under the key
                                    // VirtualDirectory. A missing source key throws and drops the
                                    // instance.
                                    instanceDict.Add("VirtualDirectory", instanceDict["VirtualDirectoryReportServer"]);
                                    // Turns the setting class path into the instance class path.
                                    // For example,
                                    // ...\RS_A\v10\admin:MSReportServer_ConfigurationSetting
                                    // becomes ...\RS_A\v10:MSReportServer_Instance. string.Replace
                                    // is case-sensitive, so this depends on the path keeping the
                                    // lowercase "admin" text used in _wmiRSClass10.
                                    string ns = serverClass.ClassPath.Path.Replace(@"v10\admin:MSReportServer_ConfigurationSetting", "v10:MSReportServer_Instance");
                                    string msg2008 = string.Empty;
                                    string[] urls = getV10ReportServerUrls(ns, instanceName, out msg2008);
                                    msg += msg2008;
                                    urls[0] = urls[0].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    urls[1] = urls[1].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    // Both URL keys are always added for V10 and later, as empty
                                    // strings when no URLs were returned.
                                    instanceDict.Add("ReportServerUrl", urls[0]);
                                    instanceDict.Add("ReportServerSSLUrl", urls[1]);
                                    instancesDict.Add(instanceName, instanceDict);
                                }
                                else if (WMIVersion == SSRS_WMI_Version.V11)
                                {
                                    // The V11 branch, like the V12 and V16 branches below, repeats
                                    // the V10 steps with only the version segment of the path
                                    // changed.
                                    instanceDict.Add("VirtualDirectory", instanceDict["VirtualDirectoryReportServer"]);
                                    string ns = serverClass.ClassPath.Path.Replace(@"v11\admin:MSReportServer_ConfigurationSetting", "v11:MSReportServer_Instance");
                                    string msg2008 = string.Empty;
                                    string[] urls = getV10ReportServerUrls(ns, instanceName, out msg2008);
                                    msg += msg2008;
                                    urls[0] = urls[0].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    urls[1] = urls[1].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    instanceDict.Add("ReportServerUrl", urls[0]);
                                    instanceDict.Add("ReportServerSSLUrl", urls[1]);
                                    instancesDict.Add(instanceName, instanceDict);
                                }
                                else if (WMIVersion == SSRS_WMI_Version.V12)
                                {
                                    instanceDict.Add("VirtualDirectory", instanceDict["VirtualDirectoryReportServer"]);
                                    string ns = serverClass.ClassPath.Path.Replace(@"v12\admin:MSReportServer_ConfigurationSetting", "v12:MSReportServer_Instance");
                                    string msg2008 = string.Empty;
                                    string[] urls = getV10ReportServerUrls(ns, instanceName, out msg2008);
                                    msg += msg2008;
                                    urls[0] = urls[0].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    urls[1] = urls[1].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    instanceDict.Add("ReportServerUrl", urls[0]);
                                    instanceDict.Add("ReportServerSSLUrl", urls[1]);
                                    instancesDict.Add(instanceName, instanceDict);
                                }
                                else if (WMIVersion == SSRS_WMI_Version.V16)
                                {
                                    instanceDict.Add("VirtualDirectory", instanceDict["VirtualDirectoryReportServer"]);
                                    // V16 replaces v13 text, matching _wmiRSClass16.
                                    string ns = serverClass.ClassPath.Path.Replace(@"v13\admin:MSReportServer_ConfigurationSetting", "v13:MSReportServer_Instance");
                                    string msg2008 = string.Empty;
                                    string[] urls = getV10ReportServerUrls(ns, instanceName, out msg2008);
                                    msg += msg2008;
                                    urls[0] = urls[0].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    urls[1] = urls[1].Replace("/" + instanceDict["VirtualDirectory"], string.Empty);
                                    instanceDict.Add("ReportServerUrl", urls[0]);
                                    instanceDict.Add("ReportServerSSLUrl", urls[1]);
                                    instancesDict.Add(instanceName, instanceDict);
                                }
                            }
                        }
                        else
                        {
                            // A null instance object is logged and skipped.
                            msg += Environment.NewLine + " At least one instance returned for the WMI provider with namespace " + serverClass.ClassPath.NamespacePath + " is null.";
                        }
                    }
                    catch (Exception ex)
                    {
                        msg += Environment.NewLine + "Exception occurred while reading properties for instance: " + instanceName + " Exception: " + ex.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only enumeration-level failures reach here, and they are logged with a stack
                // trace.
                msg += Environment.NewLine + " Exception: " + ex.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace;
            }
            finally
            {
                try
                {
                    // When GetInstances threw, rsCollection is still null. Dispose then raises
                    // NullReferenceException, which the empty catch swallows.
                    rsCollection.Dispose();
                    rsCollection = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns a two-element array: [0] is the first URL and [1] is the second URL, or empty.
        /// Elements stay empty if the instance is not found or an error occurs.
        /// </summary>
        private string[] getV10ReportServerUrls(string ns, string instanceName, out string msg)
        {
            msg = string.Empty;
            // Both slots start empty and the array is returned even after a failure, so callers
            // can always index [0] and [1].
            string[] urls = new string[] { string.Empty, string.Empty };
            ManagementClass serverClass = null;
            try
            {
                string instance = string.Empty;
                // Connects to the namespace part of ns. Connect throws when that namespace is
                // absent, and the catch below logs it with the URLs still empty.
                ManagementScope testNamespace = new ManagementScope(ns.Replace("v10:MSReportServer_Instance", "v10"));
                testNamespace.Connect();
                // Get binds the class and throws when it does not exist in the namespace.
                serverClass = new ManagementClass(ns);
                serverClass.Get();
                if (serverClass != null)
                {
                    // Reads only the InstanceName property of each instance and compares it to
                    // instanceName without regard to case.
                    foreach (ManagementObject rsObject in serverClass.GetInstances())
                    {
                        foreach (PropertyData props in rsObject.Properties)
                        {
                            if (props.Name.Equals("InstanceName"))
                            {
                                instance = props.Value.ToString();
                                break;
                            }
                        }
                        if (instance.Equals(instanceName, StringComparison.OrdinalIgnoreCase))
                        {
                            object[] args = new object[4];
                            // ManagementObject.InvokeMethod writes the method's out parameters
                            // back into args, so args[0] and args[1] hold string arrays
                            // afterwards.
                            rsObject.InvokeMethod("GetReportServerUrls", args);
                            string[] uSchemes = null;
                            if (args != null && args[0] != null)
                            {
                                uSchemes = (string[])args[0];
                            }
                            string[] urlValues = null;
                            if (args != null && args[1] != null)
                            {
                                urlValues = (string[])args[1];
                            }
                            // Logs the returned names and values as comma-separated lists, with
                            // the trailing comma trimmed.
                            msg += (Environment.NewLine + " Instance " + instanceName + " url property names: ");
                            // When uSchemes or urlValues is null, the foreach throws a
                            // NullReferenceException; the outer catch then logs it and the URLs
                            // stay empty.
                            foreach (string uScheme in uSchemes)
                            {
                                msg += (uScheme + ",");
                            }
                            if (msg.EndsWith(","))
                            {
                                msg = msg.Remove(msg.Length - 1);
                            }
                            msg += Environment.NewLine + " Instance " + instanceName + " url values: ";
                            foreach (string value in urlValues)
                            {
                                msg += (value + ",");
                            }
                            if (msg.EndsWith(","))
                            {
                                msg = msg.Remove(msg.Length - 1);
                            }
                            if (urlValues != null && urlValues.Length > 0)
                            {
                                urls[0] = urlValues[0].ToString();
                                if (uSchemes != null && uSchemes.Length > 1 && uSchemes[0].ToString().Equals(uSchemes[1]))
                                {
                                    if (urlValues.Length > 1)
                                    {
                                        urls[1] = urlValues[1].ToString();
                                    }
                                    else
                                    {
                                        urls[1] = string.Empty;
                                    }
                                }
                                else
                                {
                                    urls[1] = string.Empty;
                                }
                            }
                            else
                            {
                                urls[0] = string.Empty;
                                urls[1] = string.Empty;
                                msg += Environment.NewLine + " No report server url's returned for instance " + instance + ".";
                            }
                            // Stops after the first instance whose name matches.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                msg += Environment.NewLine + " Exception: " + ex.Message + Environment.NewLine + " StackTrace: " + ex.StackTrace;
            }
            finally
            {
                try
                {
                    // When the class was never created, serverClass is null, and the
                    // NullReferenceException from Dispose is swallowed.
                    serverClass.Dispose();
                    serverClass = null;
                }
                catch { }
            }
            return urls;
        }

        /// <summary>
        /// Turns each ReportServer service into an instance name. The name is the text after "$",
        /// or an empty string when there is none: "ReportServer$SQL2" gives "SQL2" and
        /// "ReportServer" gives "".
        /// </summary>
        private List<string> getLocalReportingServices()
        {
            List<string> list = new List<string>();
            foreach(System.ServiceProcess.ServiceController sc in Services.GetServices("ReportServer", true, Services.ServiceProperties.ServiceName))
            {
                string[] split = sc.ServiceName.Split(new string[]{"$"}, StringSplitOptions.None);
                if(split.Length == 1)
                {
                    list.Add(string.Empty);
                }
                else
                {
                    list.Add(split[1]);
                }
            }
            return list;
        }

        /// <summary>
        /// Fills instancesDict for one provider version and returns false only when an exception
        /// escapes the switch. For V9, a missing class throws and so returns false. For the later
        /// versions, a missing class only logs and skips that namespace, so they return true even
        /// when nothing is found.
        /// </summary>
        private bool populateSSRSInstances(Dictionary<string, Dictionary<string, string>> instancesDict, SSRS_WMI_Version WMIVersion, out string msg)
        {
            msg = string.Empty;
            string msgTemp = string.Empty;
            bool bSuccess = true;
            ManagementClass serverClass = null;
            
            try
            {
                switch (WMIVersion)
                {
                    case SSRS_WMI_Version.V9:
                      
                        serverClass = getServerClass(_wmiNamespace9, _wmiRSClass9);
                        if (serverClass == null)
                        {
                            throw new Exception("No class found: " + _wmiRSClass9);
                        }
                        // The V9 log is passed straight through as msg, replacing its initial
                        // empty value.
                        iterateInstances(serverClass, WMIVersion, instancesDict, out msg);
                        break;

                    case SSRS_WMI_Version.V10:

                        // getSql2008NsInstances returns every child namespace except v9, so V10,
                        // V11, V12 and V16 all walk the same list. A namespace without the
                        // requested version's provider yields a null class and is skipped.
                        List<string> nsInstances_10 = getSql2008NsInstances();
                        msg += "Found " + nsInstances_10.Count + " SSRS 2008 WMI Provider(s).";
                        foreach (string nsInstance in nsInstances_10)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace10, nsInstance), string.Format(_wmiRSClass10, nsInstance));
                            if (serverClass == null)
                            {
                                msg += Environment.NewLine + " Could not get server class for instance " + nsInstance + ".";
                                continue;
                            }
                            msg += Environment.NewLine + " Connecting to WMI provider namespace " + string.Format(_wmiNamespace10, nsInstance) + "...";
                            // The per-namespace log goes into msgTemp and is appended after the
                            // "Finished" line, so the surrounding messages stay in order.
                            iterateInstances(serverClass, WMIVersion, instancesDict, out msgTemp);
                            msg += Environment.NewLine + " Finished connecting to WMI provider namespace " + string.Format(_wmiNamespace10, nsInstance) + ".";
                            msg += msgTemp;
                        }
                        break;

                    case SSRS_WMI_Version.V11:

                        List<string> nsInstances_11 = getSql2008NsInstances();
                        msg += "Found " + nsInstances_11.Count + " SSRS 2012 WMI Provider(s).";
                        foreach (string nsInstance in nsInstances_11)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace11, nsInstance), string.Format(_wmiRSClass11, nsInstance));
                            if (serverClass == null)
                            {
                                msg += Environment.NewLine + " Could not get server class for instance " + nsInstance + ".";
                                continue;
                            }
                            msg += Environment.NewLine + " Connecting to WMI provider namespace " + string.Format(_wmiNamespace11, nsInstance) + "...";
                            iterateInstances(serverClass, WMIVersion, instancesDict, out msgTemp);
                            msg += Environment.NewLine + " Finished connecting to WMI provider namespace " + string.Format(_wmiNamespace11, nsInstance) + ".";
                            msg += msgTemp;
                        }
                        break;

                    case SSRS_WMI_Version.V12:
                        
                        List<string> nsInstances_12 = getSql2008NsInstances();
                        msg += "Found " + nsInstances_12.Count + " SSRS 2014 WMI Provider(s).";
                        foreach (string nsInstance in nsInstances_12)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace12, nsInstance), string.Format(_wmiRSClass12, nsInstance));
                            if (serverClass == null)
                            {
                                msg += Environment.NewLine + " Could not get server class for instance " + nsInstance + ".";
                                continue;
                            }
                            msg += Environment.NewLine + " Connecting to WMI provider namespace " + string.Format(_wmiNamespace12, nsInstance) + "...";
                            iterateInstances(serverClass, WMIVersion, instancesDict, out msgTemp);
                            msg += Environment.NewLine + " Finished connecting to WMI provider namespace " + string.Format(_wmiNamespace12, nsInstance) + ".";
                            msg += msgTemp;
                        }
                        break;

                    case SSRS_WMI_Version.V16:
                        
                        List<string> nsInstances_16 = getSql2008NsInstances();
                        msg += "Found " + nsInstances_16.Count + " SSRS 2016 WMI Provider(s).";
                        foreach (string nsInstance in nsInstances_16)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace16, nsInstance), string.Format(_wmiRSClass16, nsInstance));
                            if (serverClass == null)
                            {
                                msg += Environment.NewLine + " Could not get server class for instance " + nsInstance + ".";
                                continue;
                            }
                            msg += Environment.NewLine + " Connecting to WMI provider namespace " + string.Format(_wmiNamespace16, nsInstance) + "...";
                            iterateInstances(serverClass, WMIVersion, instancesDict, out msgTemp);
                            msg += Environment.NewLine + " Finished connecting to WMI provider namespace " + string.Format(_wmiNamespace16, nsInstance) + ".";
                            msg += msgTemp;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                bSuccess = false;
                // The exception is appended to whatever was logged before it.
                msg = msg + Environment.NewLine + "Exception: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace;
            }
            finally
            {
                try
                {
                    // Only the last class obtained is disposed here. A null class raises
                    // NullReferenceException, which the empty catch swallows.
                    serverClass.Dispose();
                    serverClass = null;
                }
                catch { }
            }
            return bSuccess;
        }

        /// <summary>
        /// Lists the names of the child namespaces under root\Microsoft\SqlServer\ReportServer by
        /// querying __Namespace there. Any exception ends the scan and returns what was collected
        /// so far, which may be empty.
        /// </summary>
        private static List<string> getSql2008NsInstances()
        {
            List<string> nsInstances = new List<string>();
            try
            {
                ManagementScope nsScope = new ManagementScope(@"\\localhost\root\Microsoft\SqlServer\ReportServer");
                nsScope.Connect();
                if (nsScope.IsConnected)
                {
                    ObjectQuery WMIQuery = new System.Management.ObjectQuery("select * from __Namespace");
                    ManagementObjectSearcher WMISearch = new ManagementObjectSearcher(nsScope, WMIQuery);
                    ManagementObjectCollection WMICollection = WMISearch.Get();

                    ManagementObjectCollection.ManagementObjectEnumerator colEnumerator = WMICollection.GetEnumerator();
                    while (colEnumerator.MoveNext())
                    {
                        foreach (PropertyData props in colEnumerator.Current.Properties)
                        {
                            // Skips the literal "v9": children "v9" and "RS_A" give the list
                            // ["RS_A"]. A null value makes Equals throw, which ends the scan
                            // through the empty catch.
                            if (!props.Value.Equals("v9"))
                            {
                                string sNsInstance = props.Value.ToString();
                                nsInstances.Add(sNsInstance);
                            }
                        }
                    }
                }
            }
            catch{}
            return nsInstances;
        }

        /// <summary>
        /// Connects to the namespace and binds the class. Returns null on any failure, and callers
        /// read that as the provider being absent.
        /// </summary>
        private static ManagementClass getServerClass(string wmiNamespace, string wmiRSClass)
        {
            ManagementClass serverClass = null;
            try
            {
                ManagementScope WMINamespace = new ManagementScope(wmiNamespace);
                WMINamespace.Connect();
                serverClass = new ManagementClass(wmiRSClass);
                serverClass.Get();
            }
            catch
            {
                serverClass = null;
            }
            return serverClass;
        }

        /// <summary>
        /// Returns an empty string when either the instance or the property is not in the map, so
        /// callers cannot tell a missing value from an empty one.
        /// </summary>
        public string GetInstanceProperty(string instanceName, string propertyName)
        {
            string sInstance = string.Empty;
            if (_instancesDict.ContainsKey(instanceName) && _instancesDict[instanceName].ContainsKey(propertyName))
            {
                sInstance = _instancesDict[instanceName][propertyName];
            }
            return sInstance;
        }
        
        /// <summary>
        /// Tests to see if the WMI providers for Reporting Services are installed.
        /// </summary>
        /// <param name="WMIVersion"></param>
        /// <returns></returns>
        public static bool WMIIsInstalled(SSRS_WMI_Version WMIVersion)
        {
            // Starts true, so a version value that no case matches reports true.
            bool bSuccess = true;
            ManagementClass serverClass = null;
            try
            {
                bool success;
                switch (WMIVersion)
                {
                    case SSRS_WMI_Version.V9:
                        serverClass = getServerClass(_wmiNamespace9, _wmiRSClass9);
                        if (serverClass == null)
                        {
                            bSuccess = false;
                        }
                        break;
                    case SSRS_WMI_Version.V10:
                        // True as soon as one namespace from the list provides the class, and
                        // false when the list is empty.
                        List<string> nsInstances_10 = getSql2008NsInstances();
                        success = false;
                        foreach (string nsInstance in nsInstances_10)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace10, nsInstance), string.Format(_wmiRSClass10, nsInstance));
                            if (serverClass != null)
                            {
                                success = true;
                                break;
                            }
                        }
                        bSuccess = success;
                        break;
                    case SSRS_WMI_Version.V11:
                        List<string> nsInstances_11 = getSql2008NsInstances();
                        success = false;
                        foreach (string nsInstance in nsInstances_11)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace11, nsInstance), string.Format(_wmiRSClass11, nsInstance));
                            if (serverClass != null)
                            {
                                success = true;
                                break;
                            }
                        }
                        bSuccess = success;
                        break;
                    case SSRS_WMI_Version.V12:
                        List<string> nsInstances_12 = getSql2008NsInstances();
                        success = false;
                        foreach (string nsInstance in nsInstances_12)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace12, nsInstance), string.Format(_wmiRSClass12, nsInstance));
                            if (serverClass != null)
                            {
                                success = true;
                                break;
                            }
                        }
                        bSuccess = success;
                        break;
                    case SSRS_WMI_Version.V16:
                        List<string> nsInstances_16 = getSql2008NsInstances();
                        success = false;
                        foreach (string nsInstance in nsInstances_16)
                        {
                            serverClass = getServerClass(string.Format(_wmiNamespace16, nsInstance), string.Format(_wmiRSClass16, nsInstance));
                            if (serverClass != null)
                            {
                                success = true;
                                break;
                            }
                        }
                        bSuccess = success;
                        break;
                    //v9 is 2005 (only)
                    //v10 is 2008 and 2008R2
                    case SSRS_WMI_Version.Any:
                        // Tries v9, then v10, v11, v12 and v16. Each later group runs only while
                        // no class has been found, and bSuccess ends up as the result of the last
                        // group tried. For example, with only a v11 provider, the v10 group sets
                        // false and the v11 group sets true, and the remaining groups are skipped.
                        serverClass = getServerClass(_wmiNamespace9, _wmiRSClass9);
                        if (serverClass == null)
                        {
                            List<string> nsInstances = getSql2008NsInstances();
                            bool found = false;
                            foreach (string nsInstance in nsInstances)
                            {
                                serverClass = getServerClass(string.Format(_wmiNamespace10, nsInstance), string.Format(_wmiRSClass10, nsInstance));
                                if (serverClass != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            bSuccess = found;
                        }
                        if (serverClass == null)
                        {
                            List<string> nsInstances11 = getSql2008NsInstances();
                            bool found = false;
                            foreach (string nsInstance in nsInstances11)
                            {
                                serverClass = getServerClass(string.Format(_wmiNamespace11, nsInstance), string.Format(_wmiRSClass11, nsInstance));
                                if (serverClass != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            bSuccess = found;
                        }
                        if (serverClass == null)
                        {
                            List<string> nsInstances12 = getSql2008NsInstances();
                            bool found = false;
                            foreach (string nsInstance in nsInstances12)
                            {
                                serverClass = getServerClass(string.Format(_wmiNamespace12, nsInstance), string.Format(_wmiRSClass12, nsInstance));
                                if (serverClass != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            bSuccess = found;
                        }
                        if (serverClass == null)
                        {
                            List<string> nsInstances16 = getSql2008NsInstances();
                            bool found = false;
                            foreach (string nsInstance in nsInstances16)
                            {
                                serverClass = getServerClass(string.Format(_wmiNamespace16, nsInstance), string.Format(_wmiRSClass16, nsInstance));
                                if (serverClass != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            bSuccess = found;
                        }
                        break;
                }

            }
            catch
            {
                // Any exception from the probes reports not installed.
                bSuccess = false;
            }
            finally
            {
                try
                {
                    // Disposes the last class obtained. A null class raises
                    // NullReferenceException, which the empty catch swallows.
                    serverClass.Dispose();
                    serverClass = null;
                }
                catch { }
            }
            return bSuccess;
        }
    }
}
