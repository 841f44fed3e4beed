/*
 * Builds the list of registered COM type libraries by walking HKEY_CLASSES_ROOT\TypeLib: each GUID
 * subkey, each version under it, the first locale under that version, and that locale's win32
 * entry. A version becomes a ReferenceItem only when it has a display name, a non-blank win32 path
 * and a version name that parses as a number. PopulateList does the work once per instance,
 * guarded by TypesLoaded, and EnsureVerion supplies the numeric version check.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.References.Project
{
	/// <summary>
	/// Contains the list of COM data or componenet
	/// </summary>
	internal class ComCollection : ReferenceItemCollection
	{
		public ComCollection()
			: base()
		{

		}

		/// <summary>
		/// Populates the collection based on what is available in the regristry
		/// </summary>
		public override void PopulateList()
		{
			//*Get COM items only once
            if (!TypesLoaded)
            {
                // Stays null if TypeLib is absent, in which case the list is cleared and left
                // empty.
                RegistryKey comRegistryKey = null;

                try
                {
                    comRegistryKey = Registry.ClassesRoot.OpenSubKey("TypeLib", false);
                }
                catch (Exception ex)
                {
                    //Let the caller know that we could not open the TypeLib key
                    throw new Exception("Could not open registry key - TypeLib", ex.InnerException);
                }

                //Clean up the items 
                Items.Clear();

                if (comRegistryKey != null)
                {
                    string[] subKeys = comRegistryKey.GetSubKeyNames();

                    // Each subkey name is expected to be a type library GUID; the try below makes
                    // any failure inside one GUID, such as a name that is not a GUID or a subkey
                    // lookup returning null, skip the rest of that GUID while items already added
                    // are kept.
                    foreach (string key in subKeys)
                    {
                        try
                        {
                            RegistryKey guidRegistryKey = comRegistryKey.OpenSubKey(key);

                            string[] versionNames = guidRegistryKey.GetSubKeyNames();

                            if (versionNames.Length > 0)
                            {

                                foreach (string versionNumber in versionNames)
                                {
                                    string keyName = versionNumber;
                                    int lcid = 0;
                                    string location = string.Empty;
                                    string name = string.Empty;
                                    // Parsed per version, so a key name that is not a GUID throws
                                    // on the first version and none of its versions are added.
                                    Guid guid = new Guid(key);

                                    RegistryKey versionRegistryKey = guidRegistryKey.OpenSubKey(keyName);
                                    // The version key's default value is the library's display
                                    // name; versions without one are skipped.
                                    name = versionRegistryKey.GetValue(null, string.Empty).ToString();

                                    if (!string.IsNullOrEmpty(name)) // Proper Reference Name
                                    {
                                        string[] localeKeys = versionRegistryKey.GetSubKeyNames();

                                        if (localeKeys.Length > 0) // Initial Sub Key Name is Locale entry
                                        {
                                            // Only the first locale subkey is read; other locales
                                            // of the same version are ignored.
                                            RegistryKey localeRegistryKey = versionRegistryKey.OpenSubKey(localeKeys.GetValue(0).ToString());

                                            if (localeRegistryKey != null)
                                            {
                                                try
                                                {
                                                    //Extract LCID
                                                    int _lastIndexOf = localeRegistryKey.Name.LastIndexOf(@"\") + 1;
                                                    // Only the single character after the last backslash
                                                    // is parsed, so a locale key named 0 gives an LCID
                                                    // of 0; a parse failure leaves lcid at 0.
                                                    string _lcid = localeRegistryKey.Name.Substring(_lastIndexOf, 1);
                                                    lcid = int.Parse(_lcid);
                                                }
                                                catch
                                                { 
                                                    //* Locale is not set or not accessible.
                                                }
                                            }

                                            RegistryKey win32RegistryKey = localeRegistryKey.OpenSubKey("win32");
                                            if (win32RegistryKey != null)
                                            {
                                                // The win32 default value is the file path that
                                                // becomes the reference Location.
                                                location = win32RegistryKey.GetValue(null, string.Empty).ToString();
                                            }

                                            // For example, version 1.0 with a non-blank path is
                                            // added, while a version named 1.a fails the numeric
                                            // check and is skipped.
                                            if (!string.IsNullOrEmpty(location.Trim()) && EnsureVerion(keyName))
                                            {
                                                //* Create a COM reference entry.
                                                ReferenceItem reference = new ReferenceItem();
                                                reference.Location = location;
                                                reference.Version = keyName;
                                                reference.Name = name;
                                                reference.ReferenceGuid = guid;
                                                reference.Runtime = RuntimeTypes.Com;
                                                reference.AdditionalInfo.Add("Lcid", lcid);

                                                Items.Add(reference);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //*bypass to avoid exception...just skip the key
                        }
                    }


                }

                // Set even when TypeLib was missing, so later calls do nothing and keep the
                // current Items.
                TypesLoaded = true;
            }
		}

		/// <summary>
		/// Denotes if version is double or not 
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		private bool EnsureVerion(string version)
		{
			bool retVal = true;
			try
			{
				double dummyVer;
				// TryParse reports failure by returning false rather than throwing, so the catch
				// is only a fallback; parsing follows the current culture.
				retVal = double.TryParse(version, out dummyVer);
			}
			catch (Exception)
			{
				retVal = false;
			}

			return retVal;
		}
	}
}
