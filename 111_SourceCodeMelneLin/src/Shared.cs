/*
 * Static helpers shared across the environment: splitting paths into folder and file name,
 * creating folders, reading and writing text files, saving and loading the profile configuration
 * as XML under the local application data folder, showing error and warning dialogs, finding and
 * testing SharePoint URLs from the environment settings, downloading files with credentials,
 * searching the solution explorer tree, checking directory access and listing target frameworks.
 * The methods are largely independent; LoadConfig and SaveConfig share ConfigFolderLocation and
 * ConfigFileLocation and go through ReadFile, EnsureFolder and WriteStringToFile, while FileName
 * and FilePath back several of the others. Many helpers swallow exceptions and return a fallback
 * such as an empty string, false or the input path, while others rethrow or publish through
 * K2ExceptionManager. GetSelectedProjectFile keeps its result in a static field used by every
 * call.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.ProjectSystem;
using System.Security.AccessControl;
using System.Security.Principal;
using SourceCode.Workflow.Common.Authentication;
using System.Linq;
using System.IO.Compression;
using SourceCode.MelneLin.Environment;
using SourceCode.MelneLin.Resources;

namespace SourceCode.MelneLin
{
    public static class Shared
    {
        #region FormResults
        public enum FormResults
        {
            FormCancel,
            FormOK
        }
        #endregion

        #region Code
        #region [_Methods_]
        #region GetFileType()
        public static string GetFileType(string filename)
        {
            // Splits the lower-cased name on every dot and returns the last piece, so "a.B.Txt"
            // gives "txt"; a name with no dot such as "readme" comes back whole, and null throws
            // NullReferenceException.
            string[] syntax = filename.ToLower().Split('.');

            return syntax[syntax.Length - 1];
        }
        #endregion

        #region CheckReadOnly()
        /// <summary>
        /// To check weather the file is readonly.
        /// If it is readonly then prompt the user with message
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static bool CheckReadOnly(string FilePath, bool IsDeleting)
        {
            // Returns true when the file is not read-only, or when the user answers Yes and the
            // attribute is cleared first; returns false when the user declines. A missing file
            // makes GetAttributes throw, and that exception is rethrown to the caller.
            try
            {
                bool result = true;
                if ((File.GetAttributes(FilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    frmErrorMsg ErrorDialog=new frmErrorMsg();
                    ErrorDialog.MessageType = frmErrorMsg.MesseageboxType.FileReadOnly.ToString();
                    ErrorDialog.FileName = Shared.FileName(FilePath,false);
                    // IsDeleting only chooses the dialog title and is passed on to the dialog; it
                    // does not change what happens to the file here.
                    if (IsDeleting)
                    {
                        ErrorDialog.MsgTitel = Resource2.String_msg_SavedfailedNotice;
                    }
                    else
                    {
                        ErrorDialog.MsgTitel = Resource2.String_Msg_ReadonlyTitle;
                    }
                    ErrorDialog.IsDeleting = IsDeleting;
                    ErrorDialog.ShowDialog();
                    // Only Yes counts as consent; any other result, including closing the dialog,
                    // leaves the file read-only and returns false.
                    if (ErrorDialog.DialogResult == DialogResult.Yes)
                    {
                        // Normal replaces the whole attribute set, so flags such as Hidden or
                        // Archive are cleared along with ReadOnly.
                        File.SetAttributes(FilePath, FileAttributes.Normal);
                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                    ErrorDialog.Dispose();
                    ErrorDialog=null;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;   
            }
        }
        #endregion

        /// <summary>
        /// Get the SharePoint URL from the Environment Settings
        /// </summary>
        /// <param name="ApplicationManager">K2ApplicationManager</param>
        /// <returns></returns>
        public static string EnvironmentLibrarySharePointURL(K2ApplicationManager ApplicationManager)
        {
            try
            {
                SourceCode.Workflow.Design.EnvironmentLibraryService svcEnvironmentLibrary = new SourceCode.Workflow.Design.EnvironmentLibraryService();
                ApplicationManager.GetService(typeof(SourceCode.Workflow.Design.IEnvironmentLibraryService));

                // The first SharePointURL field wins and its value is returned at once; if there
                // is none, or anything throws, the method ends with an empty string, after
                // publishing the exception in the throwing case.
                foreach (object obj in svcEnvironmentLibrary.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields)
                {
                    if (obj is SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL)
                    {
                        return (obj as SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL).Value;
                    }
                }
            }
            catch (Exception ex)
            {
                using (K2ExceptionManager exceptionManager = new K2ExceptionManager())
                {
                    exceptionManager.PublishException(ex);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Check whether the project file is valid one.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValidProjectFile(string path)
        {
            // Upper-casing makes the extension test case-insensitive. A backslash is required
            // after the first character, so a bare name returns false. For "C:\Work\Demo.k2proj"
            // the last segment "DEMO.K2PROJ" splits into "DEMO" and "K2PROJ" and the result is
            // true; "C:\Work\Demo .k2proj" fails because "DEMO " ends with a space.
            path = path.ToUpper();
            int i = path.LastIndexOf(@"\");
            if (i > 0)
            {
                string[] err = path.Substring(i + 1, path.Length - i - 1).Split('.');

                // The space and extension checks run only when the name has a dot, so an
                // extensionless name such as "C:\Work\Demo" is accepted.
                if (err.Length > 1)
                {
                    if (err[0].EndsWith(" "))
                    {
                        return false;
                    }
                    if (err[err.Length - 1] != "K2PROJ")
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static string GetCorrectPath(string path)
        {
            try
            {
                // Adds one trailing backslash when missing: "C:\Work" becomes "C:\Work\" and
                // "C:\Work\" is returned as is. A null path throws inside the try, is published,
                // and yields an empty string.
                if (!path.EndsWith(@"\"))
                {
                    return path + @"\";
                }
                return path;
            }
            catch (Exception ex)
            {
                using (K2ExceptionManager exceptionManager = new K2ExceptionManager())
                {
                    exceptionManager.PublishException(ex);
                }
                return string.Empty;
            }
        }

        public static bool IsPathValid(string path)
        {
            try
            {
                // Accepts a drive letter with colon or a leading backslash, followed by either a
                // single backslash or one or more segments that each start with a backslash and a
                // non-backslash character and then contain none of / : * ? < > " |. "C:\" and
                // "C:\Work\a.txt" match; "C:" alone and "Work\a.txt" do not.
                Regex r = new Regex(@"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$");
                return r.IsMatch(path);
            }
            catch (Exception ex)
            {
                using (K2ExceptionManager exceptionManager = new K2ExceptionManager())
                {
                    exceptionManager.PublishException(ex);
                }
                return false;
            }
        }
        public static void ShowErrorMessage(string Title, string ErrorString)
        {
            // Only an empty title falls back to the main form text; a null title is passed to the
            // dialog unchanged. The dialog is shown modally, so the call blocks until it closes.
            if (Title == string.Empty)
                Title = Resource2.String_AppMngr_MainFormText;
            
            frmErrorMsg ErrorDialog = new frmErrorMsg();
            ErrorDialog.Error = ErrorString;
            ErrorDialog.MsgTitel = Title;
            ErrorDialog.MessageType = frmErrorMsg.MesseageboxType.Error.ToString();

            ErrorDialog.ShowDialog();

        }

        public static void ShowWarningrMessage(string Title, string ErrorString)
        {
            // Same fallback and modal display as ShowErrorMessage, differing only in the Warning
            // message type.
            if (Title == string.Empty)
                Title = Resource2.String_AppMngr_MainFormText;

            frmErrorMsg ErrorDialog = new frmErrorMsg();
            ErrorDialog.Error = ErrorString;
            ErrorDialog.MsgTitel = Title;
            ErrorDialog.MessageType = frmErrorMsg.MesseageboxType.Warning.ToString();

            ErrorDialog.ShowDialog(); 
        }

        public static string GetFileExtension
            (string file)
        {
            // Like GetFileType but keeps the original case, so "a.B.Txt" gives "Txt"; with no dot
            // the whole string is returned.
            string[] split = file.Split('.');
            return split[split.Length - 1];
        }
        /// <summary>
        /// Method to ensure that a folder exists
        /// </summary>
        /// <param name="Folder">The name or path of the folder</param>
        public static void EnsureFolder(string Folder)
        {
            //check if the folder is root, create it if not
            string[] cFldrName = Folder.Split('\\');

            // Rebuilds the path one segment at a time and creates each missing prefix, so
            // "C:\A\B\file.txt" checks "C:\", "C:\A\" and "C:\A\B\" and skips "file.txt".
            string cFldr = string.Empty;
            //the last name may be a file name
            for (int idx = 0; idx <= cFldrName.Length - 1; idx++)
            {
                // Only the last segment is treated as a possible file name, and only when it
                // contains a dot; a last folder named "v1.2" is therefore not created, while
                // dotted middle segments always are. A failure at one level is ignored and the
                // loop goes on to the next.
                if (!(cFldrName[idx].Contains(".")) || idx < cFldrName.Length - 1)
                {
                    cFldr += cFldrName[idx] + @"\";
                    try
                    {
                        if (!Directory.Exists(cFldr))
                        {
                            Directory.CreateDirectory(cFldr);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        public static bool ValidateString(string value)
        {
            // Returns false when the value contains any dot, true otherwise; null throws
            // NullReferenceException.
            if (value.Contains("."))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Method to check K2 SharePoint Core Service availability
        /// </summary>
        /// <param name="SharePointURL"></param>
        /// <returns></returns>
        public static bool CanConnectToK2SPWebservices(string SharePointURL)
        {
            try
            {
                // Null or empty input returns false before any network work is attempted.
                if (string.IsNullOrEmpty(SharePointURL))
                    return false;

                // The URL is unescaped and then escaped again before the absolute-URI check, so
                // raw spaces and already percent-encoded text are both checked in the same form.
                if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(SharePointURL)), UriKind.Absolute))
                {
                    return false;
                }
                // Credentials for the URL are placed on the browser's credential cache and that
                // cache is handed to IsValid_PromptCreds; only a true result from it returns true,
                // and any exception anywhere returns false.
                ADCredentials ADCredentials = new ADCredentials();
                SourceCode.Workflow.SharePoint.Common.Browser Browser = new SourceCode.Workflow.SharePoint.Common.Browser(SharePointURL);
                Browser.CredCache = ADCredentials.GetCredentials(SharePointURL);
                using (SourceCode.Workflow.SharePoint.Common.Sites sp = new SourceCode.Workflow.SharePoint.Common.Sites(SharePointURL))
                {
                    if (sp.IsValid_PromptCreds(Browser.CredCache,true))
                        return true;
                }
                return false;
            }
            catch { return false; }
        }

        public static List<string> EnvironmentLibrarySharePointURLs(K2ApplicationManager ApplicationManager)
        {
            try
            {
                SourceCode.Workflow.Design.EnvironmentLibraryService svcEnvironmentLibrary = new SourceCode.Workflow.Design.EnvironmentLibraryService();
                ApplicationManager.GetService(typeof(SourceCode.Workflow.Design.IEnvironmentLibraryService));

                List<string> LstURL = new List<string>();
                // Collects every SharePointURL value in field order; an environment with none
                // gives an empty list. Unlike EnvironmentLibrarySharePointURL, failures are
                // rethrown rather than published.
                foreach (object obj in svcEnvironmentLibrary.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields)
                {
                    if (obj is SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL)
                    {
                        string URL = (obj as SourceCode.Workflow.Design.EnvironmentSettings.SharePointURL).Value;
                        LstURL.Add(URL);
                    }
                }

                return LstURL;
            }
            catch (Exception ex)
            {
                throw ex; 
            }
        }
        /// <summary>
        /// Built once for the configuration type and used by SaveConfig; LoadConfig builds its own
        /// serializer from the runtime type of the object it is given.
        /// </summary>
        public static readonly XmlSerializer MelneLinProfileConfigurationSerializer = new XmlSerializer(typeof(MelneLinProfileConfiguration));
        public static void WriteStringToFile(string Value, string File)
        {
            try
            {
                // Every segment except the last is joined back with trailing backslashes to form
                // the folder, so "C:\A\B\c.xml" gives "C:\A\B\", which is created if missing
                // before the file is written.
                string[] Folders = System.Text.RegularExpressions.Regex.Split(File, @"\\");
                string Folder = string.Empty;
                int count = 0;
                foreach (string FolderPath in Folders)
                {
                    if (count < Folders.Length - 1)
                    {
                        Folder += FolderPath + @"\";
                    }
                    count++;
                }

                if (!Directory.Exists(Folder))
                {
                    Directory.CreateDirectory(Folder);
                }
                // This constructor overwrites any existing file; any failure in this method is
                // swallowed, so callers cannot tell whether the write happened.
                using (StreamWriter fs = new StreamWriter(File))
                {
                    fs.Write(Value);
                    fs.Close();
                }
            }
            catch
            {
            }
        }

        public static void WriteStringToFile(string Value, string File, bool append)
        {
            try
            {
                // Overwrites or appends depending on append, writes the value plus a line break,
                // and does not create missing folders; errors are swallowed.
                using (StreamWriter fs = new StreamWriter(File, append))
                {
                    fs.WriteLine(Value);
                    fs.Close();
                }
            }
            catch
            {
            }
        }
        public static string ConfigFileLocation
        {
            // The folder and file name are concatenated without inserting a separator, so any
            // backslashes needed come from the resource strings.
            get { return ConfigFolderLocation + Resource2.String_ProfileConfig_File; }
        }
        public static string ConfigFolderLocation
        {
            get
            {
                // Rooted in the current user's local application data folder, so each Windows user
                // gets a separate configuration.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + Resource2.String_New_RecentFilesPath;
            }
        }
        public const string recentFilesVersion = "4.8098.1.0";
        public static void copyDirectory(string Src, string Dst)
        {
            // Dst gets a trailing separator so file and folder names can be appended directly; an
            // empty Dst throws IndexOutOfRangeException here.
            if (Dst[Dst.Length - 1] != Path.DirectorySeparatorChar)
                Dst += Path.DirectorySeparatorChar;
            if (!Directory.Exists(Dst))
            {
                Directory.CreateDirectory(Dst);
            }
            // Each subfolder is copied recursively into a folder of the same name and each file
            // overwrites any existing target; a missing source throws DirectoryNotFoundException
            // to the caller.
            String[] Files = Directory.GetFileSystemEntries(Src);
            foreach (String Element in Files)
            {
                // Sub directories
                if (Directory.Exists(Element))
                    copyDirectory(Element, Dst + Path.GetFileName(Element));
                // Files in directory
                else
                    File.Copy(Element, Dst + Path.GetFileName(Element), true);
            }
        }

        public static MelneLinProfileConfiguration LoadConfig(MelneLinProfileConfiguration MelneLinProfileConfiguration)
        {
            // The configuration folder is created before reading, so the folder exists after this
            // call even when no file is found.
            if (!Directory.Exists(Shared.ConfigFolderLocation))
            {
                EnsureFolder(Shared.ConfigFolderLocation);
            }

            // No file yields null. The argument is used only for its runtime type, its contents
            // are not merged into the result, and passing null throws NullReferenceException.
            if (File.Exists(Shared.ConfigFileLocation))
            {
                XmlDocument XmlDoc = new XmlDocument();
                // ReadFile returns an empty string when reading fails, which makes LoadXml throw
                // an XmlException that reaches the caller.
                XmlDoc.LoadXml(Shared.ReadFile(Shared.ConfigFileLocation));
                XmlNodeReader XmlNodeReader = new XmlNodeReader(XmlDoc.DocumentElement);
                XmlSerializer xsSerializer = new XmlSerializer(MelneLinProfileConfiguration.GetType());
                return (MelneLinProfileConfiguration)xsSerializer.Deserialize(XmlNodeReader);
            }

            return null;
        }

        public static void SaveConfig(MelneLinProfileConfiguration MelneLinProfileConfiguration)
        {
            
            StringBuilder sb = new StringBuilder();
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            // The configuration is serialized into memory first; WriteStringToFile then creates
            // the folder if needed and overwrites the file, and any write error is swallowed.
            MelneLinProfileConfigurationSerializer.Serialize(sw, MelneLinProfileConfiguration);
            
            XmlDocument XmlDoc = new XmlDocument();
            WriteStringToFile(sb.ToString() , Shared.ConfigFileLocation);
        }

        public static string ReadFile(string file)
        {
            // Returns the whole file as one string, or an empty string when the file is missing or
            // reading fails.
            if (File.Exists(file))
            {
                string ReaderLine = string.Empty;
                using (StreamReader Reader = File.OpenText(file))
                {
                    try
                    {
                        if (File.Exists(file))
                        {
                            ReaderLine = Reader.ReadToEnd();
                            Reader.Close();
                        }
                        return ReaderLine;
                    }
                    catch { }
                    finally
                    {
                        if (Reader != null)
                        {
                            Reader.Close();
                        }
                    }
                }

            }
            return "";
        }

        public static string FileName(string Path, bool ExcludeExtension)
        {
            try
            {
                string[] PathParts = null;
                // A path containing "://" is split on forward slashes, anything else on
                // backslashes, so a local path written with forward slashes comes back whole.
                // "C:\A\b.txt" gives "b.txt".
                if (Path.ToLower().Contains(@"://"))
                {
                    PathParts = Path.Split('/');
                }
                else
                {
                    PathParts = Path.Split('\\');
                }

                //grab the last part of the path for the filename

                string Result = PathParts[PathParts.Length - 1];
                //remove the file extension if it is to be excluded

                if (ExcludeExtension)
                {
                    // With ExcludeExtension, text from the last dot on is dropped: "b.tar.gz"
                    // gives "b.tar". A name with no dot makes Substring throw, and the catch then
                    // returns the whole input path, e.g. "C:\A\readme".
                    int ExtensionStart = Result.LastIndexOf('.');
                    Result = Result.Substring(0, ExtensionStart);
                }

                return Result;
            }
            catch
            {
                //we failed to parse the path so get out and return the path as the name

                return Path;
            }
        }
        public static string GetTemplateFileFromDirectory(string path, bool JustName)
        {
            try
            {
                // The loop overwrites ResultName for every file, so the last file in enumeration
                // order is used. With JustName, "a.b.xml" gives "a"; without it, "\a.b.xml" is
                // returned.
                string ResultName = string.Empty;
                //just grab the first file from this directory

                foreach (string Result in Directory.GetFiles(path))
                {
                    ResultName = FileName(Result, false);
                    if (JustName == true)
                    {
                        if (ResultName.Contains("."))
                            ResultName = ResultName.Split('.')[0];
                    }
                }

                // An empty directory gives its own last path segment; a missing directory throws
                // inside the try and the input path is returned.
                if (ResultName == string.Empty)
                    return FileName(path, false);
                else
                {
                    if (JustName)
                        return ResultName;
                    else
                        return @"\" + ResultName;
                }
            }
            catch
            {
                //not sure what to do at this point but return the original topic name

                return path;
            }
        }
        public static string FilePath(string path)
        {
            try
            {
                // Removes the file name from the trimmed path, so "C:\A\b.txt" gives "C:\A\",
                // keeping the trailing backslash.
                path = path.Trim();

                string Filename = FileName(path, false);

                return path.Replace(Filename, "");
            }
            catch
            {
                //we failed to parse the path so just return the path as the original path
                return path;
            }
        }

        /// <summary>
        /// Send a Command to the current Item
        /// </summary>
        /// <param name="cmd">CommandID</param>
        public static void SendCommand(CommandID cmd, K2Environment K2Environment)
        {
            //if no command then get out
            if (cmd == null)
            {
                return;
            }

            try
            {
                //get a reference to the designer command service so can push commands
                DesignerCommandId cmdID = new DesignerCommandId(cmd.Guid, cmd.ID);
               
                // The command runs only when an environment and an active item exist; it is
                // executed on the active item's host view and QueryCommands is then called on that
                // item. Any exception is ignored.
                if (K2Environment != null && K2Environment.ActiveItem != null)
                {
                    K2Environment.ActiveItem.HostView.ExecuteCommand(cmdID, new ExecuteCommandEventArgs());
                    K2Environment.ActiveItem.QueryCommands();
                }
            }
            catch
            {                
            }
        }
        public static void WriteMemoryStreamToFile(Stream readStream, string TargetPath)
        {
            using (FileStream outStream = new FileStream(TargetPath, FileMode.Create, FileAccess.Write))
            {
                // The buffer is the full stream length and reading starts at the current position;
                // the loop writes until Read returns zero. A zero-length stream produces an empty
                // file, and a stream without Length throws NotSupportedException.
                int length = (int)readStream.Length;
                byte[] buffer = new byte[length];
                int bytesRead = readStream.Read(buffer, 0, length);
                while (bytesRead > 0)
                {
                    outStream.Write(buffer, 0, bytesRead);
                    bytesRead = readStream.Read(buffer, 0, length);
                }

                // Both streams are closed, so the caller's stream cannot be used after this call.
                readStream.Close();
                outStream.Close();
            }
        }
        #region - WebClient -
        private static WebClient InitializeWebClient(CredentialCache credentials, string url)
        {
            if (credentials == null)
                throw new ArgumentNullException(Resource2.String_Enviroment_InitializeWebClientCredentialCache);

            // When HasCredentials reports no entry for the URL, ADCredentials.GetCredentials is
            // called with the same cache and URL before the client is built.
            if (!SourceCode.Workflow.Design.InfoPath.Common.HasCredentials(credentials, url))
            {
                ADCredentials ADCredentials = new ADCredentials();
                ADCredentials.GetCredentials(credentials, url);
            }
              
          // The client uses the supplied cache for authentication and UTF-8 for any string
          // transfers.
          return new WebClient
          {
              Credentials = credentials,
              Encoding = Encoding.UTF8
          };
       }

        public static MemoryStream GetVirtualDirectoryFile(string path, CredentialCache credentials)
        {



            // Null credentials are rejected before any client is created; the exception's
            // parameter name is a resource string.
            if (credentials == null)
                throw new ArgumentNullException(Resource2.String_Enviroment_InitializeWebClientCredentialCache);

            WebClient webClient = null;

            try
            {
               
                webClient = InitializeWebClient(credentials,path);

                using (Stream Stream = webClient.OpenRead(path) )
                {
                    // The whole response is downloaded into a new MemoryStream positioned at its
                    // start, which the caller owns.
                    return new MemoryStream(webClient.DownloadData(path)); 
                }
                   
            }
            catch (Exception ex)
            {
                // Errors whose lower-cased message contains the not-found resource text become
                // FileNotFoundException carrying the full original exception text; all others are
                // rethrown with their stack intact.
                if (ex.Message.ToLower().Contains(Resource2.String_Enviroment_NotFound))
                {
                    throw new FileNotFoundException(ex.ToString());
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                // The client is disposed on every path, including after a successful return.
                if (webClient != null)
                {
                    webClient.Dispose();
                }
            }
        }
        #endregion

        public static void DeleteFile(string path)
        {
            try
            {
                // A missing file is a no-op and any delete error is ignored, so the file may still
                // exist afterwards.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                //I'm going to ignore this error o well :)
            }
        }
        public static string GetDerivedProjectName(string path)
        {
            int i = 1;

            // Counts immediate subfolders whose last segment contains the workflow resource text,
            // ignoring case, and adds one; with two such folders the result is the prefix followed
            // by "3". A missing path throws DirectoryNotFoundException.
            foreach (string Folder in Directory.GetDirectories(path))
            {
                if (Shared.FileName(Folder, false).ToLower().Contains(Resource2.String_Enviroment_K2Workflow.ToLower()))
                {
                    i = i + 1;
                }
            }

            return Resource2.String_Enviroment_K2WorkflowPrj + i.ToString().Trim();
        }

        public static bool CheckForExpression(string expression)
        {
            // Each entry is a regular expression, which is why ?, |, ^, (, ), + and backslash are
            // escaped to match literally.
            string[] YourInvalidChars = { @"\\", ":", "`", "\\?", "<", ">", "\\|", "\"", "#", "{", "}", "%", "&", ",", "!", "@", "\\^", "\\(", "\\)", @"\+", "=", ";" };

            // Returns true at the first listed character found: "a,b" is true because of the
            // comma, while "name_1" is false.
            foreach (string SpecialChar in YourInvalidChars)
            {
                Regex MatchRegEx = new Regex(SpecialChar, RegexOptions.IgnoreCase);
                if (MatchRegEx.Match(expression).Success)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsValidFilePath(string filepath)
        {
            bool valid = false;
            try
            {
                // Only checks that FileInfo accepts the string; the file need not exist. Null
                // raises ArgumentNullException, a kind of ArgumentException, so it returns false.
                FileInfo file = new FileInfo(filepath);
                valid = true;
            }
            catch (ArgumentException) { }
            catch (PathTooLongException) { }
            catch (NotSupportedException) { }

            return valid;
        }
         
            /// <summary>
            /// Expand or return the relative path for management conversion, as we have specific root locations for webforms and reports.
            /// </summary>
            /// <param name="fileName"></param>
            /// <param name="root"></param>
            /// <returns></returns>
            public static String MakeRelativeIfRooted(String fileName, String root)
            {
                // A path that is not rooted by IsPathRooted is returned unchanged.
                if (IsPathRooted(fileName) == false) return fileName;

                String retval = fileName;
                Uri uriUri;

                // Each string is parsed as an absolute URI when possible, otherwise as relative;
                // absolute forms are compared as unescaped URI text and relative forms as given.
                if (!Uri.TryCreate(fileName, UriKind.Absolute, out uriUri))
                {
                    Uri.TryCreate(fileName, UriKind.Relative, out uriUri);
                }
                Uri uriRoot;

                if (!Uri.TryCreate(root, UriKind.Absolute, out uriRoot))
                {
                    Uri.TryCreate(root, UriKind.Relative, out uriRoot);
                }

                String sUriUri = uriUri.IsAbsoluteUri ? uriUri.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped) : uriUri.OriginalString;
                String sUriRoot = uriRoot.IsAbsoluteUri ? uriRoot.GetComponents(UriComponents.AbsoluteUri, UriFormat.SafeUnescaped) : uriRoot.OriginalString;

                // For "C:\Reports\Sales\a.rdl" with root "C:\Reports", both become file URIs whose
                // text starts the same, so the root and the one slash after it are cut, leaving
                // "Sales/a.rdl", then "Sales\a.rdl". Without a match the original name is kept.
                if (sUriUri.StartsWith(sUriRoot, StringComparison.OrdinalIgnoreCase))
                {
                    retval = sUriUri.Substring(sUriRoot.Length + 1);
                }

                retval = retval.Replace(Path.AltDirectorySeparatorChar.ToString(), Path.DirectorySeparatorChar.ToString());

                return retval;
            }

            public static Boolean IsPathRooted(String path)
            {
                if (path != null)
                {
                    Int32 length = path.Length;
                    // True when the path starts with a backslash or forward slash, or its second
                    // character is a colon: "\a", "/a" and "C:x" are rooted, "a\b" and null are
                    // not.
                    if ((length >= 1 && (path[0] == '\\' || path[0] == '/')) || (length >= 2 && path[1] == ':'))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// One field for all callers and all recursion levels; each top-level call resets it
            /// before searching.
            /// </summary>
            static TreeNode _selectednode;

            /// <summary>
            /// Get the project File node from Solution Explorer.
            /// </summary>
            /// <param name="SolutionExplorerNode">Treeview node of solution explorer</param>
            /// <param name="fileguid">MelneLin file guid</param>
            /// <returns></returns>
            public static TreeNode GetSelectedProjectFile(TreeNode SolutionExplorerNode, Guid fileguid)
            {
                try
                {
                    _selectednode = null;
                    // Depth-first search in child order: a child tagged ProjectNodeItem is
                    // compared by ProjectFile.Guid and never searched further, and any other child
                    // is searched recursively. The first match is returned, or null if none.
                    for (int i = 0; i <= SolutionExplorerNode.Nodes.Count - 1; i++)
                    {
                        if (SolutionExplorerNode.Nodes[i].Tag is ProjectNodeItem)
                        {
                            if ((SolutionExplorerNode.Nodes[i].Tag as ProjectNodeItem).ProjectFile.Guid == fileguid)
                            {
                                _selectednode = SolutionExplorerNode.Nodes[i];
                                break;
                            }
                        }
                        else
                        {
                            // The recursive result is stored back in the shared field, so a null
                            // from one subtree clears it before the next sibling is tried.
                            _selectednode = GetSelectedProjectFile(SolutionExplorerNode.Nodes[i], fileguid);
                            if (_selectednode != null)
                                break;
                        }
                    }
                    return _selectednode;
                }
                catch (Exception ex)
                {
                    throw ex; 
                }
            }
             
        /// <summary>
        /// Check User Directory Access Control for Deny / Allow
        /// </summary>
        /// <param name="directorypath">Directory Path</param>
        /// <returns></returns>
        public static AccessControlType GetDirectoryAccessControl(string directorypath)
        {
            AccessControlType AccessControlType = AccessControlType.Deny;
            try
            {
                DirectorySecurity dSecurity = System.IO.Directory.GetAccessControl(directorypath);
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                // Both explicit and inherited rules are read, with identities as security
                // identifiers so they compare with the current user's SID and group SIDs.
                AuthorizationRuleCollection rules = dSecurity.GetAccessRules(true, true,
                    typeof(SecurityIdentifier));

                foreach (FileSystemAccessRule rule in rules)
                {
                    // The first rule naming the user or one of the user's groups decides the
                    // result, whether Allow or Deny, and the rights it covers are not checked.
                    // With no matching rule, or on any error, Deny is returned.
                    if (rule.IdentityReference.Equals(currentUser.User) || (currentUser.Groups != null && currentUser.Groups.Contains(rule.IdentityReference)))
                    {
                        AccessControlType = rule.AccessControlType;
                        break;
                    }
                }
                return AccessControlType;
            }
            catch (Exception ex)
            {
                using (K2ExceptionManager exceptionManager = new K2ExceptionManager())
                {
                    exceptionManager.PublishException(ex);
                }
                return AccessControlType.Deny;
            }
        }
        #endregion

        internal static IEnumerable<System.Runtime.Versioning.FrameworkName> GetInstalledFrameworkVersions()
        {
           var result = SourceCode.ProjectSystem.Project.GetSupportedFrameworks();
           var highestSupportedTargetFramework = System.Configuration.ConfigurationManager.AppSettings["HighestSupportedTargetFramework"];
           // When the HighestSupportedTargetFramework app setting is present, only frameworks at
           // or below that version are kept: "4.5" keeps 4.0 and 4.5 and drops 4.6. Where is
           // deferred, so an unparseable setting throws only when the result is enumerated.
           if (!string.IsNullOrEmpty(highestSupportedTargetFramework))
           {
              result = result.Where(r => r.Version <= new Version(highestSupportedTargetFramework));
           }

            return result;

        }

        internal static string TranslateFrameworkName(System.Runtime.Versioning.FrameworkName frameworkName)
        {
           // Formats as identifier, space, version, such as ".NETFramework 4.5"; the overload
           // below parses this form back.
           return string.Format("{0} {1}", frameworkName.Identifier, frameworkName.Version);
        }

        internal static System.Runtime.Versioning.FrameworkName TranslateFrameworkName(string frameworkName)
        {
           // The text before the first space is the identifier and the text after it the version;
           // further parts are ignored, and input with no space throws IndexOutOfRangeException.
           var nameAndVersion = System.Text.RegularExpressions.Regex.Split(frameworkName, " ");
           var version = new Version(nameAndVersion[1]);
           return new System.Runtime.Versioning.FrameworkName(nameAndVersion[0], version);
        }

        #endregion
    }
}
