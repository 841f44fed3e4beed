/*
 * Decides whether the forms application is licensed by reading license rows from the license
 * manager and checking each one against keys computed by an external licensing assembly, which is
 * loaded and called through reflection. IsLicensed walks the rows, filtering by product name and
 * host, and compares stored key data with the machine, user and fixed keys. Those keys are built
 * lazily from the machine name and the web application's paths and cached in static fields. A
 * found expiry is cached, so later calls skip the table until that date passes, and runtime mode
 * bypasses the check. Computing the keys needs a current HTTP request, because paths are mapped
 * through it.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Web;


namespace SourceCode.Forms.AppFramework
{
	public class LicenseUtility
	{
		private static Assembly _assembly;
		private static object _validatorInstance;
		private static string _machineKey;
		private static string _fixedKeyPerSite;
		private static string _fixedKeyPerServer;
		private static string _fixedKeyForAppit;
		private static string _userKey;
		/// <summary>
		/// Expiry of the last matched license. Null or a past date makes the next IsLicensed call
		/// reread the table; non-expiring licenses store DateTime.MaxValue.
		/// </summary>
		private static DateTime? _expiryDate;
		/// <summary>
		/// Set while a table check runs. IsLicensed returns true without waiting for the lock while
		/// it is set.
		/// </summary>
		private static bool _inProgress;
		/// <summary>
		/// LicensedType of the last row whose product and host matched, whether or not its key data
		/// matched.
		/// </summary>
		private static string _licenseType;
		private static object _sync = new object();

		internal static bool IsLicensed
		{
			get
			{
				if (ConnectionClass.IsRuntime)
				{
					return true;
				}
				bool result;
				// Checked before locking and again after, so a thread that waited on the lock does
				// not reread the table when another thread has just cached a valid date.
				if (!_expiryDate.HasValue || _expiryDate < DateTime.Now)
				{
					if (_inProgress)
					{
						return true;
					}
					lock (_sync)
					{
						if (!_expiryDate.HasValue || _expiryDate < DateTime.Now)
						{
							try
							{
								_inProgress = true;
								string b = string.Empty;
								string a = string.Empty;
								string value = string.Empty;
								string text = string.Empty;
								bool flag = true;
								DataTable licenseKeysTable = ConnectionClass.GetLicenseManager().GetLicenseKeysTable();
								foreach (DataRow dataRow in licenseKeysTable.Rows)
								{
									// Cleared for each row, so a past date taken from an earlier
									// row does not survive into later rows.
									_expiryDate = null;
									if (!dataRow.IsNull("LicensedProduct"))
									{
										a = Convert.ToString(dataRow["LicensedProduct"]);
										if (a.Equals("CALRELIO SmartForms", StringComparison.OrdinalIgnoreCase))
										{
											if (!dataRow.IsNull("HostName"))
											{
												text = Convert.ToString(dataRow["HostName"]);
											}
											else
											{
												text = null;
											}
											// A row with an empty HostName applies to any server;
											// otherwise it must name this machine, ignoring case.
											if (string.IsNullOrEmpty(text) || text.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
											{
												b = (dataRow.IsNull("MachineCode") ? string.Empty : Convert.ToString(dataRow["MachineCode"]));
												value = (dataRow.IsNull("LicenseData") ? string.Empty : Convert.ToString(dataRow["LicenseData"]));
												_licenseType = (dataRow.IsNull("LicensedType") ? string.Empty : Convert.ToString(dataRow["LicensedType"]));
												// A row matches when LicenseData is empty and
												// MachineCode equals the machine key, or when
												// LicenseData equals the user, per-site, per-server
												// or fixed key. Each key is computed on first use.
												if ((string.IsNullOrEmpty(value) && b.Equals(MachineKey, StringComparison.OrdinalIgnoreCase)) || value.Equals(UserKey, StringComparison.OrdinalIgnoreCase) || value.Equals(FixedKeyPerSite, StringComparison.OrdinalIgnoreCase) || value.Equals(FixedKeyPerServer, StringComparison.OrdinalIgnoreCase) || value.Equals(FixedKeyForAppit, StringComparison.OrdinalIgnoreCase))
												{
													if (!dataRow.IsNull("Expires"))
													{
														flag = Convert.ToBoolean(dataRow["Expires"]);
														if (flag)
														{
															if (dataRow.IsNull("ExpiryDate"))
															{
																// An expiring row with no ExpiryDate is skipped and
																// leaves _expiryDate null.
																continue;
															}
															_expiryDate = new DateTime?(Convert.ToDateTime(dataRow["ExpiryDate"]));
														}
														else
														{
															_expiryDate = new DateTime?(DateTime.MaxValue);
														}
														// Only a future date ends the search with true; the
														// finally block clears _inProgress and the lock is
														// released. A past date falls through to the next
														// row.
														if (_expiryDate > DateTime.Now)
														{
															DateTime? expiryDate = _expiryDate;
															return expiryDate.HasValue && expiryDate.GetValueOrDefault() > DateTime.Now;
														}
													}
												}
											}
										}
									}
								}
							}
							finally
							{
								_inProgress = false;
							}
						}
					}
				}
				// Reached after the loop or while the cache is still valid. For example, a cached
				// DateTime.MaxValue from a non-expiring row keeps this true without rereading the
				// table.
				if (_expiryDate.HasValue)
				{
					DateTime? expiryDate = _expiryDate;
					result = (expiryDate.HasValue && expiryDate.GetValueOrDefault() > DateTime.Now);
				}
				else
				{
					result = false;
				}
				return result;
			}
		}


		/// <summary>
		/// Server key for the licensed path, computed once and reused unless the validator returned
		/// null or empty.
		/// </summary>
		internal static string MachineKey
		{
			get
			{
				if (string.IsNullOrEmpty(_machineKey))
				{
					_machineKey = GetMachineKey();
				}
				return _machineKey;
			}
		}

		private static string FixedKeyPerServer
		{
			get
			{
				if (string.IsNullOrEmpty(_fixedKeyPerServer))
				{
					// The key input joins the machine name and the Bin folder, e.g.
					// "HOST|C:\Site\App\Bin\".
					_fixedKeyPerServer = GetFixedKey(string.Format("{0}|{1}", GetMachineName(), GetInstallationPath()));
				}
				return _fixedKeyPerServer;
			}
		}

		private static string FixedKeyPerSite
		{
			get
			{
				if (string.IsNullOrEmpty(_fixedKeyPerSite))
				{
					// The per-site input uses the folder two levels above Bin instead, e.g.
					// "HOST|C:\Site".
					_fixedKeyPerSite = GetFixedKey(string.Format("{0}|{1}", GetMachineName(), GetLicensedPath()));
				}
				return _fixedKeyPerSite;
			}
		}

		private static string FixedKeyForAppit
		{
			get
			{
				if (string.IsNullOrEmpty(_fixedKeyForAppit))
				{
					_fixedKeyForAppit = GetFixedKey("APPIT");
				}
				return _fixedKeyForAppit;
			}
		}


		private static string UserKey
		{
			get
			{
				if (string.IsNullOrEmpty(_userKey))
				{
					_userKey = GetUserKey();
				}
				return _userKey;
			}

		}

		internal static string LicenseType
		{
			get
			{
				// Calling IsLicensed in the condition runs the license check, which fills
				// _licenseType as a side effect; the block itself is empty.
				if (string.IsNullOrEmpty(_licenseType) && IsLicensed)
				{
				}
				return _licenseType;
			}
		}


		private static string GetMachineName()
		{
			return Environment.MachineName;
		}

		private static string GetInstallationPath()
		{
			// Physical Bin folder of the current application; for example, application path "/App"
			// maps "/App/Bin/". HttpContext.Current is null outside a request, so this throws
			// there.
			return HttpContext.Current.Server.MapPath(HttpContext.Current.Request.ApplicationPath + "/Bin/");
		}

		private static string GetLicensedPath()
		{
			// For example, "C:\Site\App\Bin\" plus "..\..\" resolves to "C:\Site\", and the trim
			// gives "C:\Site".
			return Path.GetFullPath(GetInstallationPath() + "..\\..\\").TrimEnd(new char[]
			{
				'\\'
			});
		}

		private static Assembly GetLicenseAssembly()
		{
			if (_assembly == null)
			{
                _assembly = Assembly.Load("K2Licensing");
			}
			return _assembly;
		}

		private static object GetLicenseValidator()
		{
			if (_validatorInstance == null)
			{
                // Created once through the type's parameterless constructor and shared by all key
                // lookups.
                _validatorInstance = Activator.CreateInstance(GetLicenseAssembly().GetType("SourceCode.Licensing.K2LicenseValidator"));
			}
			return _validatorInstance;
		}

		private static string GetMachineKey()
		{
			return GetMachineKey(GetLicensedPath());
		}

		private static string GetMachineKey(string path)
		{
			string result;
			try
			{
				object licenseValidator = GetLicenseValidator();
				// Looks up a static non-public method that takes one string. The instance passed
				// to Invoke is ignored for static methods, and the "as" cast turns a non-string
				// result into null. Any failure, including a missing method, is wrapped with a
				// resource message.
				result = (licenseValidator.GetType().GetMethod("GetServerKey", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[]
				{
					typeof(string)
				}, null).Invoke(licenseValidator, new object[]
				{
					path
				}) as string);
			}
			catch (Exception inner)
			{
				throw new Exception(Resources.CommonPhrases.FailedToCheckServerKey, inner);
			}
			return result;
		}

		private static string GetFixedKey(string text)
		{
			string result;
			try
			{
				object licenseValidator = GetLicenseValidator();
				result = (licenseValidator.GetType().GetMethod("GetFixedKey", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[]
				{
					typeof(string)
				}, null).Invoke(licenseValidator, new object[]
				{
					text
				}) as string);
			}
			catch (Exception inner)
			{
				throw new Exception(Resources.CommonPhrases.FailedToCheckFixedKey, inner);
			}
			return result;
		}

		private static string GetUserKey()
		{
			string result;
			try
			{
				object licenseValidator = GetLicenseValidator();
				// Matches the overload that takes two strings, the machine name and the Bin folder
				// path, in that order.
				result = (licenseValidator.GetType().GetMethod("GetUserKey", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[]
				{
					typeof(string),
					typeof(string)
				}, null).Invoke(licenseValidator, new object[]
				{
					GetMachineName(),
					GetInstallationPath()
				}) as string);
			}
			catch (Exception inner)
			{
				throw new Exception(Resources.CommonPhrases.FailedToCheckUserKey, inner);
			}
			return result;
		}
	}
}
