/*
 * Copies named string values onto an account object: each key goes by reflection to a writable
 * property of the same name, else to a custom property, else it fails. One directory entry per
 * reachable domain of the current forest is gathered first and handed to the user, group and
 * computer lookups, which search those domains and return resolved names. Each lookup counts its
 * hits per name in a Hashtable owned by the caller, which rejects a count of zero or above one.
 * Those rejections pass out unchanged, and other failures are wrapped with the failing key.
 */
using SourceCode.Security.AccountManagement.Countries;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.Security.AccountManagement.Extensions
{
	public static class ADPropertiesExtensions
	{
		/// <summary>
		/// The first failing key stops the method, so properties already set stay set on toObject.
		/// A Name key can also write FirstName and DisplayName, so the target type needs those
		/// properties when Name is mapped.
		/// </summary>
		public static void MapProperties(this ADProperties adProperties, IADObject toObject, params string[] except)
		{
			// The forest is queried on every call, before any key is checked, even when no key
			// needs a lookup.
			var directoryEntryCollection = GetForestDirectoryEntries();
			// Despite its name, this flag is set before every validation error thrown below, so
			// the catch block can tell those messages from unexpected failures.
			var countryErrorOccurred = false;

			// Excluded names use default string equality, so the exception list is case-sensitive.
			var propertyNames = adProperties.Keys.Where(k => !except.Contains(k));
			foreach (var propertyName in propertyNames)
			{
				try
				{
					var toObjectPropertyInfo = toObject.GetType().GetProperty(propertyName);
					var firstNameProperty = toObject.GetType().GetProperty("FirstName");
					var displayNameProperty = toObject.GetType().GetProperty("DisplayName");
					// propValue starts as this text, so a custom property, or a target type that
					// no branch below converts, receives it unchanged.
					var strValue = adProperties[propertyName].ToString();
					object propValue = strValue;

					if (toObjectPropertyInfo != null && toObjectPropertyInfo.CanWrite)
					{
						if (!String.IsNullOrEmpty(strValue))
						{
							// Only bool and DateTime? targets are converted, and only for
							// non-empty text.
							if (toObjectPropertyInfo.PropertyType == typeof(bool))
								propValue = strValue.ToBoolean();
							if (toObjectPropertyInfo.PropertyType == typeof(DateTime?))
								propValue = strValue.ToDateTime();

							// A valid country value is only checked against the code list and is
							// then stored as given.
							if (propertyName == "Country")
							{
								var ccs = new CountryCodes();
								if (!ccs.Contains(strValue))
								{
									countryErrorOccurred = true;
									throw new Exception(string.Format(Properties.Resources.errorCountryCodeDoesNotExist, strValue));
								}
							}
							else if (propertyName == "Manager" || propertyName == "Assistant")
							{
								// The lookup is picked by the exact runtime type, so any other
								// type of target gets the raw text. The Hashtable holds the one
								// name with count 0, and the lookup adds one per domain where it
								// is found. Example: jdoe found in two domains gives 2 and the
								// too-many-domains error, and not found leaves 0 and the
								// does-not-exist error.
								if(toObject.GetType() == typeof(ADUser))
								{
									var strParam = new Hashtable();
									strParam.Add(strValue, 0);
									propValue = ValidateADUser(directoryEntryCollection, strValue, strParam);

									var strParamEnumerator = strParam.GetEnumerator();
									while (strParamEnumerator.MoveNext())
									{
										if (int.Parse(strParamEnumerator.Value.ToString()) == 0)
										{
											countryErrorOccurred = true;
											throw new Exception(string.Format(Properties.Resources.errorAccountTypeDoesNotExist, propertyName, strValue));
										}
										else if (int.Parse(strParamEnumerator.Value.ToString()) > 1)
										{
											countryErrorOccurred = true;
											throw new Exception(string.Format(Properties.Resources.errorAccountTypeExistsInTooManyDomains, propertyName, strValue));
										}
									}
								}
								else if (toObject.GetType() == typeof(ADGroup))
								{
									var strParam = new Hashtable();
									strParam.Add(strValue, 0);
									propValue = ValidateADGroup(directoryEntryCollection, strValue, strParam);

									var strParamEnumerator = strParam.GetEnumerator();
									while (strParamEnumerator.MoveNext())
									{
										if (int.Parse(strParamEnumerator.Value.ToString()) == 0)
										{
											countryErrorOccurred = true;
											throw new Exception(string.Format(Properties.Resources.errorAccountTypeDoesNotExist, propertyName, strValue));
										}
										else if (int.Parse(strParamEnumerator.Value.ToString()) > 1)
										{
											countryErrorOccurred = true;
											throw new Exception(string.Format(Properties.Resources.errorAccountTypeExistsInTooManyDomains, propertyName, strValue));
										}
									}
								}
							}
							else if (propertyName == "LogonWorkstations")
							{
								// Each comma-separated name is resolved on its own and the results
								// are joined with semicolons. Names are not trimmed, and a name
								// listed twice makes Hashtable.Add throw, which surfaces as a
								// mapping error.
								var strParam = new Hashtable();
								var logonWorkstationString = string.Empty;
								foreach (var item in strValue.Split(','))
								{
									strParam.Add(item, 0);
									propValue = ValidateADComputer(directoryEntryCollection, strParam, item);
									logonWorkstationString = logonWorkstationString.Length == 0 ? propValue.ToString() : logonWorkstationString + ";" + propValue.ToString();
								}
								propValue = logonWorkstationString;

								// Counts are checked only after every name is resolved, and
								// Hashtable order is not list order, so with several bad names the
								// one reported need not be the first listed.
								var strParamEnumerator = strParam.GetEnumerator();
								while (strParamEnumerator.MoveNext())
								{
									if (int.Parse(strParamEnumerator.Value.ToString()) == 0)
									{
										countryErrorOccurred = true;
										throw new Exception(string.Format(Properties.Resources.errorComputerAccountDoesNotExist, strParamEnumerator.Key.ToString()));
									}
									else if (int.Parse(strParamEnumerator.Value.ToString()) > 1)
									{
										countryErrorOccurred = true;
										throw new Exception(string.Format(Properties.Resources.errorComputerAccountExistsInTooManyDomains, strParamEnumerator.Key.ToString()));
									}
								}
							}
							else if (propertyName == "Name")
							{
								// Name is derived, in order of precedence: from Name itself when
								// no name-part key exists, from a DisplayName key, or composed
								// from FirstName, Initials and LastName.
								propValue = string.Empty;
								if (!adProperties.ContainsKey("FirstName") && !adProperties.ContainsKey("Initials") && !adProperties.ContainsKey("LastName") && !adProperties.ContainsKey("DisplayName"))
								{
									propValue = adProperties["Name"].ToString();
									firstNameProperty.SetValue(toObject, propValue, null);
									displayNameProperty.SetValue(toObject, propValue, null);
								}
								else if (adProperties.ContainsKey("DisplayName"))
								{
									propValue = adProperties["DisplayName"].ToString();
								}
								else
								{
									string givenName = string.Empty;
									string middleName = string.Empty;
									string sn = string.Empty;
									if (adProperties.ContainsKey("FirstName") && (adProperties["FirstName"] != null))
									{
										givenName = adProperties["FirstName"];
									}
									if (adProperties.ContainsKey("Initials") && (adProperties["Initials"] != null))
									{
										middleName = adProperties["Initials"] + ".";
									}
									if (adProperties.ContainsKey("LastName") && (adProperties["LastName"] != null))
									{
										sn = adProperties["LastName"];
									}
									// Example: Ann, B and Lee give "Ann B. Lee". Without Initials
									// the format yields "Ann  Lee", the double space collapses to
									// "Ann Lee", and Trim removes the space left by a missing
									// first or last part.
									propValue = string.Format("{0} {1} {2}", givenName, middleName, sn);
									propValue = Regex.Replace(propValue.ToString(), "  ", " ").Trim();
									// Both DisplayName writes happen only when no DisplayName key
									// exists, so no later key in the loop overwrites them.
									displayNameProperty.SetValue(toObject, propValue, null);
								}
							}
						}
						else
						{
							// Empty text clears the property with null and skips all conversions
							// and lookups.
							propValue = null;
						}

						toObjectPropertyInfo.SetValue(toObject, propValue, null);
					}
					else if (toObject.HasCustomProperty(propertyName))
					{
						toObject.SetCustomProperty(propertyName, propValue);
					}
					else
					{
						// A key with no writable or custom property reaches the catch and is
						// reported as an "Error mapping" exception for that key.
						throw new Exception();
					}
				}
				catch (Exception ex)
				{
					// Flagged validation errors are rethrown as is so their messages reach the
					// caller, and anything else is wrapped with the key name.
					if (!countryErrorOccurred)
					{
						throw new Exception(string.Format("Error mapping '{0}'.", propertyName), ex);
					}
					else
					{
						throw;
					}
				}
			}
		}

		private static List<DirectoryEntry> GetForestDirectoryEntries()
		{
			// Return a list of all DirectoryEntry objects that are contained in the current Forest
			var resp = new List<DirectoryEntry>();
			using (var rootForest = Forest.GetCurrentForest())
			{
				foreach (Domain domain in rootForest.Domains)
				{
					try
					{
						// A domain whose entry cannot be obtained is left out, so lookups never
						// search it.
						resp.Add(domain.GetDirectoryEntry());
					}
					catch
					{
						// Skip
					}
				}
			}

			return resp;
		}

		/// <summary>
		/// Matches the entry name, minus its first three characters and cut at the first dot,
		/// against the text before the backslash, ignoring case. Example: an entry named DC=corp
		/// and the value CORP\jdoe both give CORP. The first match wins, and null leaves the
		/// caller's count at zero.
		/// </summary>
		private static DirectoryEntry GetDirectoryEntryWithFQN(List<DirectoryEntry> directoryEntryCollection, string value)
		{
			foreach (DirectoryEntry entry in directoryEntryCollection)
			{
				if (entry.Name.Remove(0, 3).ToUpper().Split('.')[0].ToUpper() == value.Split('\\')[0].ToUpper())
				{
					return entry;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the fully qualified name of a found computer, or the input unchanged. computers
		/// must already hold this name, since its count is read from that key.
		/// </summary>
		private static string ValidateADComputer(List<DirectoryEntry> directoryEntryCollection, Hashtable computers, string computer)
		{
			if (computer.Contains("\\"))
			{
				var dEntry = GetDirectoryEntryWithFQN(directoryEntryCollection, computer);
				if (dEntry != null)
				{
					// A domain-qualified name is searched only in its own domain, so it adds at
					// most one hit.
					var adEntry = ADComputer.FindByIdentity(new PrincipalContext(ContextType.Domain, dEntry.Name.Remove(0, 3)), computer);
					if (adEntry != null)
					{
						computers[computer] = int.Parse(computers[computer].ToString()) + 1;
						return adEntry.GetFullyQualifiedName();
					}
				}
			}
			else
			{
				var entryToBeReturned = String.Empty;
				// An unqualified name is searched in every domain; each hit adds one and the last
				// hit's name is kept, though a count above one makes the caller fail anyway.
				foreach (DirectoryEntry entry in directoryEntryCollection)
				{
					var adEntry = ADComputer.FindByIdentity(new PrincipalContext(ContextType.Domain, entry.Name.Remove(0, 3)), computer);
					if (adEntry != null)
					{
						computers[computer] = int.Parse(computers[computer].ToString()) + 1;
						entryToBeReturned = adEntry.GetFullyQualifiedName();
					}
				}

				if (entryToBeReturned.Length != 0)
				{
					return entryToBeReturned;
				}

				return computer;
			}

			return computer;
		}

		private static string ValidateADGroup(List<DirectoryEntry> directoryEntryCollection, string strValue, Hashtable groups)
		{
			if (strValue.Contains("\\"))
			{
				DirectoryEntry dEntry = GetDirectoryEntryWithFQN(directoryEntryCollection, strValue);
				if (dEntry != null)
				{
					var adEntry = ADGroup.FindByIdentity(new PrincipalContext(ContextType.Domain, dEntry.Name.Remove(0, 3)), strValue);
					if (adEntry != null)
					{
						groups[strValue] = int.Parse(groups[strValue].ToString()) + 1;
						return adEntry.DistinguishedName;
					}
				}
			}
			else
			{
				var entryToBeReturned = String.Empty;
				foreach (DirectoryEntry entry in directoryEntryCollection)
				{
					var adEntry = ADGroup.FindByIdentity(new PrincipalContext(ContextType.Domain, entry.Name.Remove(0, 3)), strValue);
					if (adEntry != null)
					{
						groups[strValue] = int.Parse(groups[strValue].ToString()) + 1;
						entryToBeReturned = adEntry.DistinguishedName;
					}
				}

				if (entryToBeReturned.Length != 0)
				{
					return entryToBeReturned;
				}

				return strValue;
			}

			return strValue;
		}

		/// <summary>
		/// Unlike the other lookups, each context is opened with the NetBIOS name from
		/// GetNetBiosName, which costs extra directory queries per domain.
		/// </summary>
		private static string ValidateADUser(List<DirectoryEntry> directoryEntryCollection, string strValue, Hashtable users)
		{
			string netBiosName = string.Empty;

			if (strValue.Contains("\\"))
			{
				var dEntry = GetDirectoryEntryWithFQN(directoryEntryCollection, strValue);
				if (dEntry != null)
				{
					netBiosName = GetNetBiosName(dEntry);
					var adEntry = ADUser.FindByIdentity(new PrincipalContext(ContextType.Domain, netBiosName), strValue);
					if (adEntry != null)
					{
						users[strValue] = int.Parse(users[strValue].ToString()) + 1;
						return adEntry.DistinguishedName;
					}
				}
			}
			else
			{
				var entryToBeReturned = String.Empty;
				foreach (DirectoryEntry entry in directoryEntryCollection)
				{
					netBiosName = GetNetBiosName(entry);
					var adEntry = ADUser.FindByIdentity(new PrincipalContext(ContextType.Domain, netBiosName), strValue);
					if (adEntry != null)
					{
						users[strValue] = int.Parse(users[strValue].ToString()) + 1;
						entryToBeReturned = adEntry.DistinguishedName;
					}
				}

				if (entryToBeReturned.Length != 0)
				{
					return entryToBeReturned;
				}

				return strValue;
			}

			return strValue;
		}

		// Convert fully qualified ldap forest/domain name to netbios name
		internal static string GetNetBiosName(DirectoryEntry entry)
		{
			var roorDSESearch = "RootDSE";
			var configurationNamingContextProperty = "configurationNamingContext";
			var netbiosnameProperty = "netbiosname";

			var partitionSearch = "cn=Partitions,";
			var filterValue = "(&(objectcategory=Crossref)(dnsRoot={0})(netBIOSName=*))";

			try
			{
				var result = String.Empty;
				// Only the protocol prefix is reused for the binds below, and any server name in
				// the path is not.
				var path = GetProtocol(entry.Path);
				var value = entry.Path;
				value = value.ToUpper().Replace("LDAP://", "");
				value = value.ToUpper().Replace("LDAPS://", "");
				value = value.ToUpper().Replace("GC://", "");

				var names = new List<string>();
				if (value.IndexOf("/") > 0)
				{
					value = value.Substring(value.IndexOf("/") + 1);
				}
				var i = value.IndexOf(",");
				var containsFlag = new List<string>() { "DC=" };

				// Splits off leading DC= parts one at a time: a comma followed by another DC= part
				// ends the current part, and the last part is taken whole. Example:
				// DC=CORP,DC=LOCAL yields DC=CORP, then DC=LOCAL, and the emptied value ends the
				// loop. A name not starting with DC= yields no parts.
				while (containsFlag.Where(segment => value.StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Any())
				{
					if (i > -1)
					{
						if (containsFlag.Where(segment => value.Substring(i + 1).StartsWith(segment, StringComparison.OrdinalIgnoreCase)).Any())
						{
							var temp = value.Substring(0, i);
							value = value.Replace(temp + ",", "");
							names.Add(temp);
							i = value.IndexOf(",");
						}
						else
						{
							// A comma not followed by DC= counts as part of the current component,
							// so i moves on to the next comma.
							var pos = i;
							i = value.Substring(i + 1).IndexOf(",");
							i = i + pos + 1;
						}
					}
					else
					{
						var temp = value;
						value = value.Replace(temp, "");
						names.Add(temp);
					}
				}

				// The parts are joined with dots after removing DC=, giving CORP.LOCAL for the
				// example.
				value = string.Empty;

				foreach (var name in names)
				{
					var remapName = name.Replace("DC=", "");

					if (string.IsNullOrEmpty(value))
					{
						value = remapName;
					}
					else
					{
						value = value + "." + remapName;
					}
				}

				// RootDSE supplies the configuration naming context, and the search then looks
				// only at direct children of its Partitions container for the crossRef whose
				// dnsRoot equals the dotted name; no match returns the empty string.
				var conn = new DirectoryEntry(String.Format("{0}{1}", path, roorDSESearch));
				var configurationNamingContext = conn.Properties[configurationNamingContextProperty][0].ToString();
				var searchResult = new System.DirectoryServices.DirectorySearcher(new DirectoryEntry(String.Format("{0}{1}{2}", path, partitionSearch, configurationNamingContext)))
				{
					SearchScope = System.DirectoryServices.SearchScope.OneLevel,
					PropertiesToLoad = { netbiosnameProperty },
					Filter = String.Format(filterValue, value)
				}.FindOne();

				if (searchResult != null)
				{
					result = searchResult.Properties[netbiosnameProperty][0].ToString();
				}

				return result;
			}
			catch (System.Exception)
			{
				throw;
			}

		}

		// Get the Directory protocol
		private static string GetProtocol(string value)
		{
			var getResult = String.Empty;
			if (value.ToUpper().IndexOf("LDAP://") > -1)
			{
				value = value.ToUpper().Replace("LDAP://", "");
				getResult = "LDAP://";
			}
			if (value.ToUpper().IndexOf("LDAPS://") > -1)
			{
				value = value.ToUpper().Replace("LDAPS://", "");
				getResult = "LDAPS://";
			}
			if (value.ToUpper().IndexOf("GC://") > -1)
			{
				value = value.ToUpper().Replace("GC://", "");
				getResult = "GC://";
			}

			return getResult;
		}
	}
}
