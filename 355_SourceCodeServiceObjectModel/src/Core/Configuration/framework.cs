/*
 * Provides static configuration helpers. They read the installed and built-in version numbers,
 * keep an administrator name and hashed password in the registry, load proxy assemblies and their
 * embedded metadata, and attach remoting clients. SetAdminCredentials and CheckAdminCredentials
 * share one registry key and one hashing scheme, so the value one writes is what the other
 * compares against. GetClientComponentResource and GetCommunicationInterface derive resource and
 * class names from the proxy file name and load the assembly through ProxyAssemblies.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting;
using System.Net;

using Microsoft.Win32;

using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Reporting;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Core.Remoting.Channels;

using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using Microsoft.Win32.SafeHandles;

namespace SourceCode.ServiceObjectModel.Core.Configuration
{
	public class Framework
	{
		public static Version GetInstalledDatabaseVersion()
		{
			string version = "0.0.0.0";

			SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelCoordinatorLayer dal = new SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelCoordinatorLayer();
			try
			{
				dal.Open();
				try
				{
					SourceCode.ServiceObjectModel.Server.DataStorage.ServiceObjectModelIntegrator intg = dal.GetServiceObjectModelServer(true);
					if (intg != null)
					{
						try
						{
						version = intg.FrameworkConfig.GetCurrentVersion();
						}
						catch
						{
						}
					}
				}
				finally
				{
					// Runs even when GetServiceObjectModelServer throws, so the opened layer is
					// closed before the outer catch logs.
					dal.Close();
					dal = null;
				}
			}
			catch(Exception ex)
			{
				EventLog.WriteEvent(ex.Message);
			}
			return new Version(version);
		}
        /// <summary>
        /// Version parses each part as an integer, so "5.001.1000.0" becomes 5.1.1000.0. Its
        /// ToString therefore differs from the text GetCurrentVersionString returns.
        /// </summary>
        public static Version GetCurrentVersion()
        {
            return new Version("5.001.1000.0");
        }
        public static string GetCurrentVersionString()
        {
            return "5.001.1000.0";
        }
        public static Version GetDatabaseVersion()
        {
            return new Version(4, 2, 1, 0);
        }

		/// <summary>
		/// Returns true only when a stored name exists, the supplied name matches it ignoring case,
		/// and the MD5 hash of the supplied password's UTF-16 bytes equals the stored hash. An
		/// empty supplied name or password gives false. With no stored name, bAlert chooses between
		/// throwing and returning false.
		/// </summary>
		public static bool CheckAdminCredentials(string Username, string Password, bool bAlert)
		{
			string strUsername;
			byte[] bPassword;
			
			GetAdminCredentials(out strUsername, out bPassword);
			
			if (strUsername != "") 
			{
				if (Username != "" && Password != "" && strUsername.ToLower() == Username.ToLower()) 
				{
					byte[] bLogonPassword = MD5.Create().ComputeHash(UnicodeEncoding.Unicode.GetBytes(Password));
					if (bLogonPassword != null)
					{
						// Both hashes are decoded as UTF-16 text and compared as strings.
						return (UnicodeEncoding.Unicode.GetString(bLogonPassword)== UnicodeEncoding.Unicode.GetString(bPassword));
					}
				}
			} 
			else 
			if (bAlert) 
			{
				throw new Exception("Please configure the CALRELIO connect Server administrator credentials.");
			}
			return false;
		}

        /// <summary>
        /// Keeps the built-in version string unless the installer entry in the 64-bit registry view
        /// has a DisplayName containing the expected product name. A missing key leaves key2 null,
        /// so the next call throws and the exception is logged before the default is returned. A
        /// missing value reads as "-1" through the supplied default.
        /// </summary>
        public static string GetAdminAboutUIVersion()
        {
            string version = "5.001.1000.0";
            try
            {
                RegistryKey key2 = RegistryExtensions.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryExtensions.RegistryHiveType.X64).OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\178AD3DA75A41FC4AA65BC518BAF8537\InstallProperties", true);
                string keyValue = key2.GetValue("DisplayName", -1, RegistryValueOptions.None).ToString();
                string displayVersion = key2.GetValue("DisplayVersion", -1, RegistryValueOptions.None).ToString();

                if (keyValue.Contains("CALRELIO connect Management Tools"))
                {
                    version = displayVersion;
                    return version;
                }
                return version;
            }
            catch (Exception ex)
            {
                SourceCode.ServiceObjectModel.Core.Reporting.EventLog.WriteEvent(ex.Message);
                return version;
            }
        }

		/// <summary>
		/// Username becomes "" and Password stays null when their values are absent. AdminPassword
		/// must be stored as binary, since it is cast straight to a byte array.
		/// </summary>
		public static void GetAdminCredentials(out string Username, out byte[] Password)
		{
            RegistryKey K2Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            string strKey = Registry.SoftwareKey() + @"SourceCode\connect\configuration";

            RegistryKey I2Key = K2Key.OpenSubKey(strKey);
			object entry;

            entry = I2Key.GetValue("AdminUsername");
			Username = entry == null ? "" : ((string)entry).ToString();

			Password = null;
            entry = I2Key.GetValue("AdminPassword");
			if (entry != null)
			{
				Password = (byte[])entry;
			}
		}

		/// <summary>
		/// Stores the name as given but the password only as its MD5 hash over UTF-16 bytes, the
		/// form CheckAdminCredentials computes.
		/// </summary>
		public static void SetAdminCredentials(string Username, string Password)
		{
            RegistryKey K2Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            string strKey = Registry.SoftwareKey() + @"SourceCode\connect\configuration";
            RegistryKey I2Key = K2Key.OpenSubKey(strKey, true);

            I2Key.SetValue("AdminUsername", Username);
            byte[] b = MD5.Create().ComputeHash(UnicodeEncoding.Unicode.GetBytes(Password));
			I2Key.SetValue("AdminPassword", b);
		}

		/// <summary>
		/// The resource name is the file name without extension plus ".svd", so "C:\p\Orders.dll"
		/// looks for "Orders.svd". Its bytes are decoded as UTF-8 and parsed by
		/// ComponentInformation.SetXml. Any failure, a missing resource included, surfaces as the
		/// same generic exception.
		/// </summary>
		public static ComponentInformation GetClientComponentResource(string interfaceAssPath)
		{
			try
			{				
				System.IO.Stream file = ProxyAssemblies.GetAssemblyFromPath(interfaceAssPath).GetManifestResourceStream(Path.GetFileNameWithoutExtension(interfaceAssPath) + ".svd");
				byte[] data = new byte[file.Length];
				file.Read(data,0,(int)file.Length);

				return ComponentInformation.SetXml(System.Text.UTF8Encoding.UTF8.GetString(data,0,data.Length));
			}
			catch
			{
				throw new Exception("The iNet Metadata can not be received from the selected Assembly.");
			}
		}
	}

	public sealed class Activation
	{
		public static bool IsValid()
		{
			return true;
		}
	}

	public sealed class Licensing
	{
		public static string MachineKey
		{
			get
			{
				return Registry.ServerKey();
			}
		}
		public static string LicenseKey
		{
			get
			{
				return Registry.LicenseKey();
			}
			set
			{
				Registry.SetLicenseKey(value);
			}
		}
		public static string LicenseDetails
		{
			get
			{
				return Registry.LicenseDetails();
			}
		}
		/// <summary>
		/// Only checks that a license key is present; its content is not examined.
		/// </summary>
		public static bool isValid()
		{
			if (String.IsNullOrEmpty(Registry.LicenseKey()))
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

	public class ProxyAssemblies
	{
		/// <summary>
		/// Loads by path and looks the class up ignoring case. A missing class raises an exception
		/// naming both assembly and class.
		/// </summary>
		public static Type GetAssemblyClass(string strAssemblyName, string strClassName)
		{
			System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.LoadFile(strAssemblyName);
			object thisObj = thisAssembly.CreateInstance(strAssemblyName);
			Type thisType = thisAssembly.GetType(strClassName, false, true);
			if (thisType == null)
			{
				throw new Exception(String.Format("Reflected Assembly {0} Class {1} == null", strAssemblyName, strClassName));
			}
			return thisType;
		}

		/// <summary>
		/// Reads the whole file with one Read call into a buffer of its length; the stream is
		/// closed even if reading fails.
		/// </summary>
		public static byte[] GetBinaryFromFile(string strFilepath)
		{
			byte[] retVal = null;
			FileStream fsSource = new FileStream(strFilepath, FileMode.Open, FileAccess.Read);
			try
			{
				retVal = new byte[fsSource.Length];
				fsSource.Read(retVal, 0, Convert.ToInt32(fsSource.Length));
			}
			finally
			{
				fsSource.Close();
			}
			return retVal;
		}

		/// <summary>
		/// Loads from bytes rather than the path, so the assembly is not tied to the file on disk.
		/// </summary>
		public static System.Reflection.Assembly GetAssemblyFromPath(string strFilepath)
		{
			return System.Reflection.Assembly.Load(GetBinaryFromFile(strFilepath));
		}


		#region "Loader"
		public static IServiceItem InitialRemotingClient(Type ServiceRuntimeClassType, IServiceItem ServiceRuntimeClass, RemotingConnection ClientRemotingConnection, string Loginticket, NetworkCredential SSPIUserCredentials)
		{
			if (ServiceRuntimeClass == null)
			{
				// 1. "Win" the security negotiations with the server system...This is sadly an extra overhead till the framework supports passing of the 
				// previously negotiated session information in all cases.
				// This will be done only on the initial ADO.NET connection - no other interactions. In a multi-server environment, each server will 
				// result in an extra overhead as well as this logging on in the case of NTLM....Kerberos already zips this process along during the previous authentication
				iNetRemotingServices.RegisterSSPISecuritySession(ClientRemotingConnection.RemoteHost, ClientRemotingConnection.Port, SSPIUserCredentials, "MHC_" + Guid.NewGuid().ToString());

				// 2. Create the instance with the initiated user ( this should usualy be the case but just to make sure ) 
				string GUID = ClientRemotingConnection.Guid + ServiceRuntimeClassType.ToString();
				IServiceItem TmpServiceItem = (IServiceItem)Activator.GetObject(ServiceRuntimeClassType, string.Format("gtcp://{0}:{1}/{2}", ClientRemotingConnection.RemoteHost, ClientRemotingConnection.Port, GUID));
				if (TmpServiceItem != null)
					ServiceRuntimeClass = TmpServiceItem.CreateNewInstance();

			}

			if (ServiceRuntimeClass != null)
			{

				// Keyed by the instance identifier, unlike the temporary MHC_ identifier used
				// before the instance existed.
				iNetRemotingServices.RegisterSSPISecuritySession(ClientRemotingConnection.RemoteHost, ClientRemotingConnection.Port, SSPIUserCredentials, ServiceRuntimeClass.GetUniqueIdentifier());

				ServiceRuntimeClass.SetClientRemotingConnection(ClientRemotingConnection, Loginticket);
			}

			return ServiceRuntimeClass;
		}
		#endregion

		#region "Discovery"
		/// <summary>
		/// Expects a type named after the file, so "Orders.dll" must contain
		/// "Orders.CommunicationInterface", matched ignoring case. Without a public parameterless
		/// constructor, GetConstructor returns null and Invoke fails. A type not implementing
		/// ICommunicationInterface yields null.
		/// </summary>
		public static ICommunicationInterface GetCommunicationInterface(string strProxyFilepath)
		{
			string strAssemblyName = strProxyFilepath;
			string strClassName = System.IO.Path.GetFileNameWithoutExtension(strAssemblyName) + ".CommunicationInterface";

			Type thisType = (Type)ProxyAssemblies.GetAssemblyClass(strAssemblyName, strClassName);

			System.Reflection.ConstructorInfo thisConstructorInfo = thisType.GetConstructor(System.Type.EmptyTypes);
			object[] thisParameters = new object[]{};
			return thisConstructorInfo.Invoke(thisParameters) as ICommunicationInterface;
		}
		#endregion

	}
}
