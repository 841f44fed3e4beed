using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Configuration;

namespace SourceCode.Forms.Controls.Web
{
  /// <summary>
  /// Settings for AttachemtnPostBack control
  /// </summary>
  public static class AttachmentPostBackSettings
  {
    internal static Regex ExtractedNumbers = new Regex(@"\d+", RegexOptions.IgnoreCase);

    /// <summary>
    /// Size patterns for strings such as "10 KB" or "10MB": digits, an optional single whitespace,
    /// then the unit letters. ByteFormat also accepts bare digits.
    /// </summary>
    internal static Regex ByteFormat = new Regex(@"^(\d+(?:\s|)[(?:b|B)]|\d+)$");
    internal static Regex KilobyteFormat = new Regex(@"^(\d+(?:\s|)[(k|K)][(b|B)]+)$");
    internal static Regex MegabyteFormat = new Regex(@"^(\d+(?:\s|)[(m|M)][(b|B)]+)$");
    internal static Regex GigabyteFormat = new Regex(@"^(\d+(?:\s|)[(g|G)][(b|B)]+)$");
    internal static Regex TerabyteFormat = new Regex(@"^(\d+(?:\s|)[(t|T)][(b|B)]+)$");
    internal static Regex ValidMimeTypeExtension = new Regex(@"(([a-zA-Z0-9\+\-_\.])+)+", RegexOptions.IgnoreCase);

    /// <summary>
    /// List of file extensions that cannot be be uploaded.
    /// </summary>
    internal const string BLACK_LIST = "ade,adp,app,asa,ashx,asmx,asp,aspx,bas,bat,cdx,cer,chm,class,cmd,cnt,com,config,cpl,crt,cs,csh,der,dll,exe,fxp,gadget,grp,hlp,hpj,hta,htr,htw,ida,idc,idq,inf,ins,isp,its,jar,javascript,jscript,js,jse,json,ksh,lib,lnk,mad,maf,mag,mam,maq,mar,mas,mat,mau,mav,maw,mcf,mda,mdb,mde,mdt,mdw,mdz,msc,msh,msh1,msh1xml,msh2,msh2xml,mshxml,msi,ms-one-stub,msp,mst,ocx,ops,pcd,pif,pl,plg,prf,prg,printer,ps,ps1,ps1xml,ps2,ps2xml,psc1,psc2,pst,reg,scf,scr,sct,shb,shs,shtm,shtml,soap,stm,svc,sys,tmp,url,vb,vbe,vbs,vbscript,vxd,vscript,vsix,vsmacros,vsw,ws,wsc,wsf,wsh,xamlx,xnk";
    /// <summary>
    /// Default progress poll interval in milliseconds, used when the appSetting is absent.
    /// </summary>
    internal const int INTERVAL = 250;

    internal const int MAX_FILE_SIZE = 4096;
    /// <summary>
    /// Divisor that turns byte counts into kilobytes, the unit of httpRuntime maxRequestLength.
    /// </summary>
    public const int BYTE_MULTIPLIER = 1024;

    /// <summary>
    /// Get the interval appSetting: Forms.Controls.File.ProgressPollInterval.
    /// </summary>
    private static int? Interval()
    {
      int? interval = null;
      if (ConfigurationManager.AppSettings["Forms.Controls.File.ProgressPollInterval"] != null)
      {
        // Convert.ToInt32 throws on a non-numeric value; only a missing key falls back to the
        // default.
        interval = Convert.ToInt32(ConfigurationManager.AppSettings["Forms.Controls.File.ProgressPollInterval"].ToString());
      }
      return interval;
    }

    /// <summary>
    /// Get the black list appSetting: Forms.Designer.Controls.Attachment.Blacklist.
    /// </summary>
    /// <returns></returns>
    private static string BlackList()
    {
      string blackList = string.Empty;
      String configBlackList = ConfigurationManager.AppSettings["Forms.Designer.Controls.Attachment.Blacklist"];
      // An empty setting counts as missing, so GetBlacklist falls back to BLACK_LIST.
      if (configBlackList != null && configBlackList != String.Empty)
      {
        blackList = configBlackList;
      }
      return blackList;
    }

