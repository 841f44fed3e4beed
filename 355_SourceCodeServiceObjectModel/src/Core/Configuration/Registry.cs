/*
 * Reads and writes this component's settings as named values under one local-machine registry key,
 * whose path is SoftwareKey plus a fixed subpath; the install directory is read from a sibling
 * subpath instead. Each getter opens the hive, opens the subkey read-only or writable, reads one
 * value and falls back to a default (empty string, false or a fixed number) when the value is
 * absent. The getters wrapped in try also return that default on any exception, while the rest let
 * exceptions reach the caller. Flags are stored as "1"/"0" strings, and the two connection strings
 * are kept encrypted with one Rijndael Encryption and one fixed passphrase.
 */
using Microsoft.Win32;
using SourceCode.ServiceObjectModel.Core.Cryptography;
using System;
using System.Net;

namespace SourceCode.ServiceObjectModel.Core.Configuration
{
  #region using ...

  #endregion using ...

  /// <summary>
  /// Retrieves the settings from the Registry, so we can get the initial starting points.
  /// </summary>
  public class Registry
  {
    #region public static methods

    /// <summary>
    /// The prefix depends on pointer size. An 8-byte IntPtr means a 64-bit process, whose
    /// RegistryView.Default is the 64-bit view, so Wow6432Node is added to reach the keys a 32-bit
    /// process sees under Software. A 32-bit process gets plain Software\.
    /// </summary>
    public static string SoftwareKey()
    {
      if (IntPtr.Size == 8)
        return @"Software\Wow6432Node\";
      else
        return @"Software\";
    }

