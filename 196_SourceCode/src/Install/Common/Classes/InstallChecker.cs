/*
 * Answers whether products, features, patches and hotfixes are installed, and where their files
 * live, by querying the Windows Installer automation object, the registry, WMI and PowerShell.
 * Most lookups create a fresh installer object through getInstaller, walk its Products collection
 * and compare product codes or ProductName values. The Products property and
 * InstalledProductsRegistry keep static caches that the name-part checks share. When the installer
 * cannot list component paths, the code reads component keys under the Installer UserData registry
 * tree instead, converting between braced GUIDs and their compressed registry form with GetRegGuid
 * and GetGuid. Patch files are examined through the XML the installer extracts from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using SourceCode.Install.Logging;
using WindowsInstaller;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// Holds no instance state. Its two static caches last for the life of the process, so results
    /// can go stale after products change. CachingEnabled can force the product map to be rebuilt,
    /// but it has no effect on the registry name list.
    /// </summary>
    public static class InstallChecker
    {
        /// <summary>
        /// Names of the subkeys under HKLM\SOFTWARE\Microsoft. The list is filled once, on first
        /// read, and IsProductInstalledfromNamePart uses it as a fallback.
        /// </summary>
        private static List<string> _installedProductRegistry;
        // ReSharper disable once InconsistentNaming
        private static Dictionary<string, string> _products;

        private static List<string> InstalledProductsRegistry
        {
            get
            {
                // Null means not yet loaded. The list is assigned before the read, so a failed
                // read leaves an empty list that later calls never retry.
                if (_installedProductRegistry == null)
                {
                    _installedProductRegistry = new List<string>();
                    try
                    {
                        // OpenSubKey returns null when the key is missing. GetSubKeyNames then
                        // throws, and the catch below logs the failure instead of propagating it.
                        var microsoftRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\").GetSubKeyNames();
                        if (microsoftRegistry != null)
                        {
                            foreach (var subKey in microsoftRegistry)
                            {
                                _installedProductRegistry.Add(subKey);
                            }
                        }
                    }
                    catch
                    {
                        SC_Trace.Write(@"Error reading registry key: HKLM\SOFTWARE\Microsoft\");
                    }
                }
                return _installedProductRegistry;
            }
        }

        /// <summary>
        /// True if either of the two 2013 product names appears in any installed product name. The
        /// single-string overload matches case-sensitively and also applies the registry-subkey
        /// fallback.
        /// </summary>
        public static bool SharePoint2013Installed
        {
            get { return IsProductInstalledfromNamePart("Microsoft SharePoint Server 2013") || IsProductInstalledfromNamePart("Microsoft SharePoint Foundation 2013"); }
        }

        /// <summary>
        /// Same check as SharePoint2013Installed, using the two 2016 product names.
        /// </summary>
        public static bool SharePoint2016Installed
        {
            get { return IsProductInstalledfromNamePart("Microsoft SharePoint Server 2016") || IsProductInstalledfromNamePart("Microsoft SharePoint Foundation 2016"); }
        }

        /// <summary>
        /// Creates a new Windows Installer automation object from its ProgID on every call; nothing
        /// here shares or caches it between methods.
        /// </summary>
        private static Installer getInstaller()
        {
            return (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
        }

        /// <summary>
        /// Retrieve the version of a cached MSI
        /// </summary>
        /// <param name="prodGuid">The guid of the product to retrieve cached msi version for</param>
        public static string GetBaseMsiVersion(string prodGuid)
        {
            // LocalPackage is the path of the package copy the installer kept for this product.
            // getCachedMsiPath returns empty when that lookup throws, and the version then stays
            // empty.
            var msiLocal = getCachedMsiPath(prodGuid);
            var version = string.Empty;
            if (!string.IsNullOrEmpty(msiLocal) && System.IO.File.Exists(msiLocal))
            {
                var installer = getInstaller();
                // Mode 0 opens the package read-only. The query selects the single Property table
                // row whose key is ProductVersion.
                var view = installer.OpenDatabase(msiLocal, 0).OpenView("select * from Property where Property = 'ProductVersion'");
                view.Execute(null);
                // Field 1 of a Property row is the property name and field 2 is its value.
                version = view.Fetch().get_StringData(2);
            }

            return version;
        }

        public static Dictionary<string, string> GetInstalledProducts()
        {
            // Unlike the cached Products property, this rebuilds the map on every call.
            // Dictionary.Add would throw if the same product code were enumerated twice.
            var installedProducts = new Dictionary<string, string>();
            var installer = getInstaller();
            foreach (object sProd in installer.Products)
            {
                installedProducts.Add(sProd.ToString(), installer.get_ProductInfo(sProd.ToString(), "ProductName"));
            }

            return installedProducts;
        }

        public static string GetMsiVersion(string sMsiFile)
        {
            return GetPropertyValue(sMsiFile, "ProductVersion");
        }

        public static string GetPropertyValue(string sMsiFile, string sPropertyName)
        {
            return GetPropertyValue(sMsiFile, "Property", sPropertyName);
        }

        public static string GetPropertyValue(string sMsiFile, string sTable, string sPropertyName)
        {
            // Index 2 of the returned array is the second column of the matched row, which is the
            // value column of a Property-style table. The lookup column is always named Property.
            return GetValueFromTable(sMsiFile, sTable, "Property", sPropertyName)[2];
        }

        public static string[] GetValueFromTable(string sMsiFile, string sTable, string sColumn, string sPropertyName)
        {
            // The table and column names are placed into the query text, while the searched value
            // is bound to the ? marker through the one-field record created next.
            var view = getDatabaseView(sMsiFile, $"SELECT * FROM {sTable} WHERE {sColumn} = ?");
            var parameters = getInstaller().CreateRecord(1);
            parameters.set_StringData(1, sPropertyName);
            view.Execute(parameters);
            var record = view.Fetch();
            // The array has FieldCount + 1 slots so that slot i holds record field i directly,
            // since installer records number their data fields from 1. Any field that cannot be
            // read as a string is left null.
            var result = new string[record.FieldCount + 1];
            for (var i = 0; i <= record.FieldCount; i++)
            {
                try
                {
                    result[i] = record.get_StringData(i);
                }
                catch
                {
                }
            }

            return result;
        }

        public static string GetWindowsInstallerVersion()
        {
            var installer = getInstaller();
            return installer.Version;
        }

        /// <summary>
        /// Returns true as soon as any name in the cached Products map satisfies every non-null
        /// name part, or when the first part equals a subkey name under HKLM\SOFTWARE\Microsoft.
        /// Product names that start with the fixed prefix use regular-expression matching unless
        /// skipSpecialMatching is set; all other names use substring matching.
        /// </summary>
        public static bool IsProductInstalledfromNamePart(string[] nameParts, bool bCaseSensitive, bool skipSpecialMatching = false)
        {
            SC_Trace.Write(@"Check if installed: {0}", nameParts[0]);
            SC_Trace.Write(@"Skip Special Matching: {0}", skipSpecialMatching);

            // Suffixes tried after each name part for prefixed products. The empty entry makes the
            // bare name the first candidate.
            List<string> lstSpecific = new List<string> { string.Empty, "for Appit", "Appit" };

            foreach (string product in Products.Values)
            {
                bool match = true;

                for (int i = 0; i < nameParts.Length; i++)
                {
                    if (nameParts[i] != null)
                    {
                        // The prefix test is repeated for every name part, so one prefixed product
                        // goes through special matching for every non-null part.
                        if ((product.StartsWith("CALRELIO")) && !skipSpecialMatching)
                        {
                            // If this is a CALRELIO component, do more specific matching
                            SC_Trace.Write(@"CALRELIO specific component {0}, do special matching", product);

                            foreach (string s in lstSpecific)
                            {
                                // Get CALRELIO name and identifier
                                var nameWithIdentifier = $"{nameParts[i]} {s}".Trim();
                                SC_Trace.Write(@"Check special identifier: {0}, new name: {1}", s, nameWithIdentifier);
                                // Matches the candidate followed by whitespace and then a '1', a
                                // '4' or an opening parenthesis, anywhere in the product name.
                                // Name parts become pattern text, so any regex metacharacters in
                                // them act as pattern syntax.
                                match = Regex.IsMatch(product, $@"{nameWithIdentifier}\s[14(]");
                                if (match)
                                {
                                    SC_Trace.Write(string.Format(@"Match found {0}", nameWithIdentifier));
                                    break;
                                }
                                else
                                {
                                    // Otherwise the product name must equal the candidate exactly,
                                    // because the pattern is anchored at both ends.
                                    match = Regex.IsMatch(product, $@"^{nameWithIdentifier}$");
                                    SC_Trace.Write(string.Format(@"Match {0}, {1}, {2}", match, product, nameWithIdentifier));
                                    if (match)
                                    {
                                        break;
                                    }
                                    SC_Trace.Write("No match.");
                                }
                            }

                            // If no suffix matched this part, the product is rejected without the
                            // remaining parts being checked.
                            if (!match)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // With bCaseSensitive true, a part passes only when it is an exact
                            // substring. With false, the inner test passes when it is a substring
                            // after both strings are lowercased. Example: part "server" against
                            // "My Server 1" fails when case-sensitive and passes when not.
                            if (!((product.Contains(nameParts[i])) & bCaseSensitive))
                            {
                                if (!((product.ToLower().Contains(nameParts[i].ToLower())) && !bCaseSensitive))
                                {
                                    match = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The registry fallback compares only nameParts[0] against whole subkey names, so
                // it gives the same answer for every product in the loop. With no installed
                // products the loop never runs and the fallback is not reached.
                if (!match)
                {
                    // try and match from the registry...
                    match = InstalledProductsRegistry.Contains(nameParts[0]);
                }

                if (match)
                {
                    SC_Trace.Write(@"Found match: {0}, product is installed", product);
                    return true;
                }
            }

            SC_Trace.Write(@"No match found!");
            return false;
        }

        /// <summary>
        /// Matches the file name case-insensitively by default.
        /// </summary>
        public static string FindFolderPath(string sComponentNamePart, string sFileName)
        {
            return FindFolderPath(sComponentNamePart, sFileName, false);
        }

        /// <summary>
        /// Collects the product codes whose names contain sComponentNamePart, always matched
        /// case-sensitively because the single-string ListProductGUIDsfromNamePart passes true. It
        /// then returns the folder of the first component path that ends with sFileName.
        /// bCaseSensitive applies only to the file name comparison.
        /// </summary>
        public static string FindFolderPath(string sComponentNamePart, string sFileName, bool bCaseSensitive)
        {
            ArrayList oGUIDList = ListProductGUIDsfromNamePart(sComponentNamePart);

            for (int iGUIDListIndex = 0; iGUIDListIndex < oGUIDList.Count; iGUIDListIndex++)
            {
                ArrayList oProductComponentPathsList = GetProductComponentPaths(oGUIDList[iGUIDListIndex].ToString());

                for (int iCPList = 0; iCPList < oProductComponentPathsList.Count; iCPList++)
                {
                    // Add ToLower to ensure file searching works regardless of file path in query sFileName
                    if ((oProductComponentPathsList[iCPList].ToString().ToLower().EndsWith(sFileName.ToLower()) && !bCaseSensitive) ||
                        (oProductComponentPathsList[iCPList].ToString().EndsWith(sFileName) && bCaseSensitive))
                    {
                        // Cuts the path at the last backslash to return the containing folder. For
                        // example, C:\App\bin\x.dll with sFileName x.dll gives C:\App\bin.
                        return oProductComponentPathsList[iCPList].ToString().Substring(0, oProductComponentPathsList[iCPList].ToString().LastIndexOf(@"\", StringComparison.Ordinal));
                    }
                }
            }

            // Returned when no matching product has a component path ending in the file name.
            return string.Empty;
        }

        public static string GetComponentPath(string sProductGUID, string sGUID)
        {
            // Asks the installer first. An empty answer or any exception falls through to the
            // registry lookup in getComponentpath.
            try
            {
                var installer = getInstaller();
                string installedPath = installer.get_ComponentPath(sProductGUID, sGUID);
                if (!string.IsNullOrEmpty(installedPath))
                    return installedPath;
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
                // ignored
            }

            return getComponentpath(sProductGUID, sGUID);
        }

        /// <summary>
        /// Scans every component key under the Installer UserData Components tree and returns, as
        /// braced GUIDs, the components whose value names include this product's compressed code. A
        /// component counts only if the product also has a key under the Products tree and the
        /// stored path exists as a file or folder. GetProductComponentPaths uses this list as its
        /// fallback when the installer's Components enumeration fails.
        /// </summary>
        public static List<string> GetComponents(string sGUID)
        {
            // Opened read-only. If the key is absent, OpenSubKey returns null and the enumeration
            // below throws to the caller.
            RegistryKey krInstaller = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components", false);

            List<string> colComponents = new List<string>();

            // ReSharper disable once PossibleNullReferenceException
            foreach (string sVS8KeyName in krInstaller.GetSubKeyNames())
            {
                // ReSharper disable once PossibleNullReferenceException
                RegistryKey krComponent = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\" + sVS8KeyName, false);
                // ReSharper disable once PossibleNullReferenceException
                foreach (string VS8Value in krComponent.GetValueNames())
                {
                    // Errors for a single value, such as a null value reaching ToString, are
                    // ignored so that the scan moves on to the next value.
                    try
                    {
                        // Value names in a component key are compressed product codes, so the
                        // product GUID is converted with GetRegGuid before the comparison. The
                        // conversion keeps letter case, so the caller's casing must match the
                        // registry's.
                        if (VS8Value == GetRegGuid(sGUID))
                        {
                            if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + VS8Value, false) != null)
                            {
                                string sPath = krComponent.GetValue(VS8Value).ToString();
                                if (System.IO.Directory.Exists(sPath) || System.IO.File.Exists(sPath))
                                {
                                    // The subkey name is the compressed component code, and
                                    // GetGuid turns it back into braced form.
                                    colComponents.Add(GetGuid(sVS8KeyName));
                                }
                            }
                        }
                    }
                        // ReSharper disable once EmptyGeneralCatchClause
                    catch
                    {
                    }
                }
            }

            return colComponents;
        }

        /// <summary>
        /// Defaults to an exact, case-sensitive comparison of the whole name.
        /// </summary>
        public static string GetGUIDfromName(string sProduct)
        {
            return GetGUIDfromName(sProduct, true);
        }

        /// <summary>
        /// Returns the product code of the first installed product whose whole ProductName equals
        /// sProduct. It returns empty if no name matches or if the installer throws.
        /// </summary>
        public static string GetGUIDfromName(string sProduct, bool bCaseSensitive)
        {
            try
            {
                var installer = getInstaller();
                foreach (string sProd in installer.Products)
                {
                    // The & and || combination selects exact equality when bCaseSensitive is true
                    // and lowercase equality otherwise. Because & does not short-circuit, the
                    // first ProductName query runs in both modes.
                    if (((installer.get_ProductInfo(sProd, "ProductName") == sProduct) & bCaseSensitive) || ((installer.get_ProductInfo(sProd, "ProductName").ToLower() == sProduct.ToLower()) && !bCaseSensitive))
                    {
                        return sProd;
                    }
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first product code whose name contains every non-null element of sProduct.
        /// Null elements are skipped, so an empty or all-null array matches the first product
        /// enumerated. Matching is case-insensitive by default, and installer exceptions propagate
        /// to the caller.
        /// </summary>
        public static string GetGUIDfromNamePart(string[] sProduct, bool bCaseSensitive = false)
        {
            var installer = getInstaller();
            foreach (string sProd in installer.Products)
            {
                string sCurrentProduct = installer.get_ProductInfo(sProd, "ProductName");
                
                // Set defaults
                bool bMatch = true;

                for (int iProductParam = 0; iProductParam < sProduct.Length; iProductParam++)
                {
                    if (sProduct[iProductParam] != null)
                    {
                        // Uses the same case logic as IsProductInstalledfromNamePart. A failed
                        // part clears bMatch, but the loop still tests the remaining parts.
                        if (!((sCurrentProduct.Contains(sProduct[iProductParam])) & bCaseSensitive))
                        {
                            if (!((sCurrentProduct.ToLower().Contains(sProduct[iProductParam].ToLower())) && !bCaseSensitive))
                            {
                                bMatch = false;
                            }
                        }
                    }
                }

                if (bMatch)
                    return sProd;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the product's InstallLocation property, or empty if the installer query throws.
        /// </summary>
        public static string GetInstallDirectoryByGUID(string sGUID)
        {
            var installer = getInstaller();
            try
            {
                // Lets simply ask the installer if it knows where it installed something.
                return installer.get_ProductInfo(sGUID, "InstallLocation");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the product's VersionString property, or empty if the installer query throws.
        /// </summary>
        public static string GetInstallVersionByGUID(string sGUID)
        {
            var installer = getInstaller();
            try
            {
                // Lets simply ask the installer if it knows which version is installed.
                return installer.get_ProductInfo(sGUID, "VersionString");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the name through case-sensitive GetGUIDfromName first. When no product matches,
        /// the empty code is passed on, and any resulting exception returns empty.
        /// </summary>
        public static string GetInstallVersionByName(string sProduct)
        {
            var installer = getInstaller();
            try
            {
                // Lets simply get the GUID from the name and ask the installer if it knows which version is installed.
                return installer.get_ProductInfo(GetGUIDfromName(sProduct), "VersionString");
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads the PatchGUID attribute from the root element of the XML the installer extracts
        /// from the patch file. Any failure to extract, parse or find the attribute returns empty.
        /// </summary>
        public static string GetmspGUID(string sPath)
        {
            try
            {
                var installer = getInstaller();
                var XMLData = installer.ExtractPatchXMLData(sPath);
                var oDoc = new XmlDocument();
                oDoc.LoadXml(XMLData);
                return oDoc.DocumentElement.Attributes.GetNamedItem("PatchGUID").Value;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the text of the first UpdatedVersion element in the patch XML, or empty on any
        /// failure. The a prefix must be registered by the namespace manager that
        /// ConfigFunctions.CreateNsMgr returns.
        /// </summary>
        public static string GetmspUpdatedVersion(string sPath)
        {
            try
            {
                var oInstaller = getInstaller();
                var sXMLData = oInstaller.ExtractPatchXMLData(sPath);
                var oDoc = new XmlDocument();
                oDoc.LoadXml(sXMLData);

                XmlNamespaceManager nsmgr = ConfigFunctions.CreateNsMgr(oDoc);
                // ReSharper disable once PossibleNullReferenceException
                string sUpdatedVersion = oDoc.DocumentElement.SelectSingleNode("//a:TargetProduct", nsmgr).SelectSingleNode("//a:UpdatedVersion", nsmgr).InnerText;
                
                return sUpdatedVersion;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks the product list instead of querying the code directly, so a code that is not
        /// installed, or differs in case, returns empty rather than throwing.
        /// </summary>
        public static string GetNamefromGUID(string sGUID)
        {
            try
            {
                var installer = getInstaller();
                foreach (string sProd in installer.Products)
                {
                    if (sGUID == sProd)
                    {
                        return installer.get_ProductInfo(sProd, "ProductName");
                    }
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns every non-empty component path the installer reports for sGUID. The list is
        /// empty when that product code is not installed.
        /// </summary>
        public static ArrayList GetProductComponentPaths(string sGUID)
        {
            SC_Trace.Write(@"Get paths");

            ArrayList oReturnList = new ArrayList();
            var installer = getInstaller();

            foreach (string sProd in installer.Products)
            {
                // The outer loop only confirms that sGUID is installed. The inner work runs once
                // for each enumerated entry that equals it.
                if (sProd == sGUID)
                {
                    try
                    {
                        // Enumerates every component known to the installer and keeps those that
                        // have a path for this product, so the cost grows with the machine's total
                        // component count.
                        foreach (string sComponent in installer.Components)
                        {
                            if (!string.IsNullOrEmpty(installer.get_ComponentPath(sGUID, sComponent)))
                            {
                                oReturnList.Add((installer.get_ComponentPath(sGUID, sComponent)));
                            }
                        }
                    }
                    catch (COMException exc)
                    {
                        // Only COM errors whose Source is the installer API text trigger the
                        // registry fallback. Other COM errors end the scan quietly with the paths
                        // gathered so far. Paths added before the failure stay in the list, and
                        // the fallback appends after them.
                        if (exc.Source.Equals("Msi API Error", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                foreach (string sComponentGUID in GetComponents(sGUID))
                                {
                                    oReturnList.Add((installer.get_ComponentPath(sGUID, sComponentGUID)));
                                }
                            }
                            catch
                            {
                                // Any failure in the fallback is rethrown as InstallerApiException
                                // wrapping the original COM error. This Source test always holds
                                // here because it examines the same exception already checked
                                // above.
                                if (exc.Source.Equals("Msi API Error", StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new InstallerApiException(@"Msi API Error in GetProductComponentPaths (Registry Method)", exc);
                                }
                            }
                        }
                    }
                }
            }

            return oReturnList;
        }

        /// <summary>
        /// Returns the first component path for sGUID that either ends with sEndsIn, ignoring case,
        /// or is a folder containing a file named sEndsIn, in which case the combined path is
        /// returned. Example: component path C:\App\ with sEndsIn cfg.xml returns C:\App\cfg.xml if
        /// that file exists. Returns empty when nothing matches.
        /// </summary>
        public static string GetProductComponentPaths(string sGUID, string sEndsIn)
        {
            var oInstaller = getInstaller();

            foreach (string sProd in oInstaller.Products)
            {
                if (sProd == sGUID)
                {
                    try
                    {
                        foreach (string sComponent in oInstaller.Components)
                        {
                            // Check if we can get the component path before attempting to open a file
                            string compPath = oInstaller.get_ComponentPath(sGUID, sComponent);

                            if (!string.IsNullOrEmpty(compPath))
                            {
                                // The requested file object can be guaranteed to be at the end of the path, the calling code
                                // already checked to token to be sure.
                                if (compPath.EndsWith(sEndsIn, StringComparison.OrdinalIgnoreCase))
                                {
                                    return compPath;
                                }
                                else if (System.IO.File.Exists(System.IO.Path.Combine(compPath, sEndsIn)))
                                {
                                    return System.IO.Path.Combine(compPath, sEndsIn);
                                }
                            }
                        }
                    }
                    catch (COMException exc)
                    {
                        // Uses the same registry fallback and exception wrapping as the
                        // list-returning overload, testing each fallback path the same way.
                        if (exc.Source.Equals("Msi API Error", StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                foreach (string sComponentGUID in GetComponents(sGUID))
                                {
                                    string sTempPath = oInstaller.get_ComponentPath(sGUID, sComponentGUID);
                                    if (!string.IsNullOrEmpty(sTempPath))
                                    {
                                        // The requested file object can be guaranteed to be at the end of the path, the calling code
                                        // already checked to token to be sure.
                                        if (sTempPath.EndsWith(sEndsIn, StringComparison.OrdinalIgnoreCase))
                                        {
                                            return sTempPath;
                                        }
                                        else if (System.IO.File.Exists(System.IO.Path.Combine(sTempPath, sEndsIn)))
                                        {
                                            return System.IO.Path.Combine(sTempPath, sEndsIn);
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                if (exc.Source.Equals("Msi API Error", StringComparison.OrdinalIgnoreCase))
                                {
                                    throw new InstallerApiException(@"Msi API Error in GetProductComponentPaths (Registry Method)", exc);
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// True only when the feature is listed for the product and its state is anything other
        /// than absent. Any installer error returns false.
        /// </summary>
        public static bool IsFeatureInstalledFromGUID(string sProductGUID, string sFeature)
        {
            try
            {
                var oInstaller = getInstaller();
                var sFeatures = oInstaller.get_Features(sProductGUID);
                for (int i = 0; i < sFeatures.Count; i++)
                {
                    if (sFeature == sFeatures[i])
                    {
                        if (oInstaller.get_FeatureState(sProductGUID, sFeature) != MsiInstallState.msiInstallStateAbsent)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike IsFeatureInstalledFromGUID, this checks only that the feature name is listed for
        /// the product, not its install state. The product is found by exact, case-sensitive name.
        /// </summary>
        public static bool IsFeatureInstalledFromName(string sProductName, string sFeature)
        {
            try
            {
                var oInstaller = getInstaller();
                var sFeatures = oInstaller.get_Features(GetGUIDfromName(sProductName));
                for (var i = 0; i < sFeatures.Count; i++)
                {
                    if (sFeature == sFeatures[i])
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the code against the cached product map first, then falls back to an exact,
        /// case-sensitive name match against live installer data.
        /// </summary>
        public static bool IsProductInstalled(string sName, string sGUID)
        {
            if (IsProductInstalledByGUID(sGUID))
            {
                return true;
            }

            if (IsProductInstalledByName(sName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Controls whether the Products map is reused between reads. The InstalledProductsRegistry
        /// list is not affected.
        /// </summary>
        private static bool _cachingEnabled = true;

        public static bool CachingEnabled
        {
            get { return _cachingEnabled; }
            set
            {
                SC_Trace.Write(@"Change caching enabled from: {0} to {1}", _cachingEnabled, value);
                _cachingEnabled = value;
            }
        }

        public static Dictionary<string, string> Products
        {
            get
            {
                // With caching off, the map is dropped here and rebuilt on every read, so each
                // access enumerates the installer again.
                if (!CachingEnabled)
                {
                    _products = null;
                }

                if (_products == null)
                {
                    _products = new Dictionary<string, string>();

                    var installer = getInstaller();
                    foreach (string sProd in installer.Products)
                    {
                        _products.Add(sProd, installer.get_ProductInfo(sProd, "ProductName"));
                    }
                }

                return _products;
            }
        }

        /// <summary>
        /// Uses the cached Products map, so a product installed after the first read is not seen
        /// while caching stays on. The dictionary's default comparer is ordinal, so the code's case
        /// and braces must match what the installer reports.
        /// </summary>
        public static bool IsProductInstalledByGUID(string sGUID)
        {
            SC_Trace.Write(@"Is product installed by GUID: {0}", sGUID);

            if (string.IsNullOrEmpty(sGUID))
            {
                SC_Trace.Write(@"GUID is null or empty, returning false.");
                return false;
            }

            return Products.ContainsKey(sGUID);
        }

        public static bool IsProductInstalledByName(string sName)
        {
            return IsProductInstalledByName(sName, true);
        }

        /// <summary>
        /// Queries the installer live rather than the cache. bCaseSensitive chooses between exact
        /// and lowercase equality of the whole name.
        /// </summary>
        public static bool IsProductInstalledByName(string sName, bool bCaseSensitive)
        {
            var oInstaller = getInstaller();
            foreach (string sProd in oInstaller.Products)
            {
                if (((oInstaller.get_ProductInfo(sProd, "ProductName") == sName) & bCaseSensitive) || ((oInstaller.get_ProductInfo(sProd, "ProductName").ToLower() == sName.ToLower()) && !bCaseSensitive))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches case-sensitively, with special matching for prefixed names left enabled.
        /// </summary>
        public static bool IsProductInstalledfromNamePart(string sParam)
        {
            return IsProductInstalledfromNamePart(new[] { sParam }, true, false);
        }

        public static bool IsProductInstalledfromNamePart(string sParam, bool bCaseSensitive, bool skipSpecialMatching = false)
        {
            return IsProductInstalledfromNamePart(new[] { sParam }, bCaseSensitive, skipSpecialMatching);
        }

        /// <summary>
        /// Runs get-hotfix in a new PowerShell runspace and returns true if any requested KB string
        /// appears in the text form of any result. A null array returns false before any runspace
        /// is created.
        /// </summary>
        public static bool IsWindowsUpdateOrHotFixInstalled(string[] kbNumbers)
        {
            var isInstalled = false;

            if (kbNumbers == null)
                return false;

            Log.Write("Checking if one of the following KB numbers are installed: {0}", string.Join(",", kbNumbers));

            Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
            runspace.Open();

            RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
            // Sets the execution policy only for this process scope, before the hotfix command
            // runs.
            scriptInvoker.Invoke("Set-ExecutionPolicy Unrestricted -Scope Process");

            Pipeline pipeline = runspace.CreatePipeline();
            pipeline.Commands.Add("get-hotfix");

            Collection<PSObject> hotfixResults = pipeline.Invoke();

            foreach (var kb in kbNumbers)
            {
                foreach (var hotfixResult in hotfixResults)
                {
                    var psObject = hotfixResult;
                    // ReSharper disable once PossibleNullReferenceException
                    if (psObject.ToString().Contains(kb))
                    {
                        Log.Write("KB installed: {0}", kb);
                        isInstalled = true;
                        // Breaks only the inner loop. The outer loop goes on to log any other
                        // installed KBs, and isInstalled stays true.
                        break;
                    }
                }
            }

            if (!isInstalled)
            {
                Log.Write("Non of the specified KB's are installed.");
            }

            return isInstalled;
        }

        /// <summary>
        /// Returns true when the TargetProductCode text in the patch's extracted XML equals sGuid
        /// exactly, using an ordinal, case-sensitive comparison. Any error returns false.
        /// </summary>
        public static bool ISProductMsp(string sPath, string sGuid)
        {
            try
            {
                var oInstaller = getInstaller();
                var sXMLData = oInstaller.ExtractPatchXMLData(sPath);
                var oDoc = new XmlDocument();
                oDoc.LoadXml(sXMLData);

                XmlNamespaceManager nsmgr = ConfigFunctions.CreateNsMgr(oDoc);
                var xmlPrefix = ConfigFunctions.XmlPrefix();
                // Each '/' in the relative path is replaced by the prefix, so a prefix p produces
                // p + TargetProduct + p + TargetProductCode.
                if (xmlPrefix != string.Empty)
                    xmlPrefix += @"TargetProduct/TargetProductCode".Replace("/", xmlPrefix);

                // ReSharper disable once PossibleNullReferenceException
                var node = oDoc.SelectSingleNode(xmlPrefix, nsmgr);

                return node.InnerText.Equals(sGuid);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks for sPatchGUID among the patches the installer lists for sProductGUID, but only
        /// after confirming that the product appears in the product list.
        /// </summary>
        public static bool IsProductPatchInstalled(string sProductGUID, string sPatchGUID)
        {
            try
            {
                var oInstaller = getInstaller();
                // Loop through GUIDs on current server.
                foreach (string sProd in oInstaller.Products)
                {
                    if (sProd == sProductGUID)
                    {
                        // Inner loop to examine the patches currently installed for sProductGUID.
                        foreach (string sPatch in oInstaller.get_Patches(sProductGUID))
                        {
                            if (sPatch == sPatchGUID)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            catch
            {
                return true;
            }
        }

        public static ArrayList ListProductGUIDsfromNamePart(string sParam)
        {
            return ListProductGUIDsfromNamePart(new[] { sParam }, true);
        }

        /// <summary>
        /// Collects every product code whose name contains all non-null parts, using the same case
        /// logic as GetGUIDfromNamePart. Unlike that method, it gathers all matches instead of
        /// stopping at the first.
        /// </summary>
        public static ArrayList ListProductGUIDsfromNamePart(string[] sParam, bool bCaseSensitive)
        {
            ArrayList arrList = new ArrayList();
            var oInstaller = getInstaller();
            foreach (string sProd in oInstaller.Products)
            {
                string sCurrentProduct = oInstaller.get_ProductInfo(sProd, "ProductName");
                
                // Set defaults
                bool bMatch = true;

                for (int iProductParam = 0; iProductParam < sParam.Length; iProductParam++)
                {
                    if (sParam[iProductParam] != null)
                    {
                        if (!((sCurrentProduct.Contains(sParam[iProductParam])) & bCaseSensitive))
                        {
                            if (!((sCurrentProduct.ToLower().Contains(sParam[iProductParam].ToLower())) && !bCaseSensitive))
                            {
                                bMatch = false;
                            }
                        }
                    }
                }

                if (bMatch)
                    arrList.Add(sProd);
            }

            return arrList;
        }

        /// <summary>
        /// Defaults to case-insensitive matching, which is the opposite default of the
        /// single-string ListProductGUIDsfromNamePart.
        /// </summary>
        public static ArrayList ListProductsfromNamePart(string sParam)
        {
            return ListProductsfromNamePart(new[] { sParam }, false);
        }

        /// <summary>
        /// Uses the same matching as ListProductGUIDsfromNamePart but collects product names
        /// instead of product codes.
        /// </summary>
        public static ArrayList ListProductsfromNamePart(string[] sParam, bool bCaseSensitive)
        {
            ArrayList arrList = new ArrayList();
            var oInstaller = getInstaller();
            foreach (string sProd in oInstaller.Products)
            {
                string sCurrentProduct = oInstaller.get_ProductInfo(sProd, "ProductName");

                // Set defaults
                bool bMatch = true;

                for (int iProductParam = 0; iProductParam < sParam.Length; iProductParam++)
                {
                    if (sParam[iProductParam] != null)
                    {
                        if (!((sCurrentProduct.Contains(sParam[iProductParam])) & bCaseSensitive))
                        {
                            if (!((sCurrentProduct.ToLower().Contains(sParam[iProductParam].ToLower())) && !bCaseSensitive))
                            {
                                bMatch = false;
                            }
                        }
                    }
                }

                if (bMatch)
                    arrList.Add(sCurrentProduct);
            }

            return arrList;
        }

        /// <summary>
        /// Lists the patch codes the installer reports for sProductGUID. The list is empty when the
        /// product is not installed.
        /// </summary>
        public static List<string> ListProductUpdateGuids(string sProductGUID)
        {
            var colPatchGuids = new List<string>();
            var oInstaller = getInstaller();
            foreach (string sProd in oInstaller.Products)
            {
                if (sProd == sProductGUID)
                {
                    // Loop through patches currently installed for sProductGUID and add GUID to list.
                    foreach (string sPatch in oInstaller.get_Patches(sProductGUID))
                    {
                        colPatchGuids.Add(sPatch);
                    }
                }
            }

            return colPatchGuids;
        }

        /// <summary>
        /// Builds its query path the same way as ISProductMsp and returns the TargetProduct
        /// UpdatedVersion text. Any failure returns empty.
        /// </summary>
        public static string ProductMspUpdatedVersion(string sPath)
        {
            try
            {
                var oInstaller = getInstaller();
                var sXMLData = oInstaller.ExtractPatchXMLData(sPath);
                var oDoc = new XmlDocument();
                oDoc.LoadXml(sXMLData);

                XmlNamespaceManager nsmgr = ConfigFunctions.CreateNsMgr(oDoc);
                var xmlPrefix = ConfigFunctions.XmlPrefix();
                if (xmlPrefix != string.Empty)
                    xmlPrefix += "TargetProduct/UpdatedVersion".Replace("/", xmlPrefix);
                // ReSharper disable once PossibleNullReferenceException
                string sUpdatedVersion = oDoc.SelectSingleNode(xmlPrefix, nsmgr).InnerText;

                return sUpdatedVersion;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the LocalPackage path, or empty if the installer query throws.
        /// </summary>
        private static string getCachedMsiPath(string prodGuid)
        {
            var localMsi = string.Empty;
            try
            {
                var installer = getInstaller();
                localMsi = installer.get_ProductInfo(prodGuid, "LocalPackage");
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }
            return localMsi;
        }

        /// <summary>
        /// Opens the package read-only and prepares the query. The caller executes the returned
        /// view and fetches its records.
        /// </summary>
        private static View getDatabaseView(string sMsiFile, string sQuery)
        {
            var installer = getInstaller();
            var database = installer.OpenDatabase(sMsiFile, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            var view = database.OpenView(sQuery);
            return view;
        }

        /// <summary>
        /// Registry fallback for a single component path. It opens the component's key by its
        /// compressed code and returns the value stored under the compressed product code, but only
        /// if that value names an existing file or folder. A missing key or any read error returns
        /// empty.
        /// </summary>
        private static string getComponentpath(string sGUID, string componentGuid)
        {
            var sSuiteKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\" + GetRegGuid(componentGuid);

            // Open the sKey values for reading.
            RegistryKey krComponent = Registry.LocalMachine.OpenSubKey(sSuiteKey, false);
            try
            {
                // ReSharper disable once PossibleNullReferenceException
                foreach (string sValue in krComponent.GetValueNames())
                {
                    if (sValue == GetRegGuid(sGUID))
                    {
                        string sPath = krComponent.GetValue(sValue).ToString();
                        if (System.IO.Directory.Exists(sPath) || System.IO.File.Exists(sPath))
                        {
                            // Matched the key AND the file/folder path is there, close and return.
                            krComponent.Close();
                            return sPath;
                        }
                    }
                }
            }
                // ReSharper disable once EmptyGeneralCatchClause
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// Expands a 32-character compressed GUID into braced form. The first three groups (8, 4
        /// and 4 characters) are reversed whole. The last 4 and 12 characters are read as
        /// two-character pairs, with the characters of each pair swapped. Example:
        /// 87654321DCBA10FE32547698BADCFE10 becomes {12345678-ABCD-EF01-2345-6789ABCDEF01}. Input
        /// shorter than 32 characters throws from Substring.
        /// </summary>
        private static string GetGuid(string sRegGuid)
        {
            int iCount;

            string sGuid = string.Empty;
            iCount = sRegGuid.Substring(0, 8).ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sGuid += sRegGuid.Substring(0, 8).ToCharArray()[iCount].ToString();
            }

            sGuid += "-";
            iCount = sRegGuid.Substring(8, 4).ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sGuid += sRegGuid.Substring(8, 4).ToCharArray()[iCount].ToString();
            }

            sGuid += "-";
            iCount = sRegGuid.Substring(12, 4).ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sGuid += sRegGuid.Substring(12, 4).ToCharArray()[iCount].ToString();
            }

            sGuid += "-";

            string sTemp = string.Empty;
            for (int i = 0; i < sRegGuid.Substring(16, 4).ToCharArray().Length; i++)
            {
                // Prepending each character reverses every pair: input 3254 appends 23, then 45.
                sTemp = sRegGuid.Substring(16, 4).ToCharArray()[i] + sTemp;
                if (sTemp.ToCharArray().Length == 2)
                {
                    sGuid += sTemp;
                    sTemp = string.Empty;
                }
            }

            sGuid += "-";

            sTemp = string.Empty;
            for (int i = 0; i < sRegGuid.Substring(20, 12).ToCharArray().Length; i++)
            {
                sTemp = sRegGuid.Substring(20, 12).ToCharArray()[i] + sTemp;
                if (sTemp.ToCharArray().Length == 2)
                {
                    sGuid += sTemp;
                    sTemp = string.Empty;
                }
            }

            return "{" + sGuid + "}";
        }

        /// <summary>
        /// Inverse of GetGuid. It strips the braces, splits on hyphens and applies the same
        /// reversals, so {12345678-ABCD-EF01-2345-6789ABCDEF01} becomes
        /// 87654321DCBA10FE32547698BADCFE10. The input needs five hyphen-separated groups or the
        /// indexing throws. Letter case is kept as given.
        /// </summary>
        private static string GetRegGuid(string sGuid)
        {
            int iCount;

            string[] sOrGuid = sGuid.Replace("{", "").Replace("}", "").Split('-');
            string sRegGuid = string.Empty;
            iCount = sOrGuid[0].ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sRegGuid += sOrGuid[0].ToCharArray()[iCount].ToString();
            }

            iCount = sOrGuid[1].ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sRegGuid += sOrGuid[1].ToCharArray()[iCount].ToString();
            }

            iCount = sOrGuid[2].ToCharArray().Length - 1;
            for (; iCount >= 0; iCount--)
            {
                sRegGuid += sOrGuid[2].ToCharArray()[iCount].ToString();
            }

            string sTemp = string.Empty;
            for (int i = 0; i < sOrGuid[3].ToCharArray().Length; i++)
            {
                sTemp = sOrGuid[3].ToCharArray()[i] + sTemp;
                if (sTemp.ToCharArray().Length == 2)
                {
                    sRegGuid += sTemp;
                    sTemp = string.Empty;
                }
            }

            sTemp = string.Empty;
            for (int i = 0; i < sOrGuid[4].ToCharArray().Length; i++)
            {
                sTemp = sOrGuid[4].ToCharArray()[i] + sTemp;
                if (sTemp.ToCharArray().Length == 2)
                {
                    sRegGuid += sTemp;
                    sTemp = string.Empty;
                }
            }

            return sRegGuid;
        }

        /// <summary>
        /// Queries WMI Win32_QuickFixEngineering for hotfix IDs and returns true on the first one
        /// that contains kbNumber. The substring test is ordinal and case-sensitive, so "KB12" also
        /// matches "KB123".
        /// </summary>
        public static bool UpdateInstalled(string kbNumber)
        {
            SC_Trace.Write(@"Checking KB: {0}", kbNumber);

            // Get installed KBs from the system
            var result = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering");

            foreach (var moDate in result.Get())
            {
                var kb = (ManagementObject)moDate;
                var colHotfixID = kb["HotFixID"].ToString();
                SC_Trace.Write(@"Checking: {0}", colHotfixID);

                if (colHotfixID.Contains(kbNumber))
                {
                    SC_Trace.Write(@"Found KB");
                    return true;
                }
            }

            SC_Trace.Write(@"KB not found.");
            return false;
        }
    }

    /// <summary>
    /// An exception that is thrown when retrieving product component path
    /// </summary>
    public class InstallerApiException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallerApiException"/> type
        /// </summary>
        /// <param name="msg">The message to include with the exception</param>
        /// <param name="innerException">The inner exception to wrap in this one</param>
        public InstallerApiException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }
    }
}