    /// <summary>
    /// Get MaxRequestLength from the httpRuntime section in the web.config.
    /// </summary>
    /// <returns></returns>
    private static int? MaxRequestLength()
    {
      int? maxRequestLength = null;
      HttpRuntimeSection section = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
      if (section != null)
      {
        // Zero is treated as unset.
        if (section.MaxRequestLength != 0)
        {
          maxRequestLength = section.MaxRequestLength;
        }
      }
      return maxRequestLength;
    }

    /// <summary>
    /// Get the appSetting: Forms.Designer.Controls.Attachment.MaxSize.
    /// </summary>
    /// <returns></returns>
    private static int? MaxSizeAttachment()
    {
      int? maxSizeAttachment = null;
      String maxSize = ConfigurationManager.AppSettings["Forms.Designer.Controls.Attachment.MaxSize"];
      if (maxSize != null && maxSize.Length > 0)
      {
        // Read as kilobytes to compare with maxRequestLength; a non-numeric value throws.
        maxSizeAttachment = Convert.ToInt32(maxSize.ToString());
      }
      return maxSizeAttachment;
    }

    /// <summary>
    /// Get the interval appSetting: Forms.Controls.File.ProgressPollInterval. If it's not set, it returns 250ms.
    /// </summary>
    /// <returns></returns>
    public static int GetInterval()
    {
      int? _interval = AttachmentPostBackSettings.Interval();
      int interval = _interval.HasValue ? _interval.Value : AttachmentPostBackSettings.INTERVAL;
      return interval;
    }

    /// <summary>
    /// Get MaxRequestLength from the httpRuntime section in the web.config.
    /// </summary>
    /// <returns></returns>
    public static int GetMaxRequestLength()
    {
      int? _maxDefault = MaxRequestLength();
      int maxDefault = _maxDefault.HasValue ? _maxDefault.Value : -1;

      int? _maxAttachmentDefault = MaxSizeAttachment();
      int maxAttachmentDefault = _maxAttachmentDefault.HasValue ? _maxAttachmentDefault.Value : -1;

      // Takes the smaller limit, ignoring the attachment setting when it is -1 or lower. E.g.
      // httpRuntime 4096 with setting 2048 gives 2048; with 8192 it gives 4096. When httpRuntime
      // is unset (-1), any setting is larger, so the result stays -1, meaning no limit.
      maxDefault = maxAttachmentDefault > maxDefault || maxAttachmentDefault <= -1 ? maxDefault : maxAttachmentDefault;
      return maxDefault;
    }

    /// <summary>
    /// Get the black list appSetting: Forms.Designer.Controls.Attachment.Blacklist.
    /// </summary>
    /// <returns></returns>
    public static string GetBlacklist()
    {
      string blackListValue = BlackList();
      // A configured list replaces the built-in list rather than adding to it.
      string blackList = blackListValue == null || blackListValue.Length <= 0 ? BLACK_LIST : blackListValue.ToLower();
      return blackList;
    }

    /// <summary>
    /// Validate maximum size attachment.
    /// </summary>
    /// <returns></returns>
    public static int GetMaxSizeFileAttachment()
    {
      int maxDefault = 0;
      int attachmentMax = -1;

      int? _maxDefault = MaxRequestLength();
      maxDefault = _maxDefault.HasValue ? _maxDefault.Value : -1;
      attachmentMax = maxDefault;

      int? _maxAttachment = MaxSizeAttachment();
      maxDefault = _maxAttachment.HasValue ? _maxAttachment.Value : -1;
      // Same rule as GetMaxRequestLength, so both methods return the same value.
      attachmentMax = maxDefault > attachmentMax || maxDefault <= -1 ? attachmentMax : maxDefault;

      return attachmentMax;
    }

