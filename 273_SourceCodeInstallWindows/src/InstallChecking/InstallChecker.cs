/*
 * Answers whether products, patches, features, Windows updates and other prerequisites are present
 * on the machine. It mostly queries the Windows Installer COM automation object, and also reads
 * the registry, runs WMI and PowerShell queries, and calls the dotnet command-line tool.
 * AllInstalledProducts builds a product-code-to-name map once and reuses it while CachingEnabled
 * is on. The name-part check also memoises its answers. ClearCache drops both. DependencyMet
 * receives a dependency type, name, version and match type, and routes them to the matching check.
 * Valid then applies the requested comparison. GetRegGuid and GetGuid convert between braced GUID
 * text and the packed form used for Installer registry key and value names.
 */
using Microsoft.Win32;
using SourceCode.Install.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text.RegularExpressions;
using System.Xml;

namespace SourceCode.Install.Windows.InstallChecking
{
	/// <summary>
	/// Implements IInstallChecking. Several members keep state between calls: the Installer COM
	/// object, the product map, the name-part result cache and the SharePoint flags. The answer a
	/// call gives can therefore depend on earlier calls and on CachingEnabled.
	/// </summary>
	public class InstallChecker : IInstallChecking
	{
		#region Variables

		/// <summary>
		/// Takes a list name and an architecture and returns the text printed by the dotnet tool.
		/// The constructor sets a default, and SetDotNetVersionGetter can replace it so that
		/// DependencyMetDotNetCore parses supplied text without starting a process.
		/// </summary>
		private DotNetCoreVersionGetter _dotNetCoreVersionGetter;

		private WindowsInstaller.Installer _windowsInstaller;

		/// <summary>
		/// Maps product code to ProductName. It is filled lazily by the AllInstalledProducts getter
		/// and set to null by ClearCache, which forces the next read to rebuild it.
		/// </summary>
		private Dictionary<string, string> _allInstalledProducts;

		/// <summary>
		/// With caching off, every read of this property creates a new COM instance. A method that
		/// touches it several times, such as one reading Products and then ProductInfo, therefore
		/// talks to several instances.
		/// </summary>
		private WindowsInstaller.Installer WindowsInstaller
		{
			get
			{
				if (_windowsInstaller == null || CachingEnabled == false)
				{
					var programId = "WindowsInstaller.Installer";
					_windowsInstaller = (WindowsInstaller.Installer)Activator.CreateInstance(Type.GetTypeFromProgID(programId));
					// A null result is only logged, and the null is still returned to the caller.
					if (_windowsInstaller == null)
					{
						Log.Write($"Unable to get Windows Installer using program identifier (ProgID) '{programId}'.");
					}
				}
				return _windowsInstaller;
			}
		}

		private bool _cachingEnabled;

		/// <summary>
		/// Keyed by the requested name parts joined with single spaces, for example "Microsoft
		/// SharePoint Server 2013". It is read only while CachingEnabled is true but written on
		/// every uncached lookup. ClearCache empties it.
		/// </summary>
		private readonly Dictionary<string, bool> _installedFromNamePartCache = new Dictionary<string, bool>();

		/// <summary>
		/// The three SharePoint flags are computed on first read and kept for the object's
		/// lifetime. Neither ClearCache nor CachingEnabled resets them.
		/// </summary>
		private bool? _sharePoint2013Installed;

		private bool? _sharePoint2016Installed;

		private bool? _sharePoint2019Installed;
		#endregion

		public InstallChecker()
		{
			// Caching is on by default, so the Installer object and the product map are reused
			// until a caller turns caching off.
			_cachingEnabled = true;
			_allInstalledProducts = new Dictionary<string, string>();
			// The default getter runs "dotnet --list-runtimes" or "--list-sdks" from the dotnet
			// folder under Program Files. For a 32-bit target it uses the x86 Program Files folder
			// instead. It returns an empty string when the process produces no output.
			_dotNetCoreVersionGetter = new DotNetCoreVersionGetter((list, targetArch) =>
			{
				var programFilesPath = targetArch == OSArchitecture._32Bit ? DefaultFolderPaths.ProgramFilesx86 : Environment.GetEnvironmentVariable("ProgramFiles");
				programFilesPath = Path.Combine(programFilesPath, "dotnet");
				var dotnetProccess = new ProcessWrapper
				{
					WorkingDirectory = programFilesPath,
					ProcessFilename = "dotnet",
					Arguments = $"--list-{list}",
					LogOutput = false
				};
				dotnetProccess.Execute();
				return dotnetProccess.Output ?? string.Empty;
			});
		}

		public Dictionary<string, string> AllInstalledProducts
		{
			get
			{
				Log.WriteDebug($"Start. Caching enabled: {CachingEnabled}");
				// Rebuilds the map when it is null after ClearCache, when it is empty, or when
				// caching is off. On a machine with no products the Installer is therefore queried
				// on every read.
				if (_allInstalledProducts == null || _allInstalledProducts.Count == 0 || CachingEnabled == false)
				{
					Log.Write("Detecting installed products.");
					_allInstalledProducts = new Dictionary<string, string>();
					foreach (var product in WindowsInstaller.Products)
					{
						// A product code that is already present is skipped, so a repeated entry
						// cannot make Add throw.
						if (!_allInstalledProducts.ContainsKey(product.ToString()))
						{
							try
							{
								var productCode = product.ToString();
								var productName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
								Log.Write($"Added: '{productCode}' : '{productName}'");
								_allInstalledProducts.Add(productCode, productName);
							}
							catch (Exception e)
							{
								Log.Write($"Could not add '{product}' to the dictionary of installed products. Exception: {e}");
								Log.Write("The following products have already been added to the dictionary:");
								foreach (var key in _allInstalledProducts.Keys)
								{
									Log.Write(key);
								}
								// The failure is logged together with the codes gathered so far
								// and then rethrown. A single product whose name cannot be read
								// makes the whole property throw.
								throw;
							}
						}
					}
					Log.Write($"AllInstalledProducts count: {_allInstalledProducts?.Count}");
				}
				return _allInstalledProducts;
			}

			// Lets a caller supply the map. While caching is on and the map is non-empty, the
			// getter returns it without querying the Installer.
			set
			{
				_allInstalledProducts = value;
			}
		}

