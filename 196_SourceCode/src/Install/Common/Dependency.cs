/*
 * Decides whether the prerequisites listed for a product are present on the machine. Load reads
 * the "key" attribute of a node and of each child node and looks each one up in the shared
 * SC_Product.Dependancies table. It copies the entry into an 11-slot string array and evaluates it
 * with IsDependantInstalled. That method branches on the type in slot 0 to group logic, operating
 * system matching, installed-product lookups, or named checks against WMI, the registry and helper
 * classes. Group entries read the DependantInstalled flags kept in the shared table, which Load
 * writes only for a node's own key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using System.Linq;
using SourceCode.Install.Common.Classes;
using System.Management.Automation;
using System.Windows.Forms;
using System.IO;

namespace SourceCode.Install.Common
{
	/// <summary>
	/// Holds the result of evaluating one prerequisite node. The node's own key and the keys of its
	/// children count as alternatives, and the first one found installed is remembered.
	/// </summary>
	public class Dependency
	{

		/// <summary>
		/// Win32 product-type values as reported in the wProductType field of OSVERSIONINFOEX.
		/// </summary>
		private const int VER_NT_WORKSTATION = 1;
		private const int VER_NT_DOMAIN_CONTROLLER = 2;
		private const int VER_NT_SERVER = 3;
		/// <summary>
		/// Win32 suite-mask bit flags as reported in the wSuiteMask field of OSVERSIONINFOEX; each
		/// value is a single bit so they can be combined.
		/// </summary>
		private const int VER_SUITE_SMALLBUSINESS = 1;
		private const int VER_SUITE_ENTERPRISE = 2;
		private const int VER_SUITE_TERMINAL = 16;
		private const int VER_SUITE_DATACENTER = 128;
		private const int VER_SUITE_SINGLEUSERTS = 256;
		private const int VER_SUITE_PERSONAL = 512;
		private const int VER_SUITE_BLADE = 1024;
		
		/// <summary>
		/// Fills an OSVERSIONINFO; the caller must set dwOSVersionInfoSize to the struct size
		/// before the call, as GetOSVersion does.
		/// </summary>
		[DllImport("kernel32.Dll")]
		public static extern short GetVersionExA(ref OSVERSIONINFO o); 
		/// <summary>
		/// Fills an OSVERSIONINFOEX; GetOSVersion treats a zero build number afterwards as a failed
		/// call and falls back to the shorter struct.
		/// </summary>
		[DllImport("kernel32.Dll")]
		public static extern short GetVersionEx(ref OSVERSIONINFOEX o);

		/// <summary>
		/// Set from nothing in the shown code; DependantType only returns it.
		/// </summary>
		public string _dependantType;
		/// <summary>
		/// The info array of the first alternative found installed, or null when none was.
		/// </summary>
		public string[] _installedDependant;
		/// <summary>
		/// Raw result before inversion; read it through DependantInstalled so that Inverted is
		/// applied.
		/// </summary>
		public bool _dependantInstalled;
		/// <summary>
		/// One 11-slot array per alternative evaluated, in evaluation order: the node's own key
		/// first, then its children.
		/// </summary>
		private List<string[]> _dependantInfo = new List<string[]>();

		public Dependency()
		{
		}

        public Dependency(XmlNode nProductInfo)
        {
            Load(nProductInfo);
        }

		public string DependantType
		{
			get { return (_dependantType); }
		}

		public string[] InstalledDependant
		{
			get { return (_installedDependant); }
		}

		/// <summary>
		/// Reports the raw flag flipped when Inverted is set, so an inverted dependency counts as
		/// met when nothing was found installed.
		/// </summary>
		public bool DependantInstalled
		{
			get 
			{ 
				if (this.Inverted)
				{
					return !_dependantInstalled;
				}
				else
				{
					return _dependantInstalled;
				}
			}
		}

		public List<string[]> DependantInfo
		{
			get { return (_dependantInfo); }
		}

        /// <summary>
        /// Copied from the shared table entry of the node's own key during Load; children do not
        /// change it.
        /// </summary>
        public bool Inverted { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// Evaluates the node's own key first, then each child node, adding an info array for every
        /// key found in SC_Product.Dependancies. Keys that are absent are skipped silently. Calling
        /// Load twice appends to DependantInfo again, and the installed flag keeps any true value
        /// from before, since it is only ever set, never reset, on success.
        /// </summary>
        public void Load(XmlNode nDependanInfo)
        {
            //nType, sType, sInstalled, GUID, NamePart, _FeatureName, _FeatureGuid, _Version, _InstalledVersion, _MaxVersion, _Group
            string[] info = new string[11];
            // An absent attribute yields an empty string, which simply fails the lookup below.
            Key = GetAttributeValue("key", nDependanInfo);
            // Check for shared dependancies
            SC_Product.DependancyObject DO = new SC_Product.DependancyObject();
            if (SC_Product.Dependancies.ContainsKey(Key))
            {
                DO = SC_Product.Dependancies[Key];
                // Clears the shared flag before re-evaluating, so any group that names this key
                // sees false unless the check below succeeds.
                DO.DependantInstalled = false;
                Inverted = DO.Inverted;
                info[0] = DO.Type;
                info[1] = DO.Name;
                info[2] = DO.PostFix;
                info[3] = DO.Guid;
                // Slot 4 stores the NamePart flag as "True" or "False"; IsDependantInstalled
                // converts it back with Convert.ToBoolean.
                info[4] = DO.NamePart.ToString();
                info[5] = DO.FeatureName;
                info[6] = DO.FeatureGuid;
                info[7] = DO.Version;
                info[9] = DO.MaxVersion;
                // Only group types carry slot 10; for every other type it stays null.
                if (DO.Type.Equals("AndGroup"))
                {
                    info[10] = DO.AndGroupItems;
                }
                else if (DO.Type.Equals("OrGroup"))
                {
                    info[10] = DO.OrGroupItems;
                }

                // Slot 8 holds the evaluation result as "True" or "False" and is parsed back on
                // the next line.
                info[8] = IsDependantInstalled(info).ToString();
                _dependantInfo.Add(info);
                // Only the first success is kept, so _installedDependant names the earliest
                // matching alternative.
                if (Convert.ToBoolean(info[8]) && !_dependantInstalled)
                {
                    // Writing the result back into the shared table lets later OrGroup and
                    // AndGroup checks that list this key see it as installed.
                    DO.DependantInstalled = true;
                    _dependantInstalled = true;
                    _installedDependant = info;
                }
            }
            // Each child is one more alternative; unlike the node's own key, its result is not
            // written back to the shared table entry.
            foreach (XmlNode NodeDependant in nDependanInfo)
            {
                try
                {
                    string nKey = GetAttributeValue("key", NodeDependant);
                    if (SC_Product.Dependancies.ContainsKey(nKey))
                    {
                        DO = SC_Product.Dependancies[nKey];
                        string[] nInfo = new string[11];
                        nInfo[0] = DO.Type;
                        nInfo[1] = DO.Name;
                        nInfo[2] = DO.PostFix;
                        nInfo[3] = DO.Guid;
                        nInfo[4] = DO.NamePart.ToString();
                        nInfo[5] = DO.FeatureName;
                        nInfo[6] = DO.FeatureGuid;
                        nInfo[7] = DO.Version;
                        nInfo[9] = DO.MaxVersion;
                        if (DO.Type.Equals("AndGroup"))
                        {
                            nInfo[10] = DO.AndGroupItems;
                        }
                        else if (DO.Type.Equals("OrGroup"))
                        {
                            nInfo[10] = DO.OrGroupItems;
                        }

                        nInfo[8] = IsDependantInstalled(nInfo).ToString();
                        _dependantInfo.Add(nInfo);
                        // The same first-match rule as for the node's own key: later successes do
                        // not replace an earlier one.
                        if (Convert.ToBoolean(nInfo[8]) && !_dependantInstalled)
                        {
                            _dependantInstalled = true;
                            _installedDependant = nInfo;
                        }
                    }
                }
                catch
                {
                    // An exception while handling any child leaves the raw installed flag false at
                    // that point, including a value set earlier in this Load.
                    _dependantInstalled = false;
                }
            }
        }

		/// <summary>
		/// Returns the named attribute's value, or an empty string when the node has no attributes
		/// or lacks that attribute.
		/// </summary>
		private string GetAttributeValue(string sAttribute, XmlNode nNode)
		{
			try
			{
				return(nNode.Attributes.GetNamedItem(sAttribute).Value.ToString());
			}
			catch
			{
				return(string.Empty);
			}
		}

		/// <summary>
		/// Builds the same 11-slot array that Load uses from a shared table entry, then delegates
		/// to the array overload; slot 8 is left null because that overload never reads it.
		/// </summary>
		public static bool IsDependantInstalled(SC_Product.DependancyObject DO)
		{
			string[] info = new string[11];
			info[0] = DO.Type;
			info[1] = DO.Name;
			info[2] = DO.PostFix;
			info[3] = DO.Guid;
			info[4] = DO.NamePart.ToString();
			info[5] = DO.FeatureName;
			info[6] = DO.FeatureGuid;
			info[7] = DO.Version;
			info[9] = DO.MaxVersion;
			if (DO.Type.Equals("AndGroup"))
			{
				info[10] = DO.AndGroupItems;
			}
			else if (DO.Type.Equals("OrGroup"))
			{
				info[10] = DO.OrGroupItems;
			}
			return IsDependantInstalled(info);
		}

		/// <summary>
		/// Branches on slot 0. Group types read flags already stored in the shared table rather
		/// than re-evaluating their members. "Dependancy" and "Alternate" go through the
		/// installed-product checks, and "Other" branches again on the display name in slot 1. Any
		/// type or name not handled returns false. Some branches rewrite slot 1, and because the
		/// array is the one stored in DependantInfo, the stored name changes as well.
		/// </summary>
		public static bool IsDependantInstalled(string[] dependant)
		{
			string sType = dependant[0];

			switch (sType)
			{
				case "OrGroup":
					// Slot 10 is a comma-separated list of keys into SC_Product.Dependancies;
					// empty entries are dropped, so "a,,b" yields two keys.
					string[] sGroupItems = dependant[10].Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
				    SC_Trace.Write(string.Format("Checking OR group: {0}", dependant[10]));
					bool bIsOrValid = false;
                    // Keys missing from the table are skipped, so an empty list or one made only
                    // of unknown keys gives false.
                    foreach (string sOrGroupItem in sGroupItems)
					{
                        SC_Trace.Write(string.Format("Checking: {0}", sOrGroupItem));
                        if (!SC_Product.Dependancies.ContainsKey(sOrGroupItem))
                        {
                            SC_Trace.Write(string.Format("No item found for given dependency: {0}, skipping", sOrGroupItem));
                            continue;
                        }
                        SC_Product.DependancyObject DOLoop = SC_Product.Dependancies[sOrGroupItem];
						if (DOLoop.DependantInstalled)
						{
						    SC_Trace.Write("At least one is installed, return true");
							bIsOrValid = true;
							break;
						}
					}
				    SC_Trace.Write(string.Format("OR valid: {0}", bIsOrValid));
					return bIsOrValid;
				case "AndGroup":
                    SC_Trace.Write(string.Format("Checking AND group: {0}", dependant[10]));
					string[] sAndGroupItems = dependant[10].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					// Unknown keys are skipped here too, so an empty list, or one made only of
					// unknown keys, gives true.
					foreach(string sAndGroupItem in sAndGroupItems)
					{
                        SC_Trace.Write(string.Format("Checking: {0}", sAndGroupItem));
                        if (!SC_Product.Dependancies.ContainsKey(sAndGroupItem))
                        {
                            SC_Trace.Write(string.Format("No item found for given dependency: {0}, skipping", sAndGroupItem));
                            continue;
                        }
                        SC_Product.DependancyObject DOLoop = SC_Product.Dependancies[sAndGroupItem];
						if (!DOLoop.DependantInstalled)
						{
						    SC_Trace.Write("At least one is not installed, return false");
							return false;
						}
					}
                    SC_Trace.Write("Everything is valid, return true.");
					return true;
				case "Windows":
					try
					{
                        SourceCode.Install.Windows.OperatingSystemVersion OSVersion = SourceCode.Install.Windows.OperatingSystemVersion.Current;
                        SC_Trace.Write("Current OS detected as: {0}", OSVersion);
                        
                        // The whole array is handed to OperatingSystemVersion for matching; any
                        // exception during detection counts as not installed.
                        if (!SourceCode.Install.Windows.OperatingSystemVersion.EqualsCurrentOperatingSystem(dependant))
                        {
                            SC_Trace.Write("Operating system not installed: {0}", dependant[1]);
                            return false;
                        }
                        SC_Trace.Write("Matched operating system: {0}", dependant[1]);
                        return true;
					}
					catch(Exception ex)
					{
                        SC_Trace.Write("Could not load ex info: {0}", ex.ToString());
						return false;
					}
				case "Dependancy":
					// Passes name, GUID, feature name, feature GUID and minimum version, with slot
					// 4 parsed as the NamePart flag; "Alternate" is evaluated the same way.
					return CheckDependant(dependant[1], dependant[3], dependant[5], dependant[6], dependant[7], Convert.ToBoolean(dependant[4]));
				case "Alternate":
					return CheckDependant(dependant[1], dependant[3], dependant[5], dependant[6], dependant[7], Convert.ToBoolean(dependant[4]));
				case "Other":
                    SC_Trace.Write("Case other: {0}", dependant[1]);
					switch (dependant[1])
					{
						case "IIS 6.0":
							try
							{
								// Queries the IIS 6 WMI provider on the local machine. If the
								// namespace or query throws, the registry fallback below is used
								// instead.
								ManagementScope Scope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\MicrosoftIISv2");

								try
								{
									ObjectQuery Query = new ObjectQuery("SELECT * FROM IIsWebInfo");
									ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, Query);
                                    foreach (ManagementObject queryObj in Searcher.Get())																	   
									{
                                        // Needs both a major version of exactly 6 and the
                                        // LegacySnapin component; no returned objects gives false.
                                        if (((int)queryObj["MajorIIsVersionNumber"] == 6) && checkISSSubComponents(6, "IIS 6.0"))
                                            return true;
									}
									return false;
								}
								catch
								{
									try
									{
										// The registry fallback checks only the major version; it
										// does not check the LegacySnapin component.
										string keyname = "Software\\Microsoft\\Inetstp";
										string valname = "MajorVersion";
										if (Convert.ToInt32(Registry.LocalMachine.OpenSubKey(keyname).GetValue(valname).ToString()) == 6)
											return true;
										else
											return false;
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
						// Both names share one check: WMI must report major version 7 or higher
						// and the management console component must be present. The loop stops at
						// the first object reporting a lower version.
						case "IIS 8.0 with IIS 6.0 Compatibility":
						case "IIS 7.0 with IIS 6.0 Compatibility":
							try
							{
								ManagementScope Scope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\MicrosoftIISv2");

								try
								{
									ObjectQuery Query = new ObjectQuery("SELECT * FROM IIsWebInfo");
									ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, Query);
                                    foreach (ManagementObject queryObj in Searcher.Get())
                                    {
                                        if ((int)queryObj["MajorIIsVersionNumber"] >= 7)
                                        {
                                            try
                                            {
                                                if (checkISSSubComponents(7, "IIS 7.0 Management Tools"))
                                                    return true;
                                            }
                                            catch
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                            break;					
                                    }
									return false;
								}
								catch
								{
									try
									{
										string keyname = "Software\\Microsoft\\Inetstp";
										string valname = "MajorVersion";
										// The registry fallback needs a major version of exactly
										// 7, so a higher recorded version fails here even though
										// the WMI path accepts it.
										if ((Convert.ToInt32(Registry.LocalMachine.OpenSubKey(keyname).GetValue(valname).ToString()) == 7) && checkISSSubComponents(7, "IIS 7.0 Management Tools"))
											return true;
										else
											return false;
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
						case "IIS 8.0 Management Tools":
							if (checkISSSubComponents(8, "IIS 8.0 Management Tools"))
								return true;
							else
								return false;
						case "IIS 7.0 Management Tools":
							try
							{
                                // When the Microsoft.Web.Administration assembly cannot be loaded,
                                // control falls out of this case and the method returns false.
                                if (Assembly.LoadWithPartialName("Microsoft.Web.Administration") != null)
                                {
                                    if (checkISSSubComponents(7, "IIS 7.0 Management Tools"))
                                        return true;
                                    else
                                        return false;
                                }
							}
							catch
							{
								return false;
							}
							break;
						case "ASP.NET":
							try
							{
								// A missing Components key or ASPNET value throws when ToString is
								// called on null and lands in the catch as false. An empty value
								// falls back to checking that the InetStp\ASP.NET key exists.
								RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components");
								string rv = String.Empty;
								if (String.IsNullOrEmpty(rk.GetValue("ASPNET").ToString()))
								{
									if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\ASP.NET") != null)
										return true;
									else
										return false;
								}
								else
									return true;
							}
							catch (Exception ex)
							{
								return false;
							}
						case "MSMQ":
							return SC_WindowsFunctions.isMSMQInstalled();
						case "SharePoint configured":
							try
							{
                                // Only whether the farm GUID lookup throws matters; its return
                                // value is ignored.
                                SourceCode.Install.Common.Classes.SharePoint.GetSharePointFarmGuid();
								return true;
							}
							catch
							{
								return false;
							}
						case "Windows Media Player":
							// Slot 7 supplies the minimum wmplayer.exe product version; an empty
							// slot accepts any installed version.
							return IsMediaPlayerInstalled(dependant[7]);
						case "Computer is on a Domain":
							return SourceCode.Install.Common.Classes.Network.IsInDomain();
						// The case label is also a format pattern; the service pack checks fill
						// the {0} in slot 1 with the OS name.
						case "Service Pack 1 Required for {0}":
							return ServicePack1RequirementMet(dependant);
						case "Service Pack 2 Required for {0}":
							return ServicePackRequirementMet(dependant);
						case ".NET Framework 3.5.1 Feature":
							// The detected 3.5 version must reach 3.5.30729.4000 in every segment
							// compared by CheckVersion.
							return CheckVersion(SC_WindowsFunctions.isdotNet3_5Installed(), "3.5.30729.4000");
						case "Microsoft .NET Framework 4":
                            return (checkNet4Version());
						case "Microsoft .NET Framework 4.5":
							// 4.5.50709 is compared as a System.Version against the v4 Client
							// registry value.
							return CheckNetVersion("4.5.50709");
						case "Microsoft .NET Framework 4.5.1":
                            // This and the following framework cases compare enum values, so their
                            // declared order is what defines "at least this version".
                            return SourceCode.Install.Windows.DotNetVersionChecker.GetDotNetVersion() >= SourceCode.Install.Windows.DotNetVersion.Net451;
						case "Microsoft .NET Framework 4.5.2":
                            return SourceCode.Install.Windows.DotNetVersionChecker.GetDotNetVersion() >= SourceCode.Install.Windows.DotNetVersion.Net452;
						case "Microsoft .NET Framework 4.6":
                            return SourceCode.Install.Windows.DotNetVersionChecker.GetDotNetVersion() >= SourceCode.Install.Windows.DotNetVersion.Net46;
						case "Microsoft .NET Framework 4.6.1":
                            return SourceCode.Install.Windows.DotNetVersionChecker.GetDotNetVersion() >= SourceCode.Install.Windows.DotNetVersion.Net461;
						case "PowerShell 3":
                            return Windows.PowerShell.GetPowerShellVersion() >= new Version(3, 0);
						case "Microsoft Exchange Server 2010":
							if (SC_WindowsFunctions.isPowerShellInstalled())
								return true;
							else
								return false;
                        case "MS DTC Configuration":
                            // This entry is always reported as not met.
                            return false;
						case "SharePoint Server 2013 Client Components SDK":
						    SC_Trace.Write("Check if SP 2013 client component is installed");
						    // A full SharePoint 2013 install is accepted in place of the separate
						    // client components package.
						    if (InstallChecker.SharePoint2013Installed)
						    {
                                SC_Trace.Write("SP installed, return true");
                                return true;
						    }
                            if (InstallChecker.IsProductInstalledfromNamePart("SharePoint Client Components"))
                            {
                                SC_Trace.Write("Client component installed, return true");
                                return true;
                            }
						    return false;
                        case "KB980368":
                            return CheckKb980368(dependant);
					}
					break;
			}
			return false;
		}

        /// <summary>
        /// Only Vista and Windows Server 2008 need the update to be installed; on any other
        /// detected OS the requirement is met. Slot 1 is overwritten so the stored entry shows the
        /// update's name.
        /// </summary>
        private static bool CheckKb980368(string[] dependant)
        {
            SC_Trace.Write("Checking KB");
            //the KB980368 dependant requires the OperatingSystemVersion for all Win 2008 / Vista versions
            var OSVersion = SourceCode.Install.Windows.OperatingSystemVersion.Current;
            dependant[1] = "Microsoft KB980368";
            if (OSVersion.OSVersion == Windows.OSVersion.Vista || OSVersion.OSVersion == Windows.OSVersion.W2008 )
            {
                SC_Trace.Write("Win 2008 / Vista");
                return InstallChecker.UpdateInstalled("KB980368");
            }
            SC_Trace.Write("Other OS, always true");
            return true;
        }

		/// <summary>
		/// Only Windows Server 2008 R2 is checked, and it must report a service pack major of
		/// exactly 1, so 0 or 2 both fail. Any other OS passes, and slot 1 is replaced with a
		/// generic label. An exception during detection is traced and leaves the result true.
		/// </summary>
		private static bool ServicePack1RequirementMet(string[] dependant)
		{
		    SC_Trace.WriteIndent("Start Check Service Pack Requirement");
			bool bValid = true;
		    try
		    {
		        var OSVersion = SourceCode.Install.Windows.OperatingSystemVersion.Current;
                SC_Trace.Write("Current OS detected as: {0}", OSVersion);
                SC_Trace.Write("{0}", OSVersion.OSServicePackMajor);
			    if (OSVersion.OSVersion == Windows.OSVersion.W2008R2)
			    {
                    SC_Trace.Write("{0} detected, checking service pack version: {1}", OSVersion.OSVersion, OSVersion.OSServicePackMajor);
			        if (OSVersion.OSServicePackMajor != 1)
			        {
                        SC_Trace.Write("Service pack is not valid: '{0}'", OSVersion.OSCSDVersion);
			            bValid = false;
			        }
			        else
			        {
                        SC_Trace.Write("Service pack is valid: {0}", OSVersion.OSCSDVersion);
			        }
			        // Fills the {0} in the case label with the current OS name, for example
			        // "Service Pack 1 Required for " followed by that name.
			        dependant[1] = string.Format(dependant[1], SourceCode.Install.Windows.OperatingSystemVersion.Current.OSVersionString);
			    }
			    else
			    {
                    SC_Trace.Write("OS version is valid.");
			        dependant[1] = "Operating system Service Pack";
			    }
		    }
		    catch (Exception ex)
		    {
                SC_Trace.Write("Error detecting service pack: {0}", ex.ToString());
		    }
			
			SC_Trace.WriteUnindent("End Check Service Pack Requirement");
			return bValid;
		}

		/// <summary>
		/// Same pattern as ServicePack1RequirementMet, but for Windows Server 2008 with a service
		/// pack major of exactly 2; detection errors also leave the result true.
		/// </summary>
		private static bool ServicePackRequirementMet(string[] dependant)
		{
		    SC_Trace.WriteIndent("Start Check Service Pack Requirement");
		    bool bValid = true;
		    try
		    {
		        var OSVersion = SourceCode.Install.Windows.OperatingSystemVersion.Current;
                SC_Trace.Write("Current OS detected as: {0}", OSVersion);
                SC_Trace.Write("{0}", OSVersion.OSServicePackMajor);
                if (OSVersion.OSVersion == Windows.OSVersion.W2008)
				{
                    SC_Trace.Write("{0} detected, checking service pack version: {1}", OSVersion.OSVersion, OSVersion.OSServicePackMajor);
                    if (OSVersion.OSServicePackMajor != 2)
					{
                        SC_Trace.Write("Service pack is not valid: '{0}'", OSVersion.OSCSDVersion);
						bValid = false;
					}
					else
					{
                        SC_Trace.Write("Service pack is valid: {0}", OSVersion.OSCSDVersion);
					}
					dependant[1] = string.Format(dependant[1], SourceCode.Install.Windows.OperatingSystemVersion.Current.OSVersionString);
				}
				else
				{
                    SC_Trace.Write("OS version is valid.");
					dependant[1] = "Operating system Service Pack";
				}
			}
            catch (Exception ex)
            {
                SC_Trace.Write("Error detecting service pack: {0}", ex.ToString());
            }
			
			SC_Trace.WriteUnindent("End Check Service Pack Requirement");
			return bValid;
		}

		/// <summary>
		/// Reads the install directory from the MediaPlayer registry key and compares the
		/// ProductVersion of wmplayer.exe with sVersion. There is no catch here, so a missing key
		/// or value throws to the caller.
		/// </summary>
		private static bool IsMediaPlayerInstalled(string sVersion)
		{
			RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\MediaPlayer");
			string sMediaPlayerFile = Path.Combine( rk.GetValue("Installation Directory").ToString(), "wmplayer.exe");
			rk.Close();
            return CheckVersion(System.Diagnostics.FileVersionInfo.GetVersionInfo(sMediaPlayerFile).ProductVersion, sVersion);
		}

		/// <summary>
		/// Builds a dotted signature string. On the main path it is platform id, major version,
		/// product type, service pack major, and then a product type number on NT 6 and later or 0
		/// before it. For example, platform 2, major 6, product type 1 and service pack 1 give
		/// "2.6.1.1." followed by that number.
		/// </summary>
		public static string GetOSVersion()
		{
			string sOSVersion = String.Empty;
			OSVERSIONINFOEX Ver = new OSVERSIONINFOEX();
			Ver.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
			Dependency.GetVersionEx(ref Ver);
			// A zero build number means the extended struct was not filled, so the signature is
			// rebuilt from the basic struct with the minor version in place of the product type.
			if(Ver.dwBuildNumber == 0)
			{
				OSVERSIONINFO EX = new OSVERSIONINFO();
				EX.dwOSVersionInfoSize=Marshal.SizeOf(typeof(OSVERSIONINFO));
				Dependency.GetVersionExA(ref EX);
				String SP = Environment.OSVersion.ServicePack.ToString().Trim();
				sOSVersion=EX.dwPlatformId+"."+EX.dwMajorVersion+"."+EX.dwMinorVersion;
				if (String.IsNullOrEmpty(SP))
				{
					sOSVersion+=".0";
				}
				else
				{
					// Takes the text after the last space of the service pack name, so "Service
					// Pack 2" contributes "2".
					sOSVersion+="."+SP.Substring(SP.LastIndexOf(' '), SP.Length - SP.LastIndexOf(' ')).Trim();
				}
			}
			else
			{
				sOSVersion=Ver.dwPlatformId+"."+Ver.dwMajorVersion+"."+Convert.ToInt32(Ver.wProductType).ToString()+"."+Ver.wServicePackMajor;
			}
			if (Environment.OSVersion.Version.Major >= 6)
			{
				sOSVersion += "." + SourceCode.Install.Common.Classes.WindowsEdition.WindowsSystemInfo.GetProductTypeNumber();
			}
			else
			{
				sOSVersion += ".0";
			}
			return sOSVersion;
		}

		public static int ValidateVersion(string leftVersion, string rightVersion)
		{
			int value = 0; //versions are equal
			if (String.IsNullOrEmpty(rightVersion))
				rightVersion = "0.0.0.0";
			if (String.IsNullOrEmpty(leftVersion))
				leftVersion = "0.0.0.0";

			if (!leftVersion.Equals(rightVersion))
			{
				int length = 0;
				string[] sLVersion = leftVersion.Split(new char[] { '.' });
				string[] sRVersion = rightVersion.Split(new char[] { '.' });

				if (sLVersion.Length < sRVersion.Length)
					length = sLVersion.Length;
				else
					length = sRVersion.Length;

				for (int i = 0; i < length; i++)
				{
					int nPart1 = Convert.ToInt32(sLVersion[i]);
					int nPart2 = Convert.ToInt32(sRVersion[i]);

					if (nPart1 < nPart2)
					{
						value = -1;
						break;
					}
					if (nPart1 > nPart2)
					{
						value = 1;
						break;
					}
					value = 0;
				}
			}
			return value;
		}

		/// <summary>
		/// Walks the segments of the installed version and fails as soon as one is lower than the
		/// same segment of the required version; segments present in only one of the two strings
		/// are not compared. For example, "3.5.30729.4926" against "3.5.30729.4000" passes all four
		/// segments and returns true.
		/// </summary>
		public static bool CheckVersion(string sProductVersion, string sVersionRequired)
		{		
			// if the version required is blank then it's valid just for existance
			if (sVersionRequired == "") return true;
			if (sProductVersion == "") return false;

			string[] sCurrent = sProductVersion.Split(new char[] {'.'});
			string[] sRequired = sVersionRequired.Split(new char[] {'.'});

			for(int i = 0; i < sCurrent.Length; i++)
			{
				if (sRequired.Length > i && sCurrent.Length > i && Convert.ToInt32(sCurrent[i]) < Convert.ToInt32(sRequired[i]))
				{
					return false; 
				}
			}
			return true;
		}

		/// <summary>
		/// True when the Install value under the v4 Client key parses to a non-zero number; a
		/// missing key or value throws and is turned into false.
		/// </summary>
		public static bool checkNet4Version()
		{
			try
			{
				RegistryKey rkNet4 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\V4\Client");
				if (Convert.ToDecimal(rkNet4.GetValue("Install").ToString()) != 0)
					return true;
				else
					return false;
			}
			catch (Exception)
			{
			}
			return false;
		}
        
        /// <summary>
        /// Runs Get-WindowsFeature through PowerShellUtilWrapper and traces what it reports; an
        /// exception from the call makes the method return false.
        /// </summary>
        public static bool IsInstalled()
        {
            string featureName = " AS-NET-Framework";
            bool featureCheck = false;

            SC_Trace.Write("Net 4.5: Get feature name:" + featureName);
            string strCommand = "Get-WindowsFeature " + featureName;
            SC_Trace.Write("Net 4.5: Run command:" + strCommand);

            try
            {
                featureCheck = SourceCode.Install.Common.Classes.PowerShellUtilWrapper.ExecuteCommand(strCommand);
                SC_Trace.Write("Feature: {0}, is installed: {1}", featureName, featureCheck);
                
				featureCheck = true;
            }
            catch (Exception exception)
            {
                SC_Trace.Write("Exception:" + exception);    
                featureCheck = false;
            }

            return featureCheck;
        }

		/// <summary>
		/// Reads the Version value under the v4 Client key and accepts it when it is at least
		/// minVersion, compared as System.Version. For example, "4.5.51209" meets "4.5.50709". A
		/// lower version, a missing key outside the 4.5 feature path, or any exception gives false.
		/// </summary>
		public static bool CheckNetVersion(string minVersion)
		{
			try
			{
			    SC_Trace.Write("Check if .Net {0} is installed", minVersion);
				RegistryKey rkNet4 = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4\Client");
			    if (rkNet4 != null)
			    {
			        Version currentVersion = new Version(rkNet4.GetValue("Version").ToString());
			        SC_Trace.Write(".Net registry key found. Value: {0}", currentVersion.ToString());

			        if (currentVersion >= new Version(minVersion))
			        {
			            SC_Trace.Write("Version is greater or equal to minimum version.");
			            return true;
			        }   
			    }
			    else
			    {
                    // Without the registry key, a 4.5 requirement can still be met by the OS
                    // feature, but only on Windows NT 6.2.
                    if (minVersion.StartsWith("4.5"))
                    {
                        SC_Trace.Write("Check if OS feature is enabled.");
                        if (Environment.OSVersion.Version.Major == 6 &&
                            Environment.OSVersion.Version.Minor == 2)
                        {
                            if (IsInstalled())
                            {
                                SC_Trace.Write("Framework 4.5 Feature installed.");
                                return true;
                            }
                            else
                            {
                                SC_Trace.Write("Framework 4.6 Feature not installed.");
                            }
                        }
                        else
                        {
                            SC_Trace.Write("OS version not valid for feature check.");
                        }
                    }
                    SC_Trace.Write("Min version cannot be determined from OS feature.");
			    }
				

			}
			catch (Exception ex)
			{
			    SC_Trace.Write(".Net registry key not found. Exception: {0}", ex.ToString());
				return false;
			}
            SC_Trace.Write(".Net registry key not found.");
			return false;
		}

		/// <summary>
		/// Check Depentant with parameters.
		/// Changes: For 4.5 requirement. Use name part only. Like: Microsoft .NET Framework 4.5 CTP
		///			 NamePart Version Support. Like: Microsoft .NET Framework 4.5.50709.x
		/// </summary>
		private static bool CheckDependant(string sName, string sGuid, string sFeature, string sFeatureGuid, string sVersion, bool bNamePart)
		{
		    SC_Trace.Write("Check dependant: {0}", sName);
			bool bInstalled = false;
			if (sGuid != String.Empty && sName != String.Empty && !bNamePart)
			{
				return (CheckVersion(InstallChecker.GetInstallVersionByGUID(sGuid), sVersion) && InstallChecker.IsProductInstalled(sName, sGuid));
			}
			else if (sGuid != String.Empty)
			{
				return (CheckVersion(InstallChecker.GetInstallVersionByGUID(sGuid), sVersion) && InstallChecker.IsProductInstalledByGUID(sGuid));
			}

			else if (sName != String.Empty)
			{
				int loop = 1;
				int startVersion = -1;
                if (sName.Count(c => c == '.') > 2)
				{
				    SC_Trace.Write("Match dependant on full version");
				    bInstalled = InstallChecker.IsProductInstalledfromNamePart(sName, false, false);
				}

				// A trailing "+" widens the match to ten consecutive versions. "Product 4.5+"
				// tries "Product 4.5", then "Product 4.6", and so on up to "Product 4.14". If the
				// last dotted segment is not an integer, only the trimmed name is tried.
				if (sName.EndsWith("+"))
				{
				    SC_Trace.Write("Wildcard character match");
					sName = sName.TrimEnd('+');
					if (Int32.TryParse(sName.Split('.').Last(), out startVersion))
					{
						loop = 10; 
						SC_Trace.Write("Start version: {0}", startVersion);
					}
				}

				for (int i = 0; i < loop; i++)
				{
				    if (i > 0)
				    {
				        sName = sName.Substring(0, sName.LastIndexOf('.')) + "." + (startVersion + i);
				        SC_Trace.Write("Next product for wildcard match: {0}", sName);
				    }

				    bInstalled = false;
					// In name-part mode the name only has to be contained in a product's name. The
					// feature name, feature GUID and minimum version then narrow the match, and a
					// failing feature check ends the whole search with false.
					if (bNamePart)
					{
						// For 4.5
						bInstalled = InstallChecker.IsProductInstalledfromNamePart(sName);

						if (bInstalled && !String.IsNullOrEmpty(sFeature))
						{
							if (InstallChecker.IsFeatureInstalledFromName(InstallChecker.GetNamefromGUID(InstallChecker.GetGUIDfromNamePart(sName.Split(','))), sFeature) == false)
							{
								return false;
							}
						}
						if (bInstalled && !String.IsNullOrEmpty(sFeatureGuid))
						{
							if (!InstallChecker.IsFeatureInstalledFromGUID(InstallChecker.GetNamefromGUID(InstallChecker.GetGUIDfromNamePart(sName.Split(','))), sFeatureGuid))
							{
								return false;
							}
						}
						// For 3.5 sp
						if (bInstalled && !String.IsNullOrEmpty(sVersion))
						{
							bInstalled = false;
							// Any one product matching the name part that meets the minimum
							// version is enough.
							foreach (string VersionNumber in InstallChecker.ListProductsfromNamePart(sName))
							{
								if (CheckVersion(InstallChecker.GetInstallVersionByName(VersionNumber), sVersion) == true)
								{
									bInstalled = true;
									break;
								}
							}
						}
						// End: For 3.5 sp


						if (bInstalled && !String.IsNullOrEmpty(sFeatureGuid))
						{
							if (!InstallChecker.IsFeatureInstalledFromGUID(InstallChecker.GetNamefromGUID(InstallChecker.GetGUIDfromNamePart(sName.Split(','))), sFeatureGuid))
							{
								return false;
							}
						}
						// For 3.5 sp
						if (bInstalled && !String.IsNullOrEmpty(sVersion))
						{
							bInstalled = false;
							foreach (string VersionNumber in InstallChecker.ListProductsfromNamePart(sName))
							{
								if (CheckVersion(InstallChecker.GetInstallVersionByName(VersionNumber), sVersion) == true)
								{
									bInstalled = true;
									break;
								}
							}
						}
						// End: For 3.5 sp
					}
					else
					{
                        // Without name-part mode the name must match exactly and meet the minimum
                        // version.
                        bInstalled = CheckVersion(InstallChecker.GetInstallVersionByName(sName), sVersion) && InstallChecker.IsProductInstalledByName(sName);
					}

					if (bInstalled)
					{						
						return bInstalled;
					}
				}
			}
					
			return false;
		}

		/// <summary>
		/// Reads the IIS Components registry key: LegacySnapin for version 6, and ManagementConsole
		/// for 8, or for 7 when the text contains "Management". A value of "0" or empty, a missing
		/// key or value, or any other version gives false.
		/// </summary>
		public static bool checkISSSubComponents(int IISVersion, string management)
		{
			try
			{
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components");
				string rv = String.Empty;
				string tmpKeyValue = String.Empty;
				switch (IISVersion)
				{
					case 6:
						rv = rk.GetValue("LegacySnapin").ToString();
						if (String.IsNullOrEmpty(rv) || rv.Equals("0"))
							return false;
						else
							return true;
					case 7:
						if (management.Contains("Management"))
						{
							rv = rk.GetValue("ManagementConsole").ToString();
							if (String.IsNullOrEmpty(rv) || rv.Equals("0"))
								return false;
							else
								return true;
						}
						break;
					case 8:
						rv = rk.GetValue("ManagementConsole").ToString();
						if (String.IsNullOrEmpty(rv) || rv.Equals("0"))
							return false;
						else
							return true;
				}
			}
			catch (Exception ex)
			{
				return false;
			}
			return false;
			
		}



		/// <summary>
		/// Mirrors the Win32 OSVERSIONINFO layout field for field; the order and the 128-character
		/// inline string must match for GetVersionExA to fill it.
		/// </summary>
		public struct OSVERSIONINFO
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;
		 
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szCSDVersion; 
		}
		
		/// <summary>
		/// Mirrors the Win32 OSVERSIONINFOEX layout; GetVersionEx fills it only when
		/// dwOSVersionInfoSize is set to its marshalled size.
		/// </summary>
		public struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szCSDVersion;
			public short wServicePackMajor;
			public short wServicePackMinor;
			public short wSuiteMask;
			/// <summary>
			/// The product type is compared with the VER_NT_* values: 1 for workstation, 2 for
			/// domain controller, 3 for server.
			/// </summary>
			public byte wProductType;
			public byte wReserved;
		}

	}
}