    /// <summary>
    /// Verify if the file extension is contained in the restricted file extensions
    /// </summary>
    /// <param name="extension">File extension to verify</param>    
    public static bool VerifyToBlacklist(string extension)
    {
      string listExtenions = GetBlacklist();
      // Wrapping the list in commas lets the first and last entries match the ",ext," pattern. \s*
      // allows spaces around entries, and Escape keeps characters such as '.' literal.
      listExtenions = listExtenions.StartsWith(",") ? listExtenions : "," + listExtenions;
      listExtenions = listExtenions.EndsWith(",") ? listExtenions : listExtenions + ",";     

      bool isNotValid = Regex.IsMatch(listExtenions, @",\s*" + Regex.Escape(extension ?? string.Empty) + @"\s*,", RegexOptions.IgnoreCase);
      return isNotValid;
    }

    /// <summary>
    /// Validate maximum file size.
    /// </summary>
    /// <param name="fileSize">File size in bytes (Example: Entire file 1048671 bytes).</param>        
    public static bool ValidateFileSize(long fileSize)
    {            
      bool fileIsBig = true;
      int attachmentMax = GetMaxSizeFileAttachment();
      // -1 means no limit. Integer division rounds down, so with a 1 KB limit a 2047-byte file
      // gives 1 and passes.
      if (attachmentMax == -1 || (attachmentMax >= (fileSize / BYTE_MULTIPLIER)))
      {
        fileIsBig = false;
      }
      return fileIsBig;
    }

    /// <summary>
    /// Validated length of all request (MaxRequestLength in web.config)     
    /// </summary>
    /// <param name="fileSize">File size in bytes (Example: Entire file 1048671 bytes)</param>
    public static bool ValidateRequestLength(long fileSize)
    {
      bool fileIsBig = true;
      int maxDefault = GetMaxRequestLength();
      if (maxDefault == -1 || (maxDefault >= (fileSize / BYTE_MULTIPLIER)))
      {
        fileIsBig = false;
      }
      return fileIsBig;
    }

    /// <summary>
    /// Verify filename against restricted extensions
    /// </summary>
    /// <param name="fileName">Filename to verify</param>
    public static bool VerifyFilenameAgainstBlacklist(string fileName)
    {
      // Trimming removes the leading dot and any stray spaces, so "a.exe " yields "exe". A name
      // without an extension gives "", which matches only an empty list entry.
      string extension = Path.GetExtension(fileName).Trim(new[] { '.', ' ' });
      bool isNotValid = VerifyToBlacklist(extension);
      return isNotValid;
    }

    /// <summary>
    /// Verify if the filename contains file extension
    /// </summary>
    /// <param name="fileName">Filename to verify</param>
    public static bool VerifyFilenameHasExtention(string fileName)
    {
      string extension = Path.GetExtension(fileName).Trim(new[] { '.', ' ' });
      bool noExtension = false;
      // Returns true when an extension is present.
      if (!string.IsNullOrEmpty(extension))
      {
        noExtension = true;
      }
      return noExtension;
    }

    public static int CalculateMaxSize(int maxSize)
    {
      int attachmentSize = -1;
      // 0 gives -1. A negative value, or one above the global maximum, gives the global maximum.
      // E.g. global 4096: 8192 gives 4096, 1000 gives 1000. When the global maximum is -1, any
      // positive value gives -1.
      if (maxSize != 0)
      {
        int maxAttachmentDefault = GetMaxSizeFileAttachment();
        attachmentSize = maxSize > maxAttachmentDefault || maxSize <= 0 ? maxAttachmentDefault : maxSize;
      }
      return attachmentSize;
    }

    /// <summary>
    /// Get filename from path name
    /// </summary>
    /// <param name="fileNamePath">File name path</param>
    /// <returns></returns>
    public static string GetFileName(string fileNamePath)
    {
      string fileName = string.Empty;
      // Splits only on backslash; a path using forward slashes is returned whole.
      int lastPos = fileNamePath.LastIndexOf('\\');
      if (lastPos != -1)
      {
        int startIndex = lastPos + 1;
        fileName = fileNamePath.Substring(startIndex, fileNamePath.Length - startIndex);
      }
      else
      {
        fileName = fileNamePath;
      }

      return fileName;
    }

  }
}