		public bool SharePoint2013Installed
		{
			get
			{
				// True if either the Server or the Foundation edition name is found. This goes
				// through the single-part overload, which is case-sensitive and keeps the special
				// matching for names starting with "K2".
				if (!_sharePoint2013Installed.HasValue)
				{
					_sharePoint2013Installed = IsProductInstalledfromNamePart("Microsoft SharePoint Server 2013") ||
											   IsProductInstalledfromNamePart("Microsoft SharePoint Foundation 2013");
				}
				return _sharePoint2013Installed.Value;
			}
		}

		public bool SharePoint2016Installed
		{
			get
			{
				if (!_sharePoint2016Installed.HasValue)
				{
					_sharePoint2016Installed = IsProductInstalledfromNamePart("Microsoft SharePoint Server 2016") ||
										 IsProductInstalledfromNamePart("Microsoft SharePoint Foundation 2016");
				}
				return _sharePoint2016Installed.Value;
			}
		}

		public bool SharePoint2019Installed
		{
			get
			{
				if (!_sharePoint2019Installed.HasValue)
				{
					_sharePoint2019Installed = IsProductInstalledfromNamePart("Microsoft SharePoint Server 2019") ||
										 IsProductInstalledfromNamePart("Microsoft SharePoint Foundation 2019");
				}
				return _sharePoint2019Installed.Value;
			}
		}

		/// <summary>
		/// Reads every HotFixID from WMI's Win32_QuickFixEngineering class. The test is a substring
		/// test, so "KB123" is found in "KB1234". The first hit returns true.
		/// </summary>
		public bool UpdateInstalled(string kbNumber)
		{

			Log.Write("Checking KB: {0}", kbNumber);

			ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT HotFixID FROM Win32_QuickFixEngineering");

			foreach (ManagementObject queryObj in searcher.Get())
			{
				var foundKb = queryObj["HotFixID"].ToString();
				Log.Write("Checking: {0}", foundKb);
				if (foundKb.Contains(kbNumber))
				{
					Log.Write("Found KB");
					return true;
				}
			}

			Log.Write("KB not found.");
			return false;
		}

		/// <summary>
		/// Tries the cached product map by code first. If that fails, it enumerates the Installer
		/// live and looks for an exact, case-sensitive ProductName match.
		/// </summary>
		public bool IsProductInstalled(string name, string guid)
		{
			if (IsProductInstalledByGUID(guid))
				return true;
			if (IsProductInstalledByName(name))
				return true;
			return false;

		}

