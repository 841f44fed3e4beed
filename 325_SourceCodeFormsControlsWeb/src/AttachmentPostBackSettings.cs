/*
 * Reads attachment upload settings from the application configuration and checks file names and
 * sizes against them. The private readers return null, or an empty string for the blacklist, when
 * a setting is absent. The public getters then substitute built-in values: INTERVAL for the poll
 * interval, BLACK_LIST for the blacklist, and -1 for size limits, which callers treat as no limit.
 * Size limits are in kilobytes and are the smaller of the httpRuntime maxRequestLength and the
 * configured attachment maximum. Every member is static and rereads configuration on each call, so
 * nothing is cached.
 */
using System;
using System.Configuration;
using System.Web.Configuration;
using System.Text.RegularExpressions;
using System.IO;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// AttachmentPostBackSettings class
    /// </summary>
    public static class AttachmentPostBackSettings
    {
        /// <summary>
        /// Black list
        /// </summary>
        internal const string BLACK_LIST = "ade,adp,app,asa,ashx,asmx,asp,aspx,bas,bat,cdx,cer,chm,class,cmd,cnt,com,config,cpl,crt,cs,csh,der,dll,exe,fxp,gadget,grp,hlp,hpj,hta,htr,htw,ida,idc,idq,inf,ins,isp,its,jar,javascript,jscript,js,jse,json,ksh,lib,lnk,mad,maf,mag,mam,maq,mar,mas,mat,mau,mav,maw,mcf,mda,mdb,mde,mdt,mdw,mdz,msc,msh,msh1,msh1xml,msh2,msh2xml,mshxml,msi,ms-one-stub,msp,mst,ocx,ops,pcd,pif,pl,plg,prf,prg,printer,ps,ps1,ps1xml,ps2,ps2xml,psc1,psc2,pst,reg,scf,scr,sct,shb,shs,shtm,shtml,soap,stm,svc,sys,tmp,url,vb,vbe,vbs,vbscript,vxd,vscript,vsix,vsmacros,vsw,ws,wsc,wsf,wsh,xamlx,xnk";

        /// <summary>
        /// The number of milliseconds to wait between polls.
        /// </summary>
        internal const int INTERVAL = 250;

        /// <summary>
        /// Maximum file size
        /// </summary>
        internal const int MAX_FILE_SIZE = 4096;

        /// <summary>
        /// Multiply by 1024 byte to get kilobytes
        /// </summary>
        public const int BYTE_MULTIPLIER = 1024;

        /// <summary>
        /// Each unit pattern is anchored at both ends, so the whole string must match.
        /// ExtractedNumbers matches each run of digits.
        /// </summary>
        internal static Regex ExtractedNumbers = new Regex(@"\d+", RegexOptions.IgnoreCase);
        internal static Regex ByteFormat = new Regex(@"^(\d+(?:\s|)[(?:b|B)]|\d+)$");
        internal static Regex KilobyteFormat = new Regex(@"^(\d+(?:\s|)[(k|K)][(b|B)]+)$");
        internal static Regex MegabyteFormat = new Regex(@"^(\d+(?:\s|)[(m|M)][(b|B)]+)$");
        internal static Regex GigabyteFormat = new Regex(@"^(\d+(?:\s|)[(g|G)][(b|B)]+)$");
        internal static Regex TerabyteFormat = new Regex(@"^(\d+(?:\s|)[(t|T)][(b|B)]+)$");
        internal static Regex ValidMimeTypeExtension = new Regex(@"(([a-zA-Z0-9\+\-_\.])+)+", RegexOptions.IgnoreCase);

        #region private methods

        /// <summary>
        /// Obtains interval
        /// </summary>
        /// <returns></returns>
        private static int? Interval()
        {
            // Null means "not configured", which lets GetInterval fall back to INTERVAL. A setting
            // that is not an integer makes Convert.ToInt32 throw rather than fall back.
            int? value = default(int?);
            if (ConfigurationManager.AppSettings["Forms.Controls.File.ProgressPollInterval"] != null)
            {
                value = Convert.ToInt32(ConfigurationManager.AppSettings["Forms.Controls.File.ProgressPollInterval"].ToString());
            }
            return value;
        }

        /// <summary>
        /// Obtains a backlist
        /// </summary>
        /// <returns></returns>
        private static string BlackList()
        {

            string blacklist = string.Empty;
            string configlist = ConfigurationManager.AppSettings["Forms.Designer.Controls.Attachment.Blacklist"];

            // Both a missing setting and an empty setting leave the result empty, which
            // GetBlacklist treats as not configured.
            if (configlist != null && configlist != string.Empty)
            {
                blacklist = configlist;
            }

            return blacklist;
        }

        /// <summary>
        /// Obtains max request length
        /// </summary>
        /// <returns></returns>
        private static int? MaxRequestLength()
        {
            int? maxrequest = default(int?);

            // The as-cast yields null when the section cannot be read as an HttpRuntimeSection. A
            // MaxRequestLength of zero is also treated as unset. The value is in kilobytes.
            HttpRuntimeSection configSection = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
            if (configSection != null)
            {
                if (configSection.MaxRequestLength != 0)
                {
                    maxrequest = configSection.MaxRequestLength;
                }
            }

            return maxrequest;
        }

        /// <summary>
        /// Obtains max size attachment
        /// </summary>
        /// <returns></returns>
        private static int? MaxSizeAttachment()
        {
            int? maxattachment = default(int?);
            string maxattatchment = ConfigurationManager.AppSettings["Forms.Designer.Controls.Attachment.MaxSize"];

            // A missing or empty setting yields null. Non-numeric text makes Convert.ToInt32
            // throw.
            if (maxattatchment != null && maxattatchment.Length > 0)
            {
                maxattachment = Convert.ToInt32(maxattatchment.ToString());
            }

            return maxattachment;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Get the value of interval
        /// </summary>
        /// <returns></returns>
        public static int GetInterval()
        {
            int? inter = Interval();
            // With no ProgressPollInterval setting, the result is INTERVAL (250 ms).
            int interval = (inter != null) ? inter.GetValueOrDefault() : INTERVAL;
            return interval;
        }

        /// <summary>
        /// Obtains max length
        /// </summary>
        /// <returns></returns>
        public static int GetMaxRequestLength()
        {
            int? max = MaxRequestLength();
            // An unset limit becomes -1, so the comparison below can tell "no limit" apart from a
            // real value.
            int? valueRequest = (max != null) ? max.GetValueOrDefault() : -1;
            max = MaxSizeAttachment();
            int? valueAttachment = (max != null) ? max.GetValueOrDefault() : -1;
            // The attachment limit wins only when it is set and not above the request limit. With
            // request 4096 and attachment 2048, the result is 2048. With attachment 8192 it stays
            // 4096. With the request limit unset (-1), the attachment limit never passes the test,
            // so the result is -1.
            valueRequest = (valueAttachment <= valueRequest && valueAttachment > -1) ? valueAttachment : valueRequest;
            return valueRequest.GetValueOrDefault();
        }

        /// <summary>
        /// Obtains the blacklist
        /// </summary>
        /// <returns></returns>
        public static string GetBlacklist()
        {
            string blacklist = BlackList();
            // A configured list is lowercased. VerifyToBlacklist matches case-insensitively
            // anyway.
            string blacklistFix = blacklist != null && blacklist.Length > 0 ? blacklist.ToLower() : BLACK_LIST;
            return blacklistFix;
        }

        /// <summary>
        /// Obtains max size file
        /// </summary>
        /// <returns></returns>
        public static int GetMaxSizeFileAttachment()
        {
            int max = 0;
            int maxsiteFile = -1;
            int? maxvalueRequest = MaxRequestLength();
            int? maxvalueAttachment = MaxSizeAttachment();
            max = maxvalueRequest != null ? maxvalueRequest.GetValueOrDefault() : -1;
            maxsiteFile = max;
            max = maxvalueAttachment != null ? maxvalueAttachment.GetValueOrDefault() : -1;
            // This uses the same rule as GetMaxRequestLength, computed on plain ints. The
            // attachment maximum applies only when it is at least 0 and not above the request
            // limit, and -1 means no limit.
            maxsiteFile = (max <= maxsiteFile && max > -1) ? max : maxsiteFile;
            return maxsiteFile;
        }

        /// <summary>
        /// Verifies if the specified extention is in the blacklist
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static bool VerifyToBlacklist(string extension)
        {
            string blacklist = GetBlacklist();
            // Wrapping the list in commas gives every entry a comma on both sides, so the first
            // and last entries match like the rest.
            blacklist = blacklist.StartsWith(",") ? blacklist : "," + blacklist;
            blacklist = blacklist.EndsWith(",") ? blacklist : blacklist + ",";
            // The extension is escaped and must sit between commas, with optional spaces. For
            // example, "exe" matches ",bat, exe ,com," but "ex" does not. A null extension is
            // searched as an empty entry.
            return Regex.IsMatch(blacklist, ",\\s*" + Regex.Escape(extension ?? string.Empty) + "\\s*,", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Verifies the file size against the maximum attachment size
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public static bool ValidateFileSize(long fileSize)
        {
            bool validateSize = true;
            int maxSizeAttachment = GetMaxSizeFileAttachment();
            // The size is converted to whole kilobytes by integer division. The result is true
            // only when a limit exists and the size exceeds it. With a limit of 4096, a size of
            // 4,194,304 bytes is 4096 KB, giving false. A size of 4,195,328 bytes is 4097 KB,
            // giving true.
            if (maxSizeAttachment == -1 || maxSizeAttachment >= fileSize / BYTE_MULTIPLIER)
            {
                validateSize = false;
            }
            return validateSize;
        }


        /// <summary>
        /// Verifies the request length against the maximum request length
        /// </summary>
        /// <param name="fileSize"></param>
        /// <returns></returns>
        public static bool ValidateRequestLength(long fileSize)
        {
            bool validateSize = true;
            int maxrequest = GetMaxRequestLength();
            // This applies the same test as ValidateFileSize, but against GetMaxRequestLength.
            if (maxrequest == -1 || maxrequest >= fileSize / BYTE_MULTIPLIER)
            {
                validateSize = false;
            }
            return validateSize;
        }


        /// <summary>
        /// Verifies if the filename extention is in the blacklist
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool VerifyFilenameAgainstBlacklist(string fileName)
        {
            // Path.GetExtension returns the extension with its leading dot, and the trim removes
            // it. For example, "report.EXE" gives "EXE", which is then matched case-insensitively.
            string extension = Path.GetExtension(fileName).Trim(new char[] { '.', ' ' });
            bool isBlacklisted = VerifyToBlacklist(extension);
            return isBlacklisted;
        }


        /// <summary>
        /// Verifies if exist a filename extention
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool VerifyFilenameHasExtention(string fileName)
        {
            string extension = Path.GetExtension(fileName).Trim(new char[] { '.', ' ' });
            bool isAllowed = false;
            // A name with no dot, or one ending in a dot, yields an empty extension and returns
            // false.
            if (!string.IsNullOrEmpty(extension))
            {
                isAllowed = true;
            }
            return isAllowed;
        }

        /// <summary>
        /// Calculate the max size of the attachment
        /// </summary>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        public static int CalculateMaxSize(int maxSize)
        {
            int max = -1;

            // A zero request returns -1. Otherwise a positive request is kept only when it does
            // not exceed the site maximum. With a site maximum of 4096, 1000 gives 1000, while
            // 5000 or -5 give 4096. With the site maximum at -1, every request gives -1.
            if (maxSize != 0)
            {
                int maxsite = GetMaxSizeFileAttachment();
                max = (maxSize <= maxsite && maxSize > 0) ? maxSize : maxsite;
            }

            return max;
        }

        /// <summary>
        /// Obtains the filename
        /// </summary>
        /// <param name="fileNamePath"></param>
        /// <returns></returns>
        public static string GetFileName(string fileNamePath)
        {
            string filename = string.Empty;
            // Only backslashes are treated as separators. "C:\docs\a.pdf" gives "a.pdf", while a
            // path using forward slashes is returned whole.
            int postionFileName = fileNamePath.LastIndexOf('\\');
            if (postionFileName != -1)
            {
                int postionFixed = postionFileName + 1;
                filename = fileNamePath.Substring(postionFixed, fileNamePath.Length - postionFixed);

            }
            else
            {
                filename = fileNamePath;
            }
            return filename;
        }

        #endregion
    }
}
