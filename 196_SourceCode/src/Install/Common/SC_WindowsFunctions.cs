/*
 * Reads installer configuration elements for Windows features and processes, each listing the
 * component types it applies to, and offers static probes of the local machine.
 * SC_WindowsFunctions.Load records a key, a function name and each non-comment child's type. For
 * the msmq function it skips children once MSMQ is found and caches that result on the instance.
 * StopForComponent then reports whether a component type is in the list. The static helpers read
 * the registry, the service list and WMI to detect MSMQ, framework versions, PowerShell, DTC
 * network settings and IIS management tools. SC_Processes parses process elements the same way.
 */
namespace SourceCode.Install.Common
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Reflection;
    using System.ServiceProcess;
    using System.Xml;
    using Microsoft.Win32;
    using Services = SourceCode.Install.Windows.Services;

    public class SC_WindowsFunctions
    {
        /// <summary>
        /// Set once MSMQ is found, so later children and later Load calls on this instance skip the
        /// service query.
        /// </summary>
        private bool _bMSMQ;
        private string _displayName;
        private bool _done;
        private string _windowsFunction;
        /// <summary>
        /// The public field and the ComponentType getter expose the same list; Load clears it
        /// first, so repeated loads do not accumulate.
        /// </summary>
        public List<string> _componentType = new List<string>();

        public SC_WindowsFunctions()
        {
        }

        public SC_WindowsFunctions(XmlNode nProductInfo)
        {
            Load(nProductInfo);
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public bool Done
        {
            get { return _done; }
            set { _done = value; }
        }

        public string WindowsFunction
        {
            get { return _windowsFunction; }
        }

        public List<string> ComponentType
        {
            get { return _componentType; }
        }

        public void Load(XmlNode nWinFn)
        {
            // Check to see if its a comment
            // If it is, go to the next node.
            if (nWinFn.GetType().ToString() != "System.Xml.XmlComment")
            {
                _displayName = nWinFn.Attributes.GetNamedItem("key").Value.ToString();
                _windowsFunction = nWinFn.Attributes.GetNamedItem("functionName").Value.ToString();

                SourceCode.Install.Common.Classes.SC_Trace.Write(string.Format("DisplayName: {0} Function: {1}", _displayName, _windowsFunction));

                _componentType.Clear();

                SourceCode.Install.Common.Classes.SC_Trace.WriteIndent("Determining applicable components for function...");
                // loop through the components
                foreach (XmlNode n in nWinFn)
                {
                    // Check to see if its a comment
                    // If it is, go to the next node.
                    if (n.GetType().ToString() != "System.Xml.XmlComment")
                    {
                        switch (_windowsFunction)
                        {
                            case "msmq":
                                // When MSMQ is installed every child is skipped and the list stays
                                // empty, so StopForComponent returns false for every type; without
                                // MSMQ each child's type is added as for any other function.
                                if (_bMSMQ || isMSMQInstalled())
                                {
                                    _bMSMQ = true;
                                    continue;
                                }
                                break;
                        }
                        // A non-comment child without a type attribute throws
                        // NullReferenceException.
                        string sComponentType = n.Attributes.GetNamedItem("type").Value.ToString();

                        _componentType.Add(sComponentType);

                        SourceCode.Install.Common.Classes.SC_Trace.Write("Added applicable component type: " + sComponentType);
                    }
                }

                SourceCode.Install.Common.Classes.SC_Trace.WriteUnindent("Finished determining applicable components for function.");
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the types gathered by Load; an empty list gives
        /// false.
        /// </summary>
        public bool StopForComponent(string sComponentType)
        {
            foreach (string s in _componentType)
            {
                if (s == sComponentType)
                    return true;
            }

            return false;
        }

        public static bool isMSMQInstalled()
        {
            bool bRet = false;
            try
            {
                // Any exception from the service lookup is treated as not installed.
                bRet = Services.Exists(".", "MSMQ");
            }
            catch
            {
                bRet = false;
            }

            return bRet;
        }

        public static string isdotNet3_5Installed()
        {
            try
            {
                string sKey = @"SOFTWARE\Microsoft\Net Framework Setup\NDP\v3.5";
                // A missing key or value yields null and this line throws, so the catch returns an
                // empty string; callers test for empty, not null.
                return Registry.LocalMachine.OpenSubKey(sKey).GetValue("version").ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string isdotNet4_5Installed()
        {
            try
            {
                string sKey = @"SOFTWARE\Microsoft\Net Framework Setup\NDP\v4\Full";
                // Same lookup as the 3.5 probe under the v4 Full key, returning the stored version
                // text or empty.
                return Registry.LocalMachine.OpenSubKey(sKey).GetValue("version").ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool isPowerShellInstalled()
        {
            try
            {
                string sKey = @"SOFTWARE\Microsoft\Powershell\1";
                // Only whether the PID value can be read matters; the value itself is discarded.
                Registry.LocalMachine.OpenSubKey(sKey).GetValue("PID").ToString();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void SetDTCFlags()
        {
            using (RegistryKey RKliveMSDTC = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC", true))
            using (RegistryKey RK = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC\Security", true))
            {
            }
        }

        public static bool IsDTCsetUpCorrectly()
        {
            DTCFLAGS sysFlags = GetDTCFlags();
            // All five flags must be present; ALLOWTRANSACTIONS is read by GetDTCFlags but not
            // required here.
            DTCFLAGS reqFlags = DTCFLAGS.INCOMMINGAUTH |
                DTCFLAGS.NETWORKACCESS |
                DTCFLAGS.ALLOWREMOTECLIENTS |
                DTCFLAGS.ALLOWINBOUND |
                DTCFLAGS.ALLOWOUTBOUND;

            return AinB(reqFlags, sysFlags);
        }

        public static bool AinB(DTCFLAGS A, DTCFLAGS B)
        {
            if (A.GetType() != B.GetType())
                return false;

            // True when every bit of A is also set in B: A = 0101 and B = 1101 give A & B = 0101 =
            // A, while B = 1001 gives 0001 and false.
            return ((A & B) == A);
        }

        //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\MSDTC\Security

        public static DTCFLAGS GetDTCFlags()
        {
            DTCFLAGS A = (DTCFLAGS)0;

            bool bMutual = false;
            bool bNetwork = false;
            bool bClients = false;
            bool bTransactions = false;
            bool bInbound = false;
            bool bOutbound = false;

            // If either key is absent, OpenSubKey returns null and GetInteger throws, so this
            // method gives no result on a machine without these keys.
            using (RegistryKey RKliveMSDTC = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC"))
            using (RegistryKey RK = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC\Security"))
            {
                // Counts as on only when secure-only RPC is off and fallback to unsecure RPC is
                // on; missing values take the defaults 1 and 0, which give false.
                bMutual = (GetInteger(RKliveMSDTC, "AllowOnlySecureRpcCalls", 1) == 0 && GetInteger(RKliveMSDTC, "FallbackToUnsecureRPCIfNecessary", 0) == 1);
                // Missing Security values default to 0 and so count as disabled.
                bNetwork = (GetInteger(RK, "NetworkDtcAccess", 0) == 1);
                bClients = (GetInteger(RK, "NetworkDtcAccessClients", 0) == 1);
                bTransactions = (GetInteger(RK, "NetworkDtcAccessTransactions", 0) == 1);
                bInbound = (GetInteger(RK, "NetworkDtcAccessInbound", 0) == 1);
                bOutbound = (GetInteger(RK, "NetworkDtcAccessOutbound", 0) == 1);
            }

            // The result starts at zero and each detected setting toggles its own flag in exactly
            // once.
            if (bMutual)
                A = A ^ DTCFLAGS.INCOMMINGAUTH;

            if (bNetwork)
                A = A ^ DTCFLAGS.NETWORKACCESS;

            if (bClients)
                A = A ^ DTCFLAGS.ALLOWREMOTECLIENTS;

            if (bTransactions)
                A = A ^ DTCFLAGS.ALLOWTRANSACTIONS;

            if (bInbound)
                A = A ^ DTCFLAGS.ALLOWINBOUND;

            if (bOutbound)
                A = A ^ DTCFLAGS.ALLOWOUTBOUND;

            return A;
        }

        public static int GetInteger(RegistryKey reg, string name, int def)
        {
            // The cast expects a DWORD value; a value stored as another registry type throws
            // InvalidCastException.
            return (int)reg.GetValue(name, def);
        }

        /// <summary>
        /// Indicates whether or not IIS Management Tools is installed.
        /// </summary>
        public static bool IsIIS7ManagementToolsInstalled()
        {
            // IIS 7 installs WMI componenets and .net 3.5.
            // IIS Management Tools is not required for k2
            // We simply check to see if the required
            // IIS 7 management assembly is available.
            try
            {
                // Management scope
                ManagementScope scope;
                // Building the scope does not connect; a failed connection or query during
                // enumeration falls into the inner catch, which reads the IIS version from the
                // registry instead.
                scope = new ManagementScope("\\\\" + Environment.MachineName + @"\root\MicrosoftIISv2");

                try
                {
                    // Query
                    ObjectQuery query = new ObjectQuery("SELECT * FROM IIsWebInfo");

                    // Set enumeration timeout to 1 min.
                    EnumerationOptions enumerationOptions = new EnumerationOptions();
                    // Bounds the WMI enumeration to one minute.
                    enumerationOptions.Timeout = new TimeSpan(0, 1, 0);

                    // Execute query
                    ManagementObjectSearcher iisServices = new ManagementObjectSearcher(scope, query, enumerationOptions);

                    // Find the version of IIS
                    foreach (ManagementBaseObject iisObject in iisServices.Get())
                    {
                        // Only the first result decides: a version below 7 leaves the loop and
                        // returns false, otherwise the assembly check below returns.
                        if ((int)((ManagementObject)iisObject)["MajorIIsVersionNumber"] < 7)
                            break;

                        try
                        {
                            // If the assembly is not found LoadWithPartialName returns null,
                            // calling Equals on it throws, and the catch returns false.
                            if (!Assembly.LoadWithPartialName("Microsoft.Web.Administration").Equals(null))
                                return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                    return false;
                }
                catch
                {
                    // if we can't find the mangement scope... maybe version 6 of iis?
                    try
                    {
                        string regLoc = @"Software\Microsoft\Inetstp";
                        string key = "MajorVersion";
                        RegistryKey sVer = Registry.LocalMachine.OpenSubKey(regLoc);
                        // A missing key or value throws and returns false; version 7 or higher
                        // then needs the same assembly check, and a lower version returns false.
                        int ver = Convert.ToInt32(sVer.GetValue(key).ToString());
                        if (ver >= 7)
                        {
                            try
                            {
                                if (!Assembly.LoadWithPartialName("Microsoft.Web.Administration").Equals(null))
                                    return true;
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }

                    return false;
                }
            }
            catch
            {
                // Catches failures outside the inner handlers, returning false.
                return false;
            }
        }
    }

    /// <summary>
    /// Parses a process element the way SC_WindowsFunctions parses a function element, without the
    /// MSMQ case, and also reads an optional fileDescription.
    /// </summary>
    public class SC_Processes
    {
        private string _displayName;
        private string _processName;
        private string _processDescription;
        public List<string> _componentType = new List<string>();

        public SC_Processes()
        {
        }

        public SC_Processes(XmlNode nProductInfo)
        {
            Load(nProductInfo);
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public string ProcessName
        {
            get { return _processName; }
        }

        public string ProcessDescription
        {
            get { return _processDescription; }
        }

        public List<string> ComponentType
        {
            get { return _componentType; }
        }

        public void Load(XmlNode nProcessInfo)
        {
            // Check to see if its a comment
            // If it is, go to the next node.
            if (nProcessInfo.GetType().ToString() != "System.Xml.XmlComment")
            {
                _displayName = nProcessInfo.Attributes.GetNamedItem("key").Value.ToString();
                _processName = nProcessInfo.Attributes.GetNamedItem("processName").Value.ToString();
                SourceCode.Install.Common.Classes.SC_Trace.Write(string.Format("DisplayName: {0} ProcessName: {1}", _displayName, _processName));
                try
                {
                    // When fileDescription is missing the exception is swallowed, and
                    // ProcessDescription keeps its previous value, null on a new instance.
                    _processDescription = nProcessInfo.Attributes.GetNamedItem("fileDescription").Value.ToString();
                }
                catch
                {
                }

                // Cleared so that a reload replaces the list rather than appending to it.
                _componentType.Clear();

                SourceCode.Install.Common.Classes.SC_Trace.WriteIndent("Determining applicable components for process...");
                // loop through the components
                foreach (XmlNode n in nProcessInfo)
                {
                    // Check to see if its a comment
                    // If it is, go to the next node.
                    if (n.GetType().ToString() != "System.Xml.XmlComment")
                    {
                        string sComponentType = n.Attributes.GetNamedItem("type").Value.ToString();

                        _componentType.Add(sComponentType);

                        SourceCode.Install.Common.Classes.SC_Trace.Write("Added applicable component type: " + sComponentType);
                    }
                }

                SourceCode.Install.Common.Classes.SC_Trace.WriteUnindent("Finished determining applicable components for process.");
            }
        }

        /// <summary>
        /// Exact, case-sensitive lookup; an empty list gives false.
        /// </summary>
        public bool StopForComponent(string sComponentType)
        {
            foreach (string s in _componentType)
            {
                if (s == sComponentType)
                    return true;
            }

            return false;
        }
    }
}