    /// <summary>
    /// Returns true only when the value's string form is exactly "1", so both a string "1" and a
    /// DWORD 1 count, while "true" or "01" do not. A missing value or key, or any exception, gives
    /// false.
    /// </summary>
    public static bool IsWebAdministrationEnabled()
    {
      try
      {
        // Opens the local machine's hive.
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("WebAdministrationEnabled");
        return (o != null) ? o.ToString() == "1" : false;
      }
      catch (Exception)
      {
        return false;
      }
    }
    /// <summary>
    /// Needs the key to exist and to be writable. If OpenSubKey returns null or access is denied,
    /// the exception is swallowed, nothing is stored and the caller gets no signal.
    /// </summary>
    public static void SetWebAdministrationEnabled(bool Enabled)
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr, true);
        key.SetValue("WebAdministrationEnabled", (Enabled) ? "1" : "0");
      }
      catch { }
    }
    /// <summary>
    /// Returns the stored text, or an empty string when the value or the key is missing or the read
    /// fails.
    /// </summary>
    public static string GetActivationUrl()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("ProductActivationUrl");
        return (o != null) ? o.ToString() : String.Empty;
      }
      catch (Exception)
      {
        return String.Empty;
      }
    }
    /// <summary>
    /// Creates the id lazily: the first call that finds no value or an empty one writes a new GUID
    /// string, and every later call returns that same string. The key is opened writable even when
    /// the value already exists, so without write access the whole call fails and returns an empty
    /// string.
    /// </summary>
    public static string GetInstallationId()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr, true);

        object o = key.GetValue("InstallationId");
        if (o == null || o.ToString() == String.Empty)
        {
          //never retrieved the installation id, so we set a new guid in!
          Guid id = Guid.NewGuid();
          key.SetValue("InstallationId", id.ToString());
        }

        // Reads the value back instead of returning id, so the result is always what is actually
        // stored.
        o = key.GetValue("InstallationId");
        return o.ToString();
      }
      catch (Exception)
      {
        return String.Empty;
      }
    }
    public static string GetSqlConnectionString()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr, true);
        // The cast to string throws if SqlConnectionStringInitial is stored as a non-string type;
        // the catch then turns that into an empty result.
        string initialEncoded = (string)key.GetValue("SqlConnectionStringInitial");
        // A marker of "1" means the stored connection string is still plain text. It is encrypted
        // in place through SetSqlConnectionString and the marker deleted (false suppresses an
        // error if the marker is already gone), so the decrypt below always sees ciphertext.
        // Exceptions from SetSqlConnectionString are caught here as well.
        if (initialEncoded == "1")
        {
          SetSqlConnectionString((string)key.GetValue("SqlConnectionString"));
          key.DeleteValue("SqlConnectionStringInitial", false);
        }

        object o = key.GetValue("SqlConnectionString");
        if (o != null)
        {
          string s = ((string)o).ToString();
          Encryption enc = new Encryption(Encryption.SymmProvEnum.Rijndael);
          // Uses the same provider and passphrase as SetSqlConnectionString; a failed decrypt is
          // caught and gives an empty string.
          return enc.Decrypt(s, "ENCRYPTION_PASSPHRASE");
        }
        return String.Empty;
      }
      catch (Exception)
      {
        return String.Empty;
      }
    }
    /// <summary>
    /// Overwrites the stored value with the encrypted form of the argument. It is not wrapped in
    /// try, so a missing key or a lack of write access throws to the caller.
    /// </summary>
    public static void SetSqlConnectionString(string SqlConnection)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      Encryption enc = new Encryption(Encryption.SymmProvEnum.Rijndael);
      key.SetValue("SqlConnectionString", enc.Encrypt(SqlConnection, "ENCRYPTION_PASSPHRASE"));
    }
    /// <summary>
    /// Like the other string getters without try, this throws when the key is absent, because
    /// OpenSubKey then returns null, and also throws on the cast if the value is not a string. Only
    /// a missing value gives the empty-string default.
    /// </summary>
    public static string XmlConfiguration()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("XmlConfiguration");
      if(o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }
    /// <summary>
    /// Same pattern as XmlConfiguration, for the CoreAssemblies value.
    /// </summary>
    public static string CoreAssemblies()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("CoreAssemblies");
      if(o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }
    /// <summary>
    /// Same pattern as XmlConfiguration, for the ComponentRepository value.
    /// </summary>
    public static string ComponentRepository()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("ComponentRepository");
      if(o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }
    /// <summary>
    /// Reads the value that SetCoordinator writes.
    /// </summary>
    public static string Coordinator()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("Coordinator");
      if(o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }

    /// <summary>
    /// Stores the argument as given, unencrypted. A null argument makes SetValue throw.
    /// </summary>
    public static void SetCoordinator(string Coordinator)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("Coordinator", Coordinator);
    }

    public static double ServiceTimeout()
    {
      try
      {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("ServiceTimeout");
        return (o != null) ? Convert.ToDouble(o) : 30;
      }
      catch 
      {
        return 30;
      }
    }
    /// <summary>
    /// Only "1" means true. With no try, a missing key throws instead of returning false.
    /// </summary>
    public static bool UsePropertiesAsParameters()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("PropertiesAsParameters");
      if (o == null)
      {
        return false;
      }
      else
      {
        return (o.ToString() == "1");
      }
    }
    /// <summary>
    /// Writes "1" or "0", which the getter compares against "1".
    /// </summary>
    public static void SetUsePropertiesAsParameters(bool Enabled)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("PropertiesAsParameters", (Enabled) ? "1" : "0"); 
    }

    /// <summary>
    /// Same rule as UsePropertiesAsParameters: only "1" is true, a missing value is false, and a
    /// missing key throws.
    /// </summary>
    public static bool AddSmartObjectToSolution()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("AddSmartObjectToSolution");
      if (o == null)
      {
        return false;
      }
      else
      {
        return (o.ToString() == "1");
      }
    }

    public static void SetAddSmartObjectToSolution(bool Enabled)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("AddSmartObjectToSolution", (Enabled) ? "1" : "0");
    }

    /// <summary>
    /// Same rule as UsePropertiesAsParameters, for the CreateSmartObject value.
    /// </summary>
    public static bool CreateSmartObject()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("CreateSmartObject");
      if (o == null)
      {
        return false;  // default
      }
      else
      {
        return (o.ToString() == "1");
      }
    }

    public static void SetCreateSmartObject(bool Enabled)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("CreateSmartObject", (Enabled) ? "1" : "0");
    }

    /// <summary>
    /// The value name is DefaultCategory, not the method name; SetDefaultSmartObjectCategory writes
    /// the same name.
    /// </summary>
    public static string DefaultSmartObjectCategory()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("DefaultCategory");
      if (o == null)
      {
        return "";  // default
      }
      else
      {
        return ((string)o).ToString();
      }
    }

    public static void SetDefaultSmartObjectCategory(string Category)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("DefaultCategory", Category);
    }

    /// <summary>
    /// Reads InstallDir from a different subkey than every other setting here, still under
    /// SoftwareKey.
    /// </summary>
    public static string BelberaServerInstallDir()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\BelbeRa\BelbeRa Host Server";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("InstallDir");
      if (o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }
    /// <summary>
    /// License and LicenseDetails are stored and returned as plain strings, unlike the two
    /// connection strings.
    /// </summary>
    public static string LicenseKey()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("License");
      if (o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }

    /// <summary>
    /// The parameter named key is the license text; the opened registry key is reg.
    /// </summary>
    public static void SetLicenseKey(string key)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey reg = rk.OpenSubKey(keystr, true);
      reg.SetValue("License", key);
    }

    public static string LicenseDetails()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("LicenseDetails");
      if (o == null)
      {
        return "";
      }
      return ((string)o).ToString();
    }

    public static void SetLicenseDetails(string key)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey reg = rk.OpenSubKey(keystr, true);
      reg.SetValue("LicenseDetails", key);
    }

    /// <summary>
    /// Reads the value named Server, which SetServerKey writes.
    /// </summary>
    public static string ServerKey()
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr);
      object o = key.GetValue("Server");
      if (o == null)
      {
        return "";
      }
      else
      {
        return ((string)o).ToString();
      }
    }

    public static void SetServerKey(string key)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey reg = rk.OpenSubKey(keystr, true);
      reg.SetValue("Server", key);
    }
    
    /// <summary>
    /// Same pattern as ServiceTimeout, but with the Timeout value and a default of 300.
    /// </summary>
    public static double Timeout()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("Timeout");
        return (o != null) ? Convert.ToDouble(o) : 300;
      }
      catch 
      {
        return 300;
      }
    }

    /// <summary>
    /// Convert.ToInt32 also fails on numbers outside int range, for example "3000000000"; that
    /// exception is caught and 20000000 is returned.
    /// </summary>
    public static int MaxSize()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("MaxSize");
        return (o != null) ? Convert.ToInt32(o) : 20000000;
      }
      catch 
      {
        return 20000000;
      }      
    }

    /// <summary>
    /// Reads the value named K2belberaPort. A missing, unparsable, negative or oversized value
    /// falls back to 5555, either directly or through the catch.
    /// </summary>
    public static uint HostServerPort()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("K2belberaPort");
        return (uint) ((o != null) ? Convert.ToUInt32(o) : 5555);
      }
      catch
      {
        return 5555;
      }
    }
    /// <summary>
    /// Stores the port under the same value name that HostServerPort reads back through
    /// Convert.ToUInt32.
    /// </summary>
    public static void SetHostServerPort(uint port)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      key.SetValue("K2belberaPort", port);
    }

    /// <summary>
    /// The key is opened writable because reading may rewrite the stored value.
    /// </summary>
    public static string GetHostServerConnectionString()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr, true);
        Encryption enc = new Encryption(Encryption.SymmProvEnum.Rijndael);

        object o = key.GetValue("HostServerConnectionString");
        if (o != null)
        {
          string ret;
          string s = (string)o;
          // A value containing the text "host" or "Host" (ordinal) is treated as
          // plain text, stored back encrypted and returned unchanged; any other value is
          // decrypted.
          if (s.Contains("host") || s.Contains("Host"))
          {
            key.SetValue("HostServerConnectionString", enc.Encrypt(s, "ENCRYPTION_PASSPHRASE"));
            ret = s;
          }
          else
          {
            ret = enc.Decrypt(s, "ENCRYPTION_PASSPHRASE");
          }

          return ret;
        }

        // With no stored value, a default is built from the local machine name and a fixed port of
        // 5555, not from HostServerPort. For example, a machine named SRV01 gives a string ending
        // in Host=SRV01;Port=5555. It is stored encrypted and returned in plain form.
        string host = System.Net.Dns.GetHostName();
        //default
        string cs = "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=" + host + ";Port=5555";
        key.SetValue("HostServerConnectionString", enc.Encrypt(cs, "ENCRYPTION_PASSPHRASE"));

        return cs;
       }
      catch (Exception)
      {
        // Any failure, including a missing key, a lack of write access or a failed decrypt, gives
        // an empty string.
        return String.Empty;
      }
    }
    /// <summary>
    /// Not wrapped in try, so errors reach the caller. The stored ciphertext is what
    /// GetHostServerConnectionString later decrypts.
    /// </summary>
    public static void SetHostServerConnectionString(string HostServerConnection)
    {
      RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
      string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
      RegistryKey key = rk.OpenSubKey(keystr, true);
      Encryption enc = new Encryption(Encryption.SymmProvEnum.Rijndael);
      key.SetValue("HostServerConnectionString", enc.Encrypt(HostServerConnection, "ENCRYPTION_PASSPHRASE"));
    }

    /// <summary>
    /// Same rule as IsWebAdministrationEnabled, for the SAPSSOEnabled value: only "1" is true, and
    /// any failure gives false.
    /// </summary>
    public static bool IsSAPSSOEnabled()
    {
      try
      {
        RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
        string keystr = SoftwareKey() + @"SourceCode\connect\configuration";
        RegistryKey key = rk.OpenSubKey(keystr);
        object o = key.GetValue("SAPSSOEnabled");
        return (o != null) ? o.ToString() == "1" : false;
      }
      catch (Exception)
      {
        return false;
      }
    }
    #endregion public static methods
  }
}