		/// <summary>
		/// Resolves the product code from the exact case-sensitive name, then looks for the feature
		/// name in that product's feature list. Unlike IsFeatureInstalledFromGUID, it does not
		/// check the feature's install state. Any exception gives false.
		/// </summary>
		public bool IsFeatureInstalledFromName(string productName, string featureName)
		{
			try
			{
				WindowsInstaller.StringList features = WindowsInstaller.Features[GetGUIDfromName(productName)];
				for (int j = 0; j < features.Count; j++)
				{
					if (featureName == features[j])
						return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		public bool IsProductInstalledByName(string name)
		{
			return IsProductInstalledByName(name, true);
		}
		public bool IsProductInstalledByName(string name, bool caseSensitive)
		{
			foreach (var product in WindowsInstaller.Products)
			{
				string strProductName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"].Trim();
				// When caseSensitive is true, an ordinal Equals must hold. Otherwise an
				// OrdinalIgnoreCase comparison is used. Only the installed name is trimmed, not
				// the argument.
				if ((strProductName.Equals(name)) & caseSensitive || ((strProductName.Equals(name, StringComparison.OrdinalIgnoreCase)) && caseSensitive == false))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds pairs of (ProductName, major version as text) for every product and looks for an
		/// exact pair. The version argument must be the bare major number, for example "16" for a
		/// VersionString of "16.0.4351.1000". A "16.0" argument never matches.
		/// </summary>
		public bool IsProductInstalledByMajorVersion(string name, string version)
		{
			try
			{

				List<KeyValuePair<string, string>> products = new List<KeyValuePair<string, string>>();

				foreach (var product in WindowsInstaller.Products)
				{
					string strProductName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
					// Parsing with System.Version throws on a malformed VersionString. That
					// exception turns the whole call into false, even if another product would
					// have matched.
					int os = new System.Version(WindowsInstaller.ProductInfo[product.ToString(), "VersionString"]).Major;

					var item = new KeyValuePair<string, string>(strProductName, os.ToString());
					products.Add(item);

				}
				if (products.Contains(new KeyValuePair<string, string>(name, version)))
				{
					return true;
				}

			}
			catch
			{
				return false;
			}
			return false;
		}


		/// <summary>
		/// Looks up the patch codes only under the product whose code equals productGuid exactly,
		/// braces and case included. An exception anywhere makes this method return true.
		/// </summary>
		public bool IsProductPatchInstalled(string productGuid, string patchGuid)
		{
			try
			{
				foreach (object product in WindowsInstaller.Products)
				{
					if (product.ToString() == productGuid)
					{
						foreach (object patch in WindowsInstaller.Patches[productGuid])
						{
							if ((string)patch == patchGuid)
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

		/// <summary>
		/// Extracts the patch's XML summary from the .msp file and reads the PatchGUID attribute of
		/// the root element. Any failure, including a missing attribute, returns an empty string.
		/// </summary>
		public string GetmspGUID(string path)
		{
			try
			{
				string strPatchXmlData;
				XmlDocument xmlDoc = new XmlDocument();
				strPatchXmlData = WindowsInstaller.ExtractPatchXMLData(path);
				xmlDoc.LoadXml(strPatchXmlData);
				return xmlDoc.DocumentElement.Attributes.GetNamedItem("PatchGUID").Value;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// The feature must appear in the product's feature list and its state must be something
		/// other than absent. Any exception, such as an unknown product code, gives false.
		/// </summary>
		public bool IsFeatureInstalledFromGUID(string productGuid, string featureName)
		{
			try
			{
				WindowsInstaller.StringList features = WindowsInstaller.Features[productGuid];
				for (int j = 0; j < features.Count; j++)
				{
					if (featureName == features[j])
						if (WindowsInstaller.FeatureState[productGuid, featureName] != global::WindowsInstaller.MsiInstallState.msiInstallStateAbsent)
							return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the codes of products whose names contain every non-null part. In case-sensitive
		/// mode an ordinal Contains must hold; otherwise an OrdinalIgnoreCase IndexOf must find the
		/// part. Null parts are ignored. An empty array, or one with only nulls, matches every
		/// product.
		/// </summary>
		public ArrayList ListProductsfromNamePart(string[] nameParts, bool caseSensitive)
		{
			ArrayList products = new ArrayList();
			foreach (var product in WindowsInstaller.Products)
			{
				string strProductName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
				bool match = true;
				foreach (var part in nameParts)
				{
					if (part != null)
					{
						if ((strProductName.Contains(part)) & caseSensitive)
						{
							// CS OK
						}
						else if ((strProductName.IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0) || caseSensitive)
						{
							match = false;
						}
					}
				}
				if (match)
				{
					products.Add(product.ToString());
				}
			}
			return products;
		}

		/// <summary>
		/// Single-part form of the search above, always case-insensitive.
		/// </summary>
		public ArrayList ListProductsfromNamePart(string sParam)
		{
			var values = new string[1]; values[0] = sParam;
			return ListProductsfromNamePart(values, false);
		}

		/// <summary>
		/// Finds the product code by exact, case-sensitive name and reads its VersionString. If the
		/// name is not found or the lookup throws, it returns an empty string.
		/// </summary>
		public string GetInstallVersionByName(string sProduct)
		{
			try
			{
				return WindowsInstaller.ProductInfo[GetGUIDfromName(sProduct), "VersionString"];
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// CreateNsMgr binds the root's default namespace to the prefix "a". The second query
		/// starts with //, so it finds the first UpdatedVersion anywhere in the document; the
		/// TargetProduct query only has to return a node. Any failure returns an empty string.
		/// </summary>
		public string GetmspUpdatedVersion(string path)
		{
			try
			{
				string strPatchXmlData;
				XmlDocument xmlDoc = new XmlDocument();
				strPatchXmlData = WindowsInstaller.ExtractPatchXMLData(path);
				xmlDoc.LoadXml(strPatchXmlData);
				XmlNamespaceManager ns = CreateNsMgr(xmlDoc);
				return xmlDoc.DocumentElement.SelectSingleNode("//a:TargetProduct", ns).SelectSingleNode("//a:UpdatedVersion", ns).InnerText;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Reads ProductVersion from the Property table of the given .msi file, not from the
		/// installed product.
		/// </summary>
		public string GetMsiVersion(string sMsiFile)
		{
			return GetPropertyValue(sMsiFile, "ProductVersion");
		}

		public string GetWindowsInstallerVersion()
		{
			return WindowsInstaller.Version;
		}

		/// <summary>
		/// Returns the patch codes of the product whose code matches exactly. If no installed
		/// product has that code, the list is empty.
		/// </summary>
		public List<string> ListProductUpdateGuids(string productGuid)
		{
			List<string> guids = new List<string>();
			foreach (object product in WindowsInstaller.Products)
			{
				if (product.ToString() == productGuid)
				{
					foreach (string patch in WindowsInstaller.Patches[productGuid])
					{
						guids.Add(patch);
					}
				}
			}
			return guids;
		}


		/// <summary>
		/// Turning this off makes the WindowsInstaller and AllInstalledProducts properties rebuild
		/// on every read. It also stops name-part lookups from reading their cache, although they
		/// still write to it.
		/// </summary>
		public bool CachingEnabled
		{
			get
			{
				return _cachingEnabled;
			}

			set
			{
				Log.Write("Change caching enabled from: {0} to {1}", _cachingEnabled, value);
				_cachingEnabled = value;
			}
		}

		/// <summary>
		/// Nulls the product map so the next read rebuilds it, and empties the name-part cache. The
		/// COM object and the SharePoint flags are kept.
		/// </summary>
		public void ClearCache()
		{
			Log.Write("Clear.");
			_allInstalledProducts = null;
			_installedFromNamePartCache.Clear();
		}

		/// <summary>
		/// Scans every component key under the LocalSystem Installer user data. A component belongs
		/// to the product when three things hold: it has a value named with the product's packed
		/// code, the product's key exists under Products, and the value's path exists on disk.
		/// Matching component keys are converted back to braced GUIDs.
		/// </summary>
		public List<string> GetComponents(string sGUID)
		{
			RegistryKey localKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components", false);
			List<string> components = new List<string>();
			foreach (string compkey in localKey.GetSubKeyNames())
			{
				RegistryKey localKey9 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\" + compkey, false);
				foreach (string compval in localKey9.GetValueNames())
				{
					try
					{
						if (compval == GetRegGuid(sGUID))
						{
							RegistryKey prodKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + compval, false);
							if (prodKey != null)
							{
								string compFolder = localKey9.GetValue(compval).ToString();
								if (Directory.Exists(compFolder) || File.Exists(compFolder))
								{
									components.Add(GetGuid(compkey));
								}
							}
						}
					}
					catch (Exception ex)
					{
						// A failure while reading one value is logged and the scan continues with
						// the next value.
						Log.Write($"Unable to Getcomponent {compval}. Exception {ex}");
					}
				}
			}

			return components;

		}

		/// <summary>
		/// Asks the Installer for the component's path first. An exception, or a null or empty
		/// path, falls back to reading the path directly from the registry.
		/// </summary>
		public string GetComponentPath(string productGuid, string guid)
		{
			try
			{
				string path = WindowsInstaller?.ComponentPath[productGuid, guid];
				if (!String.IsNullOrEmpty(path))
				{
					return path;
				}
			}
			catch (Exception ex)
			{
			   Log.Write($"Unable to get component path. Exception: {ex}");
			}
			Log.Write(
            $"Unable to get component path from Windows Installer and will try to get from registry. [productGuid:'{productGuid}'|guid:'{guid}']");
			return GetComponentPathFromRegistry(productGuid, guid);
		}

		/// <summary>
		/// Uses the same matching rules as ListProductsfromNamePart but returns only the first
		/// matching product code. If nothing matches, it returns an empty string.
		/// </summary>
		public string GetGUIDfromNamePart(string[] productNames, bool caseSensitive)
		{
			foreach (var product in WindowsInstaller.Products)
			{
				string strProductName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
				bool match = true;
				foreach (var name in productNames)
				{
					if (name != null)
					{
						if ((strProductName.Contains(name)) & caseSensitive)
						{
							// CS OK
						}
						else if ((strProductName.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) || caseSensitive)
						{
							match = false;
						}
					}
				}
				if (match)
				{
					return product.ToString();
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Finds the first product whose name contains productName, ignoring case, and reads its
		/// version. Any exception along the way is logged and leaves the result empty.
		/// </summary>
		public string GetInstalledVersion(string productName)
		{
			var previousInstalledVersion = string.Empty;

			try
			{
				Log.Write("Start getting previous installed version of: {0}", productName);
				var guid = GetGUIDfromNamePart(new[] { productName }, false);
				Log.Write("GUID of name part: {0}", guid);
				Log.Write("Get installed version from GUID.");
				previousInstalledVersion = GetInstallVersionByGUID(guid);
				Log.Write("Previous installed version: {0}", previousInstalledVersion);
			}
			catch (Exception ex)
			{
				Log.Write("Could not get previous installed version. Ex: {0}", ex.Message);
			}

			return previousInstalledVersion;
		}

		public string GetInstallVersionByGUID(string guid)
		{
			try
			{
				return WindowsInstaller.ProductInfo[EnsureGuidFormat(guid), "VersionString"];
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Trims any braces and adds one pair back, so both "abc" and "{abc}" become "{abc}". Case
		/// is left unchanged, and a null argument throws.
		/// </summary>
		public string EnsureGuidFormat(string guid)
		{
			return "{" + guid.Trim(new[] { '{', '}' }) + "}";
		}

		public bool IsProductInstalledByGUID(string guid)
		{
			Log.Write("Is product installed by GUID: {0}", guid);

			if (string.IsNullOrEmpty(guid))
			{
				Log.Write("GUID is null or empty, returning false.");
				return false;
			}

			// The map uses the default ordinal comparer, so the code must match the Installer's
			// text exactly apart from the braces.
			return AllInstalledProducts.ContainsKey(EnsureGuidFormat(guid));
		}

		/// <summary>
		/// Single-part form: case-sensitive, with the special "K2" matching enabled.
		/// </summary>
		public bool IsProductInstalledfromNamePart(string namePart)
		{
			return IsProductInstalledfromNamePart(new[] { namePart }, true, false);
		}

		/// <summary>
		/// Only names starting with "K2 " are checked; for any other name the method returns false.
		/// The version's last dotted segment is replaced by a digits pattern. The version and the
		/// name are both then used as regular expressions against the cached product names.
		/// </summary>
		public bool IsK2ProductInstalledFromVersionOnly(string productName, string version)
		{
			var result = false;

			Log.Write($"Is product {productName} installed for version {version}");

			if (productName.StartsWith("K2 "))
			{
				if (!string.IsNullOrEmpty(version))
				{
					//Normally we are installing with like 10.28.45860.0 but this will appear like reg 10.28.\d+\
					version = version.Substring(0, version.LastIndexOf(".", StringComparison.InvariantCultureIgnoreCase)) + @".\d+";
				}

				foreach (var item in AllInstalledProducts.Values)
				{
					// The version pattern is matched case-sensitively and the name pattern
					// ignoring case. An empty version matches every product name.
					if (Regex.IsMatch(item, version) && Regex.IsMatch(item, productName, RegexOptions.IgnoreCase))
					{
						Log.Write($"Match {item} found for version {version}");
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Compiles the input by matching it against an empty string. A pattern that fails to
		/// compile is escaped so it matches literally; for example, "C++" becomes "C\+\+". Valid
		/// patterns are returned unchanged and keep their regex meaning.
		/// </summary>
		public string ValidateOrEscapeRegex(string input)
		{
			try
			{
				Regex.IsMatch(string.Empty, input);
			}
			catch
			{
				// invalid regex
				input = Regex.Escape(input);
			}
			return input;
		}

		/// <summary>
		/// Matches the pattern case-sensitively against every cached product name and returns true
		/// at the first hit. An invalid pattern throws.
		/// </summary>
		public bool IsInstalledRegex(string inputRegex)
		{
			Log.Write($"Search for installed products matching: {inputRegex}");
			foreach (string item in AllInstalledProducts.Values)
			{
				if (Regex.IsMatch(item, inputRegex))
				{
					Log.Write($"Found match: {item}");
					return true;
				}
			}
			Log.Write("No match found");
			return false;
		}

		/// <summary>
		/// Checks whether any cached product name matches the requested parts. The result is cached
		/// under the joined name. Names starting with "K2" use word-and-version matching unless
		/// skipSpecialMatching is set. Other names are tested with each part both as a pattern and
		/// as literal text.
		/// </summary>
		public bool IsProductInstalledfromNamePart(string[] nameParts, bool bCaseSensitive, bool skipSpecialMatching = false)
		{
			Log.WriteDebug("Check if installed: {0}", nameParts[0]);
			Log.WriteDebug("Skip Special Matching: {0}", skipSpecialMatching);
			var bFound = false;
			// The cache key holds only the joined parts, for example ["SharePoint", "2013"] giving
			// "SharePoint 2013". With caching on, a later call with the same parts but different
			// flags gets the earlier answer.
			var originalRequestedName = nameParts.Aggregate(string.Empty, (current, p) => current + " " + p).Trim();

			var direction = bCaseSensitive
				? StringComparison.CurrentCulture
				: StringComparison.CurrentCultureIgnoreCase;

			var options = bCaseSensitive
				? RegexOptions.None
				: RegexOptions.IgnoreCase;

			var validatedInputParts = new Dictionary<string, string>();
			foreach (var part in nameParts)
			{
				// Parts are dictionary keys, so duplicate parts make Add throw.
				validatedInputParts.Add(part, ValidateOrEscapeRegex(part));
			}
			if (CachingEnabled && _installedFromNamePartCache.ContainsKey(originalRequestedName))
			{
				Log.WriteDebug("using cached value");
				bFound = _installedFromNamePartCache[originalRequestedName];
			}
			else
			{
				foreach (var product in AllInstalledProducts.Values)
				{
					var match = true;
					foreach (var partIn in nameParts)
					{
						var part = partIn;
						if (part != null)
						{
							part = validatedInputParts[partIn]; //regex validation

							// Here match is reassigned for every part without an early exit, so
							// with several parts only the last non-null part decides.
							if (product.StartsWith("K2") && !skipSpecialMatching)
							{
								// We look for like "Platform 1.1.2" or "Platform (K2 version 1.1.2)"
								match = Regex.IsMatch(product, Regex.Escape(part) + @"\s[\d(]");
								// The case-sensitive first attempt needs the part followed by
								// whitespace and then a digit or "(". For example, "Platform"
								// matches "K2 Platform 5.2". If that fails, the escaped part may
								// appear anywhere, with the case option applied.
								if (!match)
								{
									Log.Write($"No match: {product}. Try component name matching...");
									match = Regex.IsMatch(product, Regex.Escape(part), options); //Compare Component Name
								}
							}
							else
							{
								// The first part whose pattern matches accepts the product and
								// skips the remaining parts. A part that neither matches as a
								// pattern nor appears literally rejects the product. A part found
								// only literally lets the loop go on to the next part.
								if (Regex.IsMatch(product, part, options))
								{
									break;
								}
								if ((product.IndexOf(partIn, direction) < 0))
								{
									match = false;
									break;
								}
							}
						}
					}
					if (match)
					{
						Log.WriteDebug($"Found match: {product}");
						bFound = true;
						break;
					}
				}
				// The result is stored even when caching is off, so it is available once caching
				// is turned back on.
				if (!_installedFromNamePartCache.ContainsKey(originalRequestedName))
				{
					_installedFromNamePartCache.Add(originalRequestedName, bFound);
				}
			}
			Log.Write($"{originalRequestedName} installed: {bFound}");
			return bFound;
		}

		/// <summary>
		/// Single-part form, case-sensitive.
		/// </summary>
		public List<string> ListProductGUIDsfromNamePart(string sParam)
		{
			return ListProductGUIDsfromNamePart(new[] { sParam }, true);
		}

		/// <summary>
		/// Same matching rules as ListProductsfromNamePart, returned as a typed list of product
		/// codes.
		/// </summary>
		public List<string> ListProductGUIDsfromNamePart(string[] nameParts, bool caseSensitive)
		{
			var products = new List<string>();
			foreach (var product in WindowsInstaller.Products)
			{
				string strProductName = WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
				bool match = true;
				foreach (var name in nameParts)
				{
					if (name != null)
					{
						if ((strProductName.Contains(name)) & caseSensitive)
						{
							// CS OK
						}
						else if ((strProductName.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) || caseSensitive)
						{
							match = false;
						}
					}
				}
				if (match)
				{
					products.Add(product.ToString());
				}
			}
			return products;
		}
		public void SetCaching(bool enableCaching)
		{
			CachingEnabled = enableCaching;
		}

		/// <summary>
		/// Runs Get-HotFix in a new PowerShell runspace and returns true if any KB string appears
		/// in the string form of any result. A null array gives false, and so does an empty one.
		/// </summary>
		public bool IsWindowsUpdateOrHotFixInstalled(string[] kbNumbers)
		{
			bool result = false;
			if (kbNumbers == null) return false;

			Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
			runspace.Open();
			RunspaceInvoke invoker = new RunspaceInvoke(runspace);
			// Setting the execution policy at process scope applies only to this process, not to
			// the machine-wide setting.
			invoker.Invoke("Set-ExecutionPolicy Unrestricted -Scope Process");
			Pipeline pipeline = runspace.CreatePipeline();
			pipeline.Commands.Add("get-hotfix"); //Get updates

			var getHotfixResults = pipeline.Invoke();

			foreach (string kb in kbNumbers)
			{
				foreach (PSObject results in getHotfixResults)
				{
					if (results.ToString().Contains(kb))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		#region new code

		/// <summary>
		/// Declared virtual so a derived class can substitute the framework version that
		/// DependencyMet compares.
		/// </summary>
		public virtual DotNetVersion GetInstalledDotNetFramework()
		{
			return DotNetVersionChecker.GetDotNetVersion();
		}

		public bool DependencyMet(AllowedDependencyType type, string name, string version, MatchType matchType, bool ensureArchitecture, OSArchitecture targetArch)
		{
			Log.Write("Check if dependency met: {0} - {1} {2} Match: {3}", type, name, version, matchType);

			// The name is split on '|' before any version is appended, so the name-part and
			// registry checks use only the name's own parts.
			var nameparts = name.Split('|');

			switch (type)
			{
				case AllowedDependencyType.DotNetFramework:
					var targetFrameworkVersion = DotNetVersionChecker.GetDotNetVersionFromString(version);
					// A version string that maps to no known framework fails the check instead of
					// being compared.
					if (targetFrameworkVersion == DotNetVersion.Unknown)
					{
						Log.Write("Unknown target .NET framework. Dependency cannot be met.");
						return false;
					}
					var framework = GetInstalledDotNetFramework();
					Log.Write("Check DotNet");
					return Valid(framework, targetFrameworkVersion, matchType);

				case AllowedDependencyType.OperatingSystem:
					return OperatingSystemValid(name, version, matchType);

				case AllowedDependencyType.Application:
				case AllowedDependencyType.Component:
					Log.Write($"Check {type.ToString()}");
					// The version is appended after a space, so "Foo" and "2.1" become "Foo 2.1".
					// This combined text is used only by the EqualTo and Regex branches.
					if (!string.IsNullOrEmpty(version))
					{
						name = $"{name} {version}";
					}
					if (matchType == MatchType.EqualTo)
					{
						Log.WriteDebug($"Try exact match for: {name}");
						return AllInstalledProducts.ContainsValue(name);
					}
					if (matchType == MatchType.Regex)
					{
						Log.WriteDebug($"Try regex match for: {name}");
						return IsInstalledRegex(name);
					}
					// First tries the K2 special matching. If that finds nothing, it retries with
					// plain part matching. With caching on, the retry returns the first call's
					// cached answer because the cache key ignores the flags.
					var isInstalled = IsProductInstalledfromNamePart(nameparts, false);
					if (!isInstalled)
					{
						isInstalled = IsProductInstalledfromNamePart(nameparts, false, true);
					}
					return isInstalled;
				case AllowedDependencyType.ApplicationWithVersion:
					return DependencyMetApplicationWithVersion(nameparts, version, matchType, ensureArchitecture);
				case AllowedDependencyType.DotNetCore:
					return DependencyMetDotNetCore(name, version, matchType, targetArch);
				case AllowedDependencyType.IIS:
					// Both versions are reduced to major.minor before comparing. Version treats a
					// missing build number as smaller than 0, so 10.0 and 10.0.17763 would
					// otherwise compare as unequal.
					Version iisVersion = IISController.GetIisVersion();
					var requiredVersion = new Version(version);
					Version shortIisVersion = new Version(iisVersion.Major, iisVersion.Minor);
					Version shortRequiredVersion = new Version(requiredVersion.Major, requiredVersion.Minor);
					Log.Write($"Check IIS: {shortIisVersion} vs {shortRequiredVersion}");
					return Valid(shortIisVersion, shortRequiredVersion, matchType);

				case AllowedDependencyType.IISComponent:
					Log.Write($"Check if compnent {name} is installed as {version}");
					// The version argument carries the registry value name to look up; the name is
					// used only in the log line.
					return CheckISSSubComponents(version);
				case AllowedDependencyType.PowerShell:
					Log.Write("Check PowerShell");
					return Valid(PowerShell.GetPowerShellVersion(), new Version(version), matchType);

				case AllowedDependencyType.Debug:
					// Parses "true" or "false", ignoring case. Any other text throws
					// FormatException.
					return bool.Parse(version);
				case AllowedDependencyType.VisualStudio:
					return VisualStudioHelpers.VisualStudioInstalled(name, version);

				default:
					throw new NotSupportedException($"Dependency checks for {name} is not yet supported.");
			}
		}

		[SourceCode.Install.Logging.CommonAttribute.AvailableAsVariable()]
		public bool Windows10OrLater()
		{
			return OperatingSystemValid("Microsoft Windows", "10", MatchType.EqualTo) ||
				   OperatingSystemValid("Microsoft Windows Server", "2016", MatchType.EqualTo) ||
				   OperatingSystemValid("Microsoft Windows Server", "2019", MatchType.EqualTo);
		}
		[SourceCode.Install.Logging.CommonAttribute.AvailableAsVariable()]
		public bool OperatingSystemValid(string name, string version, MatchType matchType = MatchType.EqualTo)
		{
			OperatingSystemVersion current = OperatingSystemVersion.Current;
			var currentOsVersion = new Version(current.OSMajorVersion, current.OSMinorVersion);

			var targerOSVersinInfo = OSVersionInfo.GetOSVersionInfo(name + " " + version);

			Log.Write("Check OS");
			if (current._OSProductType != targerOSVersinInfo._OSProductType)
			{
				Log.Write("Cannot compare workstation to server OS");
				return false;
			}
			return Valid(currentOsVersion, targerOSVersinInfo.Version, matchType);

		}

		/// <summary>
		/// Searches the registry uninstall entries for a visible entry whose DisplayName contains
		/// every part, case-sensitively. Its DisplayVersion is then compared with the required
		/// version. The first entry that passes ends the search.
		/// </summary>
		private bool DependencyMetApplicationWithVersion(string[] nameparts, string version, MatchType matchType, bool ensureArchitecture)
		{
			var valid = false;
			foreach (var item in GetInstalledProgramsFromRegistry())
			{
				var isMatch = true;
				foreach (var namepart in nameparts)
				{
					isMatch &= item.Item1.Contains(namepart);
				}

				if (isMatch)
				{
					// Both versions are parsed before the architecture filter runs. A
					// name-matching entry with an empty or malformed DisplayVersion therefore
					// throws even if it would have been skipped.
					var value1 = new Version(item.Item2);
					var value2 = new Version(version);
					if (ensureArchitecture)
					{
						// The display name must contain "x64" on a 64-bit system or "x86"
						// otherwise. Entries with neither are skipped.
						var architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
						if (!item.Item1.Contains(architecture))
						{
							continue;
						}
					}
					valid = Valid(value1, value2, matchType);
					if (valid) { break; }
				}
			}
			return valid;
		}

		/// <summary>
		/// Reads the named value under the IIS Components registry key. An empty value or "0" means
		/// absent, and any other value means present. A missing key or value throws inside the try
		/// and is logged as false.
		/// </summary>
		public static bool CheckISSSubComponents(string name)
		{
			try
			{
				var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components");
				var value = key.GetValue(name).ToString();
				if (string.IsNullOrEmpty(value) || value.Equals("0"))
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Write(string.Format("Unable to determine component state: {0}", ex));
				return false;
			}
		}

		#endregion
		/// <summary>
		/// Returns the first cached product name containing the part by ordinal, case-sensitive
		/// comparison. Returns null if none does.
		/// </summary>
		public string GetInstalledProductFullNameFromNamePart(string namePart)
		{
			return AllInstalledProducts.Values.FirstOrDefault(p => p.Contains(namePart));
		}

		/// <summary>
		/// Opens the locally cached copy of the product's .msi in read-only mode and reads
		/// ProductVersion from it. Field 2 is used because record fields are 1-based and the
		/// Property table has the columns Property and Value.
		/// </summary>
		public string GetBaseMsiVersion(string prodGuid)
		{
			string msiFilePath = GetCachedMsiPath(prodGuid);
			string result = string.Empty;
			if (!string.IsNullOrEmpty(msiFilePath) && File.Exists(msiFilePath))
			{
				WindowsInstaller.View versionView = WindowsInstaller.OpenDatabase(msiFilePath, 0).OpenView($"select * from Property where Property = 'ProductVersion'");
				versionView.Execute(null);
				result = versionView.Fetch().StringData[2];
			}
			return result;
		}

		public string GetGUIDfromName(string sProduct)
		{
			return GetGUIDfromName(sProduct, true);
		}

		/// <summary>
		/// In case-sensitive mode, == compares ordinally. Otherwise OrdinalIgnoreCase is used.
		/// Returns the first matching product code, or an empty string when none matches or on any
		/// exception.
		/// </summary>
		public string GetGUIDfromName(string sProduct, bool bCaseSensitive)
		{
			try
			{
				foreach (var product in WindowsInstaller.Products)
				{
					if ((WindowsInstaller.ProductInfo[product.ToString(), "ProductName"] == sProduct) & (bCaseSensitive) || (String.Equals(WindowsInstaller.ProductInfo[product.ToString(), "ProductName"], sProduct, StringComparison.OrdinalIgnoreCase)) && (bCaseSensitive == false))
					{
						return product.ToString();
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
		/// The code is passed through unchanged, without EnsureGuidFormat, so it must be in the
		/// form the Installer expects. Any failure returns an empty string.
		/// </summary>
		public string GetInstallDirectoryByGUID(string guid)
		{
			try
			{
				return WindowsInstaller.ProductInfo[guid, "InstallLocation"];
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Plain string equality with each product code, so braces and case must match exactly.
		/// </summary>
		public string GetNamefromGUID(string guid)
		{
			try
			{
				foreach (var product in WindowsInstaller.Products)
				{
					if (guid == product.ToString())
					{
						return WindowsInstaller.ProductInfo[product.ToString(), "ProductName"];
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
		/// XPath cannot address elements in a default namespace without a prefix, so the root's
		/// xmlns value is bound to "a". If the root has no xmlns attribute, "a" stays unbound,
		/// queries using it fail, and the caller's catch returns an empty string.
		/// </summary>
		private XmlNamespaceManager CreateNsMgr(XmlDocument doc)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			foreach (XmlAttribute attr in doc.SelectSingleNode("/*").Attributes)
			{
				if (attr.Name == "xmlns")
				{
					string prefix = attr.Value;
					nsmgr.AddNamespace("a", prefix);
				}
			}
			return nsmgr;
		}

		private string GetPropertyValue(string msiFile, string propertyName)
		{
			return GetPropertyValue(msiFile, "Property", propertyName);
		}

		private string GetPropertyValue(string msiFile, string table, string propertyName)
		{
			// Index 2 is the Value column of the matched Property row.
			return GetValueFromTable(msiFile, table, "Property", propertyName)[2];
		}

		/// <summary>
		/// Runs a parameterised query in which the ? is bound to field 1 of a one-field record. The
		/// result array has FieldCount + 1 slots so that indexes line up with the record's 1-based
		/// fields. A field that cannot be read stays null.
		/// </summary>
		private string[] GetValueFromTable(string msiFile, string table, string column, string propertyName)
		{
			var qry = $"SELECT * FROM {table} WHERE {column} = ?";
			WindowsInstaller.View propView = GetDatabaseView(msiFile, qry);

			WindowsInstaller.Record parameters = WindowsInstaller.CreateRecord(1);
			parameters.StringData[1] = propertyName;
			propView.Execute(parameters);

			WindowsInstaller.Record record = propView.Fetch();
			var result = new string[record.FieldCount + 1];
			for (int i = 0; i <= record.FieldCount; i++)
			{
				try
				{
					result[i] = record.StringData[i];
				}
				catch
				{

				}
			}
			return result;
		}

		private WindowsInstaller.View GetDatabaseView(string sMsiFile, string sQuery)
		{
			// The database is opened read-only, so these queries never change the package file.
			WindowsInstaller.Database msiDatabase = WindowsInstaller.OpenDatabase(sMsiFile, global::WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
			WindowsInstaller.View msiView = msiDatabase.OpenView(sQuery);
			return msiView;
		}

		private string GetCachedMsiPath(string prodGuid)
		{
			string result = string.Empty;
			try
			{
				// LocalPackage is the path of the Installer's cached copy of the product's
				// package. Any failure returns an empty string.
				result = WindowsInstaller.ProductInfo[prodGuid, "LocalPackage"];
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Looks under the component's packed-GUID key for a value named with the product's packed
		/// code. It returns that value only if the path exists as a directory or file. A missing
		/// key makes GetValueNames throw; this is caught, and the method returns an empty string.
		/// </summary>
		private string GetComponentPathFromRegistry(string guid, string componentGuid)
		{
			string path = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\" + GetRegGuid(componentGuid);
			RegistryKey comp = Registry.LocalMachine.OpenSubKey(path, false);
			try
			{
				foreach (string name in comp.GetValueNames())
				{
					if (name == GetRegGuid(guid))
					{
						var ret = comp.GetValue(name).ToString();
						if (Directory.Exists(ret) || File.Exists(ret))
						{
							comp.Close();
							return ret;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Unable to get component path. Exception: {ex}");
			}
			Log.Write($"Unable to get component path from Registry. [guid:'{guid}'|componentGuid:'{componentGuid}']");
			return string.Empty;
		}

		/// <summary>
		/// Inverse of GetRegGuid. It reverses the first 8, next 4 and next 4 characters, then swaps
		/// each pair of characters in the last 16. The input needs at least 32 characters or
		/// Substring throws.
		/// </summary>
		private string GetGuid(string regGuid)
		{
			int index;
			string st = "";
			for (index = regGuid.Substring(0, 8).ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				st = (st + regGuid.Substring(0, 8).ToCharArray()[index].ToString());
			}
			st = (st + "-");
			for (index = regGuid.Substring(8, 4).ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				st = (st + regGuid.Substring(8, 4).ToCharArray()[index].ToString());
			}
			st = (st + "-");
			for (index = regGuid.Substring(12, 4).ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				st = (st + regGuid.Substring(12, 4).ToCharArray()[index].ToString());
			}
			st = (st + "-");
			string temp = "";
			// Reading one character at a time into a two-character buffer, newest first, swaps
			// each pair: "2143" becomes "1234".
			for (index = 0; index < regGuid.Substring(16, 4).ToCharArray().Length; index = (index + 1))
			{
				temp = (regGuid.Substring(16, 4).ToCharArray()[index].ToString() + temp);

				if (temp.ToCharArray().Length == 2)
				{
					st += temp;
					temp = "";
				}
			}
			st += "-";
			temp = "";
			for (index = 0; index < regGuid.Substring(20, 12).ToCharArray().Length; index = (index + 1))
			{
				temp = (regGuid.Substring(20, 12).ToCharArray()[index].ToString() + temp);
				if (temp.ToCharArray().Length == 2)
				{
					st += temp;
					temp = "";
				}
			}
			return "{" + st + "}";
		}

		/// <summary>
		/// Packs a GUID into the registry form. For example, {12345678-9ABC-DEF0-1234-56789ABCDEF0}
		/// becomes "87654321CBA90FED21436587A9CBED0F": the first three groups are reversed and the
		/// last two have each character pair swapped. Fewer than five dash-separated groups makes
		/// the indexing throw.
		/// </summary>
		private string GetRegGuid(string guid)
		{
			int index;
			string[] split = guid.Replace("{", "").Replace("}", "").Split('-');
			string ret = "";
			for (index = split[0].ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				ret += split[0].ToCharArray()[index].ToString();
			}
			for (index = split[1].ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				ret = (ret + split[1].ToCharArray()[index].ToString());
			}
			for (index = split[2].ToCharArray().Length - 1; (index >= 0); index = (index - 1))
			{
				ret = (ret + split[2].ToCharArray()[index].ToString());
			}
			string temp = "";
			for (index = 0; (index < split[3].ToCharArray().Length); index = (index + 1))
			{
				temp = (split[3].ToCharArray()[index].ToString() + temp);
				if (temp.ToCharArray().Length == 2)
				{
					ret += temp;
					temp = "";
				}
			}
			temp = "";
			for (index = 0; (index < split[4].ToCharArray().Length); index = (index + 1))
			{
				temp = (split[4].ToCharArray()[index].ToString() + temp);
				if (temp.ToCharArray().Length == 2)
				{
					ret += temp;
					temp = "";
				}
			}
			return ret;
		}

		private bool Valid(IComparable value1, IComparable value2, MatchType type)
		{
			// Both values must be of comparable types. For example, Version 4.8 against 4.7.2
			// gives a positive result, so GreaterThanOrEqualTo is met. Enum values compare by
			// their underlying numbers.
			var compare = value1.CompareTo(value2);

			Log.Write("CompareResult: {0} {1} {2}, CompareResult:  {3}", value1, type, value2, compare);

			switch (type)
			{
				case MatchType.LessThan:
					return (compare < 0);
				case MatchType.LessThanOrEqualTo:
					return (compare <= 0);
				case MatchType.GreaterThan:
					return (compare > 0);
				case MatchType.GreaterThanOrEqualTo:
					return (compare >= 0);
				case MatchType.EqualTo:
					return (compare == 0);
				default:
					// Regex and any other match type not listed throw here. DependencyMet handles
					// Regex itself before reaching this method.
					throw new NotImplementedException($"Unknown match type: {type}");
			}
		}
		/// <summary>
		/// Concatenates the 32-bit and 64-bit registry views, so the result keeps each view's
		/// entries in that order. Declared virtual so a derived class can supply its own list.
		/// </summary>
		public virtual List<Tuple<string, string>> GetInstalledProgramsFromRegistry()
		{
			var installedPrograms = new List<Tuple<string, string>>();
			installedPrograms.AddRange(GetInstalledProgramsFromRegistry(RegistryView.Registry32));
			installedPrograms.AddRange(GetInstalledProgramsFromRegistry(RegistryView.Registry64));
			return installedPrograms;
		}

		private static IEnumerable<Tuple<string, string>> GetInstalledProgramsFromRegistry(RegistryView registryView)
		{
			List<Tuple<string, string>> installedPrograms = new List<Tuple<string, string>>();

			var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);

			using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
			{
				foreach (var subkeyName in key.GetSubKeyNames())
				{
					using (var subkey = key.OpenSubKey(subkeyName))
					{
						if (IsProgramVisible(subkey))
						{
							var displayName = (string)subkey.GetValue("DisplayName");
							var displayVersion = (string)subkey.GetValue("DisplayVersion");
							installedPrograms.Add(new Tuple<string, string>(displayName, displayVersion));
						}
					}
				}
			}
			return installedPrograms;
		}

		/// <summary>
		/// Hides entries with no DisplayName, and entries with a ReleaseType or ParentDisplayName.
		/// It also hides any entry that has a SystemComponent value, whatever that value is.
		/// </summary>
		private static bool IsProgramVisible(RegistryKey subkey)
		{
			var displayName = (string)subkey.GetValue("DisplayName");
			var releaseType = (string)subkey.GetValue("ReleaseType");
			var systemComponent = subkey.GetValue("SystemComponent");
			var parentName = (string)subkey.GetValue("ParentDisplayName");
			return !String.IsNullOrEmpty(displayName)
				   && String.IsNullOrEmpty(releaseType)
				   && String.IsNullOrEmpty(parentName)
				   && (systemComponent == null);
		}

		/// <summary>
		/// Returns the cached dictionary itself, so changes a caller makes to it also change what
		/// later checks see.
		/// </summary>
		public Dictionary<string, string> GetAllInstalledPrograms()
		{
			return AllInstalledProducts;
		}

		public IEnumerable<KeyValuePair<string, string>> GetAllK2ProgramEntries()
		{
			// After the interpolated string is processed, {{4}} becomes {4}. The pattern needs a
			// name starting with "K2" followed later by a parenthesised version of the form
			// digits.dddd.dddd.digits, such as "(5.1234.5678.0)".
			var k2ProgramEntryPattern = $@"^K2{{1}}.*\(\d+\.\d{{4}}\.\d{{4}}\.\d+\)";
			return AllInstalledProducts
				.Where(program => Regex.IsMatch(program.Value, k2ProgramEntryPattern))
				.Where(p => p.Value.Contains("connect") == false && p.Value.Contains("Service Object Designer") == false);
		}

		private bool DependencyMetDotNetCore(string name, string version, MatchType matchType, OSArchitecture targetArch)
		{
			Log.Write($"Start checking if dependency for .NET Core '{name}' with version '{version}', for '{targetArch.ToString()}' platform, is '{matchType.ToString()}' than installed version.");
			var result = false;
			var list = string.Empty;

			try
			{
				var expectedVersion = new Version(version);

				// "runtime" selects --list-runtimes and "sdk" selects --list-sdks. Any other name
				// leaves the list empty, so the tool is called with "--list-".
				switch (name.ToLowerInvariant())
				{
					case "runtime":
						list = "runtimes";
						break;

					case "sdk":
						list = "sdks";
						break;
				}

				var cmdResult = _dotNetCoreVersionGetter(list, targetArch);
				Log.WriteDebug($"dotnet process output: {cmdResult}");

				// Only output lines mentioning Microsoft.AspNetCore.All are used. The captured
				// group is parsed as the installed version and compared with Valid. The first line
				// that passes ends the loop.
				var regex = new Regex(@"Microsoft\.AspNetCore\.All.*(\d+.\d+.\d+)", RegexOptions.Multiline);
				foreach (Match match in regex.Matches(cmdResult))
				{
					var installedVersion = new Version(match.Groups[1]?.Value);
					Log.Write($"Installed runtime version found: {installedVersion}");
					result = Valid(installedVersion, expectedVersion, matchType);
					if (result)
					{
						break;
					}
				}
			}
			catch (Exception e)
			{
				// Parse failures and process errors are logged and leave the result false.
				Log.Write($"Could not complete dependency check. Exception thrown: {e.Message}");
			}

			Log.Write($"Done. Dependency met: {result}");
			return result;
		}

		/// <summary>
		/// Replaces the delegate used by DependencyMetDotNetCore from the next check onward.
		/// </summary>
		public void SetDotNetVersionGetter(DotNetCoreVersionGetter dotNetCoreVersionGetter)
		{
			_dotNetCoreVersionGetter = dotNetCoreVersionGetter;
		}
	}
}
