/*
 * Static helpers for a workflow server's runtime that read state shared through K2Server, such as
 * the server name, default domain, licence manager and native-user-manager flag. Some of them
 * split user names of the form label:domain\name into their parts. Others build keys, read XML
 * attributes and write files. Exceptions this module raises carry a fixed Source tag, which
 * IsModuleError and RethrowModuleError read to tell them apart from other exceptions.
 */
using System;
using System.Text;
using SourceCode.Workflow.Runtime;
using SourceCode.Workflow.Client;
using System.Xml;
using System.IO;
using SourceCode.Logging;
using System.Diagnostics;
using Process = System.Diagnostics.Process;

class Module1
{
    internal static void LicenseService_serviceEvent(int eventType, object eventObj)
    {

    }

    internal static int GetNumProcessors()
    {
        IntPtr affinity = Process.GetCurrentProcess().ProcessorAffinity;

        // Rounding the affinity mask up and halving it leaves a value whose bit length is the
        // number of set bits in a contiguous low mask. For example, a mask of 0xF gives (15+1)>>1
        // = 8, and the loop then counts four shifts (8, 4, 2, 1), so the method returns 4.
        int nc = ((int)affinity + 1) >> 1;

        int c = 0;

        while (nc != 0)
        {
            c++;
            nc = nc >> 1;
        }

        return c;
    }


    internal static string GetString(ArchiveX ar)
    {
        string str = ar.GetString();
        // Callers get an empty string, never null, when the archive holds no string.
        return (str != null ? str : string.Empty);
    }

    internal static unsafe K2Util* ConstructK2Util(K2Util* util)
    {
        return util;
    }

    internal static unsafe void DestroyK2Util(K2Util* util)
    {
    }

    internal static string GetUser(string user)
    {
      return user;
    }

    internal static string StripDomain(string user)
    {
        // Domain prefixes are removed only while the native user manager is in use, so a name such
        // as DOM\bob becomes bob. With the flag off, every name comes back as it was given.
        if (!K2Server.m_NativeUserManager)
        {
            return user;
        }

          int iSlashPos = user.IndexOf('\\');

          if (iSlashPos > -1)
          {
            return user.Substring(iSlashPos + 1);
          }

          return user;
        
    }

    /// <summary>
    /// Qualifies a user name stored without a domain with the server's default domain.
    /// </summary>
    internal static string AddDefaultDomain(string user)
    {
        return K2Server.m_DefaultDomain + "\\" + user;
    }

    /// <summary>
    /// Ends the impersonation a run-as extender started on this thread.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
    internal static extern bool RevertToSelf();

    /// <summary>
    /// An assembly of a licensed product may load only when the host's licences cover the
    /// product and the assembly names the key token it was built for.
    /// </summary>
    internal static bool Check4License(SourceCode.Licensing.LicenseProduct product, string keyToken)
    {
        return !string.IsNullOrEmpty(keyToken) && K2Server.m_licenseManager != null && K2Server.m_licenseManager.IsProductLicensed(product);
    }

    internal static string RemoveSecurityLabel(string user)
  {
    // Only the first colon separates the label, so LBL:DOM\bob yields DOM\bob. A name with no
    // colon is returned unchanged.
    int num = user.IndexOf(':');
    if (num > -1)
      return user.Substring(num + 1);
    return user;
  }

  internal static string GetSecurityLabel(string user)
  {
    int num = user.IndexOf(':');
    // With no colon the whole name is treated as the label, so GetSecurityLabel and
    // RemoveSecurityLabel both return the full string for an unlabelled user.
    if (num > -1)
      return user.Substring(0, num);
    return user;
  }



  internal static string GetAttribute(System.Xml.XmlNode node, string attr)
  {
    System.Xml.XmlNode namedItem = node.Attributes.GetNamedItem(attr);
    // A missing attribute reads as an empty string, so callers cannot tell it apart from an
    // attribute that is present but empty.
    if (namedItem == null)
      return "";
    return namedItem.Value;
  }

  internal static string GetAttribute(System.Xml.XmlNode node, string attr, string def)
  {
    System.Xml.XmlNode namedItem = node.Attributes.GetNamedItem(attr);
    if (namedItem == null)
      return def;
    return namedItem.Value;
  }

  internal static string GetActivityKey(int pid, int adid)
  {
    System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    // Process ID 12 and activity ID 7 give the key 12_7.
    stringBuilder.Append(pid);
    stringBuilder.Append("_");
    stringBuilder.Append(adid);
    return stringBuilder.ToString();
  }

  internal static string GetEventKey(int pid, int eid)
  {
			StringBuilder stringBuilder = new StringBuilder();
			// Putting the server name first keeps event keys from different servers apart, for
			// example SRV,12,7.
			stringBuilder.Append(K2Server.m_ServerName);
			stringBuilder.Append(",");
			stringBuilder.Append(pid);
			stringBuilder.Append(",");
			stringBuilder.Append(eid);
			return stringBuilder.ToString();
  }

  internal static string GetErrorMessage(System.Exception e)
  {
			// The innermost exception's message is preferred over the wrapper's, because wrapper
			// messages are often generic.
			System.Exception baseException = e.GetBaseException();
			if (baseException != null)
				return baseException.Message.ToString();
			else
				return e.Message.ToString();
  }

  internal static void ThrowModuleError(string s)
    {
        Exception e = new Exception(s);
        // The Source tag is what IsModuleError and RethrowModuleError test to recognise errors
        // raised by this module.
        e.Source = "OBRONO";
        throw e;
    }

  internal static bool IsModuleError(System.Exception e)
  {
    try
    {
      return string.Compare(e.Source, "OBRONO") == 0;
			}
			catch(Exception)
			{
				// A null exception makes the Source read throw, and that case ends up here as
				// false.
				return false;
			}
  }

  internal static void RethrowModuleError(string s, System.Exception e)
  {
    // A module error is passed on as it is, while any other exception is replaced by a new module
    // error with message s, and the original exception is not attached.
    if (string.Compare(e.Source, "OBRONO") == 0)
      throw e;
    else
      Module1.ThrowModuleError(s);
  }


  /// <summary>
  /// Writes the bytes to the file, replacing a file that is there.
  /// </summary>
  internal static void WriteFile(string filename, Byte[] bytes)
  {
    File.WriteAllBytes(filename, bytes);
  }

  internal static void WriteNewFile(string filename, Byte[] bytes)
  {
    Stream outStream = null;

    BinaryWriter bw = null;
    
    try
    {
      // An existing file is left alone and only logged, unlike WriteFile, which overwrites.
      if (!File.Exists(filename))
      {
          outStream = new FileStream(filename, FileMode.Create);

        bw = new BinaryWriter(outStream);

        bw.Write(bytes);
        
      }
      else
      {
						K2Server.GetLogger().LogInfoMessage("0", String.Format("File {0} already exists and is not overwritten", filename));
      }
    }
    finally
    {
      if (bw != null)
      {
        // Closing the writer also closes the underlying FileStream, so the stream is not closed
        // separately.
        bw.Close();
        bw = null;
      }
    }

  }
}
