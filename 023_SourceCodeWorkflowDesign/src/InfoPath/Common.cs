/*
 * Static helpers for building and saving InfoPath form templates. It exposes fixed names,
 * namespace prefix/URI pairs and version numbers through read-only properties. It works a scratch
 * area under the TEMP folder, writing the assembly's embedded resource files into an
 * IPResourceFiles subfolder the first time it is needed and copying them from there into template
 * folders. It picks unique file, folder and XML field names. It rewrites script lines so they
 * match a template's namespaces, prefixes and data objects. It also builds XmlSchema objects for
 * the data form solution and the runtime web service. The only shared state is that folder on
 * disk: GetIpResourceFilesDirectory fills it when it is empty, so the copy methods need no
 * separate setup call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Configuration;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Design.InfoPath.Resources;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.InfoPath.FormTemplate;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;



namespace SourceCode.Workflow.Design.InfoPath
{
	/// <summary>
	/// Helper class for the SourceCode.Workflow.Design.InfoPath mini-library.
	/// </summary>
	public class Common
	{
		#region Constants

		/// <summary>
		/// Wizard names used to look up wizards; each is exposed unchanged by a matching property
		/// below.
		/// </summary>
		private const string _ipProcessPropertyWizardName = "InfoPath Process Property Wizard";
		private const string _defaultProcessWizardName = "Default Process Wizard";
		private const string _defaultActivityWizardName = "Default Activity Wizard";
		private const string _defaultClientEventWizardName = "Default Client Event Wizard";
		private const string _defaultClientEventItemWizardName = "Client Event Item Property Wizard";
		private const string _defaultClientEventGeneralWizardName = "Event General Property Wizard";
		/// <summary>
		/// File and folder names; the temp and resource folder names are combined into paths by
		/// GetTempDirectory and GetIpResourceFilesDirectory_private.
		/// </summary>
		private const string _configurationManagerFileName = "ConfigurationManager.config";
		private const string _webServiceTimeoutSettingName = "WebServiceTimeout";
		/// <summary>
		/// Name of the folder created directly under the TEMP environment folder; every scratch
		/// folder and the extracted resource files live beneath it.
		/// </summary>
		private const string _tempDirectoryName = "SourceCode.Workflow.Infopath.Temp";
		/// <summary>
		/// Subfolder of the temp folder that receives the embedded resource files written by
		/// WriteIPResourceFilesToDisk.
		/// </summary>
		private const string _ipResourceFilesDirectoryName = "IPResourceFiles";
		/// <summary>
		/// Also one of the embedded resource names written to disk, so this file name must match a
		/// resource in the assembly.
		/// </summary>
		private const string _scriptUpgradeFileName = "ScriptUpgrade.xml";
		/// <summary>
		/// Manifest resource prefix: a dot and a short file name are appended to it to get the full
		/// embedded resource name.
		/// </summary>
		private const string _embeddedResourcePartialName = "SourceCode.Workflow.Design.InfoPath.FormTemplateObject.Resources";
		/// <summary>
		/// Also listed among the embedded resources, so this name must match a manifest resource.
		/// </summary>
		private const string _submitFileName = "Submit.xml";

		/// <summary>
		/// Target namespace of the web service schema built by CreateInfoPathWebServiceSchema. The
		/// script rewrite keys in GetReplaceLineDictionary contain this URI as a separate literal,
		/// so changing it here doesn't change those keys.
		/// </summary>
		private const string _infoPathWebServiceNamespaceUri = "http://www.runtime-services.example/webservices/RuntimeServices";
		private const string _infoPathWebServiceNamespacePrefix = "tns";
		private const string _defaultDataObjectRootElementName = "myFields";
		private const string _defaultFormTemplateLibraryUrl = "K2 BelbeRa InfoPath Form Templates";
		/// <summary>
		/// Both this and the SmartObject relative URL hold the same service path; callers choose
		/// between them by property name only.
		/// </summary>
		private const string _infoPathWebServiceRelativeUrl = @"RuntimeServices/InfoPathService.asmx";
		private const string _infoPathSmartObjectWebServiceRelativeUrl = @"RuntimeServices/InfoPathService.asmx";
		private const string _infoPathSmartObjectWebServiceMethodName = "ExecuteSmartObjectMethod";
		/// <summary>
		/// Version strings that are parsed into System.Version objects by the properties below each
		/// time they are read.
		/// </summary>
		private const string _infoPath2003VersionNumber = "1.0";
		private const string _infoPath2003Sp1VersionNumber = "1.100.0.0";
		private const string _infoPath2007VersionNumber = "2.0.0.0";

		/// <summary>
		/// Default namespace and prefix of the form's own data fields.
		/// </summary>
		private const string _myNamespaceUriDefault = "http://schemas.microsoft.com/office/infopath/2003/myXSD";
		private const string _myNamespacePrefixDefault = "my";

		private const string _SolutionDefinition2006NamespaceUri = "http://schemas.microsoft.com/office/infopath/2006/solutionDefinition/extensions"; //IP2007 SP1

		/// <summary>
		/// Prefix/URI pairs for XML Schema, schema instance, XHTML and the InfoPath 2003 namespace.
		/// Four of them make up GetDefaultSchemaNamespaces.
		/// </summary>
		private const string _xmlSchemaNamespaceUri = "http://www.w3.org/2001/XMLSchema";
		private const string _xmlSchemaNamespacePrefix = "xsd";
		private const string _xmlSchemaInstanceNamespaceUri = "http://www.w3.org/2001/XMLSchema-instance";
		private const string _xmlSchemaInstanceNamespacePrefix = "xsi";
		private const string _xhtmlNamespaceUri = "http://www.w3.org/1999/xhtml";
		private const string _xhtmlNamespacePrefix = "xhtml";
		private const string _infoPath2003NamespaceUri = "http://schemas.microsoft.com/office/infopath/2003";
		private const string _infoPath2003NamespacePrefix = "xd";
		/// <summary>
		/// The data form solution namespace becomes the target namespace of
		/// CreateDataFormSolutionSchema. Its prefix is also the text replaced by dfsNamespacePrefix
		/// in the rewritten script lines.
		/// </summary>
		private const string _dataFormSolutionNamespaceUri = "http://schemas.microsoft.com/office/infopath/2003/dataFormSolution";
		private const string _dataFormSolutionNamespacePrefix = "dfs";

		/// <summary>
		/// WSDL-related prefix/URI pairs that SetWebservicePropertiesNamespaces declares on the web
		/// service schema; the soap12 pair is added only for InfoPath 2007 and later.
		/// </summary>
		private const string _httpNamespaceUri = "http://schemas.xmlsoap.org/wsdl/http/";
		private const string _httpNamespacePrefix = "http";
		private const string _soap12NamespaceUri = "http://schemas.xmlsoap.org/wsdl/soap12/";
		private const string _soap12NamespacePrefix = "soap12";
		private const string _mimeNamespaceUri = "http://schemas.xmlsoap.org/wsdl/mime/";
		private const string _mimeNamespacePrefix = "mime";
		private const string _soapEncodingNamespaceUri = "http://schemas.xmlsoap.org/soap/encoding/";
		private const string _soapEncodingNamespacePrefix = "soapenc";
		private const string _textMatchingNamespaceUri = "http://microsoft.com/wsdl/mime/textMatching/";
		private const string _textMatchingNamespacePrefix = "tm";
		private const string _soapNamespaceUri = "http://schemas.xmlsoap.org/wsdl/soap/";
		private const string _soapNamespacePrefix = "soap";
		private const string _soapenvelopeNamespaceUri = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string _soapenvelopeNamespacePrefix = "soapenv";
		private const string _wsdlNamespaceUri = "http://schemas.xmlsoap.org/wsdl/";
		private const string _wsdlNamespacePrefix = "wsdl";

		/// <summary>
		/// Default schema file name; it is also written out as an embedded resource, so it must
		/// match one.
		/// </summary>
		private const string _mySchemaFileNameDefault = "myschema.xsd";

		#endregion


		#region Constant Properties

		/// <summary>
		/// Read-only pass-throughs of the constants above, so callers can't change the values.
		/// </summary>
		public static string InfoPathProcessPropertyWizardName { get { return _ipProcessPropertyWizardName; } }
		public static string DefaultProcessWizardName { get { return _defaultProcessWizardName; } }
		public static string DefaultActivityWizardName { get { return _defaultActivityWizardName; } }
		public static string DefaultClientEventWizardName { get { return _defaultClientEventWizardName; } }
		public static string DefaultClientEventItemWizardName { get { return _defaultClientEventItemWizardName; } }
		public static string DefaultClientEventGeneralWizardName { get { return _defaultClientEventGeneralWizardName; } }
		public static string ConfigurationManagerFileName { get { return _configurationManagerFileName; } }
		public static string WebServiceTimeoutSettingName { get { return _webServiceTimeoutSettingName; } }
		public static string TempDirectoryName { get { return _tempDirectoryName; } }
		public static string IPResourceFilesDirectoryName { get { return _ipResourceFilesDirectoryName; } }
		public static string ScriptUpgradeFileName { get { return _scriptUpgradeFileName; } }
		public static string SubmitFileName { get { return _submitFileName; } }

		public static string InfoPathWebServiceNamespaceUri { get { return _infoPathWebServiceNamespaceUri; } }
		public static string InfoPathWebServiceNamespacePrefix { get { return _infoPathWebServiceNamespacePrefix; } }
		public static string DefaultDataObjectRootElementName { get { return _defaultDataObjectRootElementName; } }
		public static string DefaultFormTemplateLibraryUrl { get { return _defaultFormTemplateLibraryUrl; } }
		public static string InfoPathWebServiceRelativeUrl { get { return _infoPathWebServiceRelativeUrl; } }
		public static string InfoPathSmartObjectWebServiceRelativeUrl { get { return _infoPathSmartObjectWebServiceRelativeUrl; } }
		public static string InfoPathSmartObjectWebServiceMethodName { get { return _infoPathSmartObjectWebServiceMethodName; } }
		/// <summary>
		/// A new Version is parsed on every read, so each caller gets its own instance; compare
		/// them by value (Version overloads == and CompareTo), not by reference.
		/// </summary>
		public static Version InfoPath2003VersionNumber { get { return new Version(_infoPath2003VersionNumber); } }
		public static Version InfoPath2003Sp1VersionNumber { get { return new Version(_infoPath2003Sp1VersionNumber); } }
		public static Version InfoPath2007VersionNumber { get { return new Version(_infoPath2007VersionNumber); } }

		public static string MyNamespaceUriDefault { get { return _myNamespaceUriDefault; } }
		public static string MyNamespacePrefixDefault { get { return _myNamespacePrefixDefault; } }

		public static string XmlSchemaNamespaceUri { get { return _xmlSchemaNamespaceUri; } }
		public static string XmlSchemaNamespacePrefix { get { return _xmlSchemaNamespacePrefix; } }

		public static string InfoPath2003NamespaceUri { get { return _infoPath2003NamespaceUri; } }
		public static string SolutionDefinition2006NamespaceUri { get { return _SolutionDefinition2006NamespaceUri; } }
		public static string DataFormSolutionNamespaceUri { get { return _dataFormSolutionNamespaceUri; } }
		public static string DataFormSolutionNamespacePrefix { get { return _dataFormSolutionNamespacePrefix; } }
		public static string SoapEnvelopeNamespacePrefix { get { return _soapenvelopeNamespacePrefix; } }
		public static string SoapEnvelopeNamespaceUri { get { return _soapenvelopeNamespaceUri; } }
		public static string XmlSchemaInstanceNamespacePrefix { get { return _xmlSchemaInstanceNamespacePrefix; } }
		public static string XmlSchemaInstanceNamespaceUri { get { return _xmlSchemaInstanceNamespaceUri; } }

		/// <summary>
		/// Builds a new dictionary on each read, so a caller can add or remove entries without
		/// affecting other callers.
		/// </summary>
		public static Dictionary<string, string> DefaultSchemaNamespaces { get { return GetDefaultSchemaNamespaces(); } }
		public static string MySchemaFileNameDefault { get { return _mySchemaFileNameDefault; } }

		#endregion

		#region Static Methods

		/// <summary>
		/// Compiles a schema on its own in a fresh XmlSchemaSet, which fills in the schema's
		/// post-compilation information. No validation handler is attached, so an invalid schema
		/// makes Compile throw. A null schema is ignored.
		/// </summary>
		public static void CompileSchema(System.Xml.Schema.XmlSchema schema)
		{
			if (schema != null)
			{
				System.Xml.Schema.XmlSchemaSet schemaSet = new System.Xml.Schema.XmlSchemaSet();
				schemaSet.Add(schema);
				schemaSet.Compile();
			}
		}
		/// <summary>
		/// Validation callback: an error-level event is rethrown as its exception so validation
		/// stops at the first error, while warnings are ignored.
		/// </summary>
		public static void RaiseXmlValidationErrors(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			if (e.Severity == System.Xml.Schema.XmlSeverityType.Error)
			{
				throw e.Exception;
			}
		}

		/// <summary>
		/// Best-effort delete: with raiseError false, a directory that can't be removed is left
		/// without an error.
		/// </summary>
		public static void DeleteDirectory(DirectoryInfo directory)
		{
			DeleteDirectory(directory, false);
		}
		/// <summary>
		/// Retries a recursive delete up to five times, sleeping 500 ms before each try, including
		/// the first. It stops as soon as the refreshed directory no longer exists, so an
		/// already-missing directory returns at once. Failed tries are swallowed; only the fifth
		/// try, when attempts is 4, throws, and only if raiseError is set. The worst case is about
		/// 2.5 seconds of waiting.
		/// </summary>
		public static void DeleteDirectory(DirectoryInfo directory, bool raiseError)
		{
			int attempts = 0;
			// DirectoryInfo caches Exists, so it is refreshed before the loop condition reads it.
			directory.Refresh();

			while (directory.Exists && attempts < 5)
			{
				// time out
				System.Threading.Thread.Sleep(500);

				try
				{
					directory.Delete(true);
					// Refresh after deleting so the next loop check sees the directory gone and
					// ends the retries.
					directory.Refresh();
				}
				catch
				{
					// With attempts counting 0 to 4, this is true only on the last pass, so
					// earlier failures are always retried.
					if (attempts > 3 & raiseError)
					{
						throw new Exception(String.Format(Resources.Resource.errorCannotDeleteDirectory, Environment.NewLine, directory.FullName, Environment.NewLine));
					}
				}

				attempts += 1;
			}
		}

		/// <summary>
		/// Returns the first file in the directory matching fileName, which is used as a GetFiles
		/// search pattern. If nothing matches, it returns null when canReturnNull is set, otherwise
		/// a FileInfo for the not-yet-existing path in that directory. The flag named
		/// directoryExists actually records whether a matching file was found.
		/// </summary>
		public static FileInfo GetFile(string fileName, DirectoryInfo directory, bool canReturnNull)
		{
			bool directoryExists = false;
			FileInfo file = null;

			directory.Refresh();

			if (directory != null && directory.Exists)
			{
				directoryExists = directory.GetFiles(fileName).Length > 0;
			}

			if (directoryExists)
			{
				file = directory.GetFiles(fileName)[0];
			}
			else if (!canReturnNull)
			{
				file = new FileInfo(Path.Combine(directory.FullName, fileName));
			}

			return file;
		}

		/// <summary>
		/// Strips the character only when it is the last character of the string, and only one copy
		/// of it. For example, "a/b/" with '/' gives "a/b", "a//" gives "a/", and "a/b" is returned
		/// unchanged.
		/// </summary>
		public static string RemoveLastOccurrenceOf(string inputString, char character)
		{
			if (inputString.LastIndexOf(character) == inputString.Length - 1)
			{
				return inputString.Substring(0, inputString.LastIndexOf(character));
			}
			else
			{
				return inputString;
			}
		}

		/// <summary>
		/// Unescapes first and then escapes, so text that is already escaped is not escaped twice
		/// ("%20" stays "%20" instead of becoming "%2520"). The result is then tested as a
		/// well-formed absolute URI.
		/// </summary>
		public static bool IsWebPath(string path)
		{
			return Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(path)), UriKind.Absolute);
		}

		/// <summary>
		/// Returns a file name that doesn't yet exist in the directory. The preferred name is tried
		/// first. After that, General.GetNewName derives a new base name from the preferred name
		/// and the previous try, and the extension is always added back afterwards. At most 1000
		/// names are tried before an exception is thrown.
		/// </summary>
		public static string GetUniqueFileName(string preferredName, DirectoryInfo fileDirectory)
		{
			if (String.IsNullOrEmpty(preferredName))
			{
				throw new ArgumentNullException("preferredName");
			}
			if (fileDirectory == null)
			{
				throw new ArgumentNullException("fileDirectory");
			}

			bool goodName = false;
			int sequenceValue = 0;
			// The base name and extension are split so only the base name changes between tries;
			// for "Form.xsn" the extension ".xsn" is kept on every candidate.
			string tempName = Path.GetFileNameWithoutExtension(preferredName);
			string fileExtension = Path.GetExtension(preferredName);

			while (goodName == false && sequenceValue < 1000) // 1000 is to prevent infinite loops
			{
				if (sequenceValue > 0)
				{
					tempName = General.GetNewName(preferredName, tempName);
				}

				// Refresh so files created since the last check, possibly by other code, are seen.
				fileDirectory.Refresh();

				if (fileDirectory.GetFiles(tempName + fileExtension).Length == 0)
				{
					goodName = true;
				}

				sequenceValue += 1;
			}

			if (goodName == false)
			{
				throw new Exception(String.Format(Resources.Resource.errorCannotGetUniqueFileName, preferredName));
			}

			return tempName + fileExtension;
		}

		/// <summary>
		/// Same scheme as GetUniqueFileName but for subfolders: the whole name is varied, since
		/// there is no extension to keep, and only the parent's direct subdirectories are checked.
		/// </summary>
		public static string GetUniqueFolderName(string preferredName, DirectoryInfo parentDirectory)
		{
			if (String.IsNullOrEmpty(preferredName))
			{
				throw new ArgumentNullException("preferredName");
			}
			if (parentDirectory == null)
			{
				throw new ArgumentNullException("parentDirectory");
			}

			bool goodName = false;
			int sequenceValue = 0;
			string tempName = preferredName;

			while (goodName == false && sequenceValue < 1000) // 1000 is to prevent infinite loops
			{
				if (sequenceValue > 0)
				{
					tempName = General.GetNewName(preferredName, tempName);
				}

				parentDirectory.Refresh();

				if (parentDirectory.GetDirectories(tempName, SearchOption.TopDirectoryOnly).Length == 0)
				{
					goodName = true;
				}

				sequenceValue += 1;
			}

			if (goodName == false)
			{
				throw new Exception(String.Format(Resources.Resource.errorCannotGetUniqueFolderName, preferredName));
			}

			return tempName;
		}

		/// <summary>
		/// Guard for classes that need an initialization call first; it throws with the class name
		/// in the message when isInitialized is false.
		/// </summary>
		public static void RaiseNotInitializedError(bool isInitialized, string className)
		{
			if (!isInitialized)
			{
				throw new Exception(String.Format(Resources.Resource.errorNotInitialized, className, Environment.NewLine));
			}
		}

		/// <summary>
		/// Returns the shared scratch folder under the TEMP environment folder, creating it if it
		/// is missing. With includeUniqueFolder it also creates and returns a new subfolder named
		/// from "FormTemplate" and made unique by GetUniqueFolderName, so every such call yields a
		/// new empty folder. Nothing in this class removes those subfolders.
		/// </summary>
		public static DirectoryInfo GetTempDirectory(bool includeUniqueFolder)
		{
			DirectoryInfo tempDirectory = new DirectoryInfo(Environment.GetEnvironmentVariable("TEMP") + @"\" + TempDirectoryName);
			tempDirectory.Refresh();

			if (!tempDirectory.Exists)
			{
				try
				{
					tempDirectory.Create();
					tempDirectory.Refresh();
				}
				catch
				{
					throw;
				}
			}

			if (!includeUniqueFolder)
			{
				return tempDirectory;
			}

			// The name is chosen just before the folder is created, so the unique-name check and
			// CreateSubdirectory happen one after the other with no other step between them.
			string uniqueFolderName = GetUniqueFolderName("FormTemplate", tempDirectory);
			return tempDirectory.CreateSubdirectory(uniqueFolderName);
		}
		/// <summary>
		/// Forces a fresh copy of the resource files. It deletes whatever is in the folder,
		/// ignoring files that can't be deleted, and then writes every embedded resource again.
		/// Because the writer opens files with FileMode.Create, any leftover file with a resource's
		/// name is replaced.
		/// </summary>
		public static void CreateIpResourceFilesDirectory()
		{
			DirectoryInfo IPResourceFilesDirectory = GetIpResourceFilesDirectory_private();

			if (IPResourceFilesDirectory.GetFiles().Length != 0)
			{
				foreach (FileInfo fileInfo in IPResourceFilesDirectory.GetFiles())
				{
					try { fileInfo.Delete(); }
					catch { }
				}
			}

			IPResourceFilesDirectory.Refresh();
			WriteIPResourceFilesToDisk(IPResourceFilesDirectory);
		}

		/// <summary>
		/// Returns the resource folder, filling it from the embedded resources only when it
		/// contains no files at all. A folder that already holds some files is returned as it is,
		/// even if other resource files are missing.
		/// </summary>
		public static DirectoryInfo GetIpResourceFilesDirectory()
		{
			DirectoryInfo IPResourceFilesDirectory = GetIpResourceFilesDirectory_private();

			if (IPResourceFilesDirectory.GetFiles().Length == 0)
			{
				WriteIPResourceFilesToDisk(IPResourceFilesDirectory);
				IPResourceFilesDirectory.Refresh();
			}

			return IPResourceFilesDirectory;
		}

		/// <summary>
		/// Builds the IPResourceFiles path under the temp folder and creates it if needed.
		/// GetTempDirectory(false) makes sure the parent exists first.
		/// </summary>
		private static DirectoryInfo GetIpResourceFilesDirectory_private()
		{
			DirectoryInfo IPResourceFilesDirectory = new DirectoryInfo(Path.Combine(GetTempDirectory(false).FullName, IPResourceFilesDirectoryName));
			IPResourceFilesDirectory.Refresh();

			if (!IPResourceFilesDirectory.Exists)
			{
				try
				{
					IPResourceFilesDirectory.Create();
					IPResourceFilesDirectory.Refresh();
				}
				catch
				{
					throw;
				}
			}

			IPResourceFilesDirectory.Refresh();

			return IPResourceFilesDirectory;
		}

		/// <summary>
		/// Extracts a fixed list of 21 embedded resources into the given folder, each under its
		/// short name. Every name is prefixed with the manifest prefix to find the resource stream,
		/// which is read into a byte array and written to a new or truncated file. A name with no
		/// matching resource makes GetManifestResourceStream return null, so reading its Length
		/// throws and the remaining files are not written.
		/// </summary>
		private static void WriteIPResourceFilesToDisk(DirectoryInfo IPResourceFiles)
		{
			List<string> embeddedResourceNames = new List<string>();
			embeddedResourceNames.Add("CanISubmit1.xml");
			embeddedResourceNames.Add("CanISubmit2.xsd");
			embeddedResourceNames.Add("CanISubmit3.xsd");
			embeddedResourceNames.Add("grey_repeat.gif");
			embeddedResourceNames.Add("k2_logo.gif");
			embeddedResourceNames.Add("K2Script.js");
			embeddedResourceNames.Add("K2Script.vbs");
			embeddedResourceNames.Add("link_pic.gif");
			embeddedResourceNames.Add(_mySchemaFileNameDefault);
			embeddedResourceNames.Add("script.js");
			embeddedResourceNames.Add(_scriptUpgradeFileName);
			embeddedResourceNames.Add("spacer.gif");
			embeddedResourceNames.Add(_submitFileName);
			embeddedResourceNames.Add("taskpane.css");
			embeddedResourceNames.Add("taskpane.htm");
			embeddedResourceNames.Add("taskpane_new.htm");
			embeddedResourceNames.Add("top_repeat.gif");
			embeddedResourceNames.Add("watermark.gif");
			embeddedResourceNames.Add("WhoAmI1.xml");
			embeddedResourceNames.Add("WhoAmI2.xsd");
			embeddedResourceNames.Add("WhoAmI3.xsd");

			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Stream myStream = null;
			FileStream FS = null;

			string embeddedResourceName = "";

			foreach (string _embeddedResourceName in embeddedResourceNames)
			{
				try
				{
					// For example, "spacer.gif" becomes
					// "SourceCode.Workflow.Design.InfoPath.FormTemplateObject.Resources.spacer.gif".
					embeddedResourceName = _embeddedResourcePartialName + "." + _embeddedResourceName;

					myStream = myAssembly.GetManifestResourceStream(embeddedResourceName);
					byte[] myBytes = new byte[myStream.Length];
					myStream.Read(myBytes, 0, (int)myStream.Length);
					FS = new FileStream(Path.Combine(IPResourceFiles.FullName, _embeddedResourceName), FileMode.Create, FileAccess.ReadWrite);
					FS.Write(myBytes, 0, myBytes.Length);
				}
				catch
				{
					throw;
				}
				finally
				{
					// Both streams are closed after every file, whether or not the write
					// succeeded, so no handle stays open across loop passes.
					if (myStream != null)
					{
						myStream.Close();
					}
					if (FS != null)
					{
						FS.Close();
					}
				}
			}
		}

		/// <summary>
		/// Copies the resource file with the same short name as the target into the target's
		/// folder, which must already exist. When alwaysCopyNew is false, copyNewIfExists picks the
		/// case: true copies over an existing file only, and false copies only when the target is
		/// missing. Throws FileNotFoundException when no resource of that name exists. Returns the
		/// refreshed target folder.
		/// </summary>
		public static DirectoryInfo CopyFileFromIPResourceFiles(FileInfo file, bool alwaysCopyNew, bool copyNewIfExists)
		{
			DirectoryInfo newFileDirectory = file.Directory;
			newFileDirectory.Refresh();
			if (!newFileDirectory.Exists)
			{
				throw new DirectoryNotFoundException();
			}

			// Getting the folder through this method writes the resource files first if the folder
			// is empty.
			DirectoryInfo newFileSourceDirectory = GetIpResourceFilesDirectory();

			file.Refresh();
			// Truth table without alwaysCopyNew: exists and copyNewIfExists copies; missing and
			// not copyNewIfExists copies; the other two combinations leave the target alone.
			if (alwaysCopyNew || (file.Exists && copyNewIfExists || !file.Exists && !copyNewIfExists))
			{
				if (newFileSourceDirectory.GetFiles(file.Name).Length == 0)
				{
					throw new FileNotFoundException();
				}

				newFileSourceDirectory.GetFiles(file.Name)[0].CopyTo(file.FullName, true);
			}

			newFileDirectory.Refresh();
			return newFileDirectory;
		}

		/// <summary>
		/// Copies a named resource to any target file name, always overwriting, for cases where the
		/// target name differs from the resource name. It needs the same existing target folder as
		/// the other overload.
		/// </summary>
		public static DirectoryInfo CopyFileFromIPResourceFiles(FileInfo newFile, string ipResourceFileName)
		{
			DirectoryInfo newFileDirectory = newFile.Directory;
			newFileDirectory.Refresh();
			if (!newFileDirectory.Exists)
			{
				throw new DirectoryNotFoundException();
			}

			DirectoryInfo newFileSourceDirectory = GetIpResourceFilesDirectory();

			newFile.Refresh();
			if (newFileSourceDirectory.GetFiles(ipResourceFileName).Length == 0)
			{
				throw new FileNotFoundException();
			}

			newFileSourceDirectory.GetFiles(ipResourceFileName)[0].CopyTo(newFile.FullName, true);

			newFileDirectory.Refresh();
			return newFileDirectory;
		}

		/// <summary>
		/// Returns preferredName if no XML field in the process uses it, otherwise the first free
		/// name made by adding a counter. For "Amount" it tries "Amount", "Amount1", "Amount2" and
		/// so on up to "Amount999", then throws. The process and the name are both required.
		/// </summary>
		public static string GetUniqueXmlFieldName(Process process, string preferredName)
		{
			if (process == null)
			{
				throw new ArgumentNullException("process");
			}
			if (String.IsNullOrEmpty(preferredName))
			{
				throw new ArgumentNullException("preferredName");
			}

			bool goodName = false;
			int sequenceValue = 0;

			string tempName = preferredName;

			while (goodName == false && sequenceValue < 1000) // 1000 is to prevent infinite loops
			{
				if (sequenceValue > 0)
				{
					tempName = preferredName + sequenceValue.ToString();
				}

				goodName = !XmlFieldNameExists(process, tempName);

				sequenceValue += 1;
			}

			if (goodName == false)
			{
				// The message is the resource text with the preferred name appended directly, not
				// passed through String.Format.
				throw new Exception(Resources.Resource.errorCannotGetUniqueXmlFieldName + preferredName);
			}

			return tempName;
		}

		/// <summary>
		/// True when the name is used by a process-level XML field or by an XML field of any
		/// activity. Null or empty input counts as not present. The activity loop stops at the
		/// first activity that has the name.
		/// </summary>
		private static bool XmlFieldNameExists(Process process, string name)
		{
			if (process == null || string.IsNullOrEmpty(name))
			{
				return false;
			}

			bool returnValue = false;

			// Look in Event XmlFields
			returnValue = process.XmlFields.Contains(name);

			if (returnValue)
			{
				return true;
			}
			else
			{
				// Look in Activity XmlFields
				foreach (Activity activity in process.Activities)
				{
					returnValue = activity.XmlFields.Contains(name);

					if (returnValue)
					{
						break;
					}
				}

				if (returnValue)
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Returns the project folder whose name comes from the resource string, or null when the
		/// project has no such folder; a null project throws.
		/// </summary>
		public static IProjectFolder GetFormTemplatesProjectFolder(IProject project)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (project.Folders.Contains(Resources.Resource._projectFolderName))
			{
				return project.Folders[Resources.Resource._projectFolderName];
			}
			else
			{
				return null;
			}
		}

		#endregion

		#region Static Methods (for Schema)
		/// <summary>
		/// Four prefix-to-URI pairs (xsd, xsi, xhtml, xd) in a new dictionary on each call.
		/// </summary>
		private static Dictionary<string, string> GetDefaultSchemaNamespaces()
		{
			return new Dictionary<string, string>() 
			{ 
				{ _xmlSchemaNamespacePrefix, _xmlSchemaNamespaceUri }, 
				{ _xmlSchemaInstanceNamespacePrefix, _xmlSchemaInstanceNamespaceUri },
				{ _xhtmlNamespacePrefix, _xhtmlNamespaceUri },
				{ _infoPath2003NamespacePrefix, _infoPath2003NamespaceUri },
			};
		}

		/// <summary>
		/// Returns the WSDL-related prefix-to-URI pairs. Seven are always present and soap12 is
		/// added as an eighth only when isPreInfoPath2007 is false. The method only builds a new
		/// dictionary; it sets nothing.
		/// </summary>
		public static Dictionary<string, string> SetWebservicePropertiesNamespaces(bool isPreInfoPath2007)
		{
			Dictionary<string, string> namespaces = new Dictionary<string, string>();

			namespaces.Add(_httpNamespacePrefix, _httpNamespaceUri);
			namespaces.Add(_mimeNamespacePrefix, _mimeNamespaceUri);
			namespaces.Add(_soapEncodingNamespacePrefix, _soapEncodingNamespaceUri);
			namespaces.Add(_textMatchingNamespacePrefix, _textMatchingNamespaceUri);
			namespaces.Add(_soapNamespacePrefix, _soapNamespaceUri);
			namespaces.Add(_soapenvelopeNamespacePrefix, _soapenvelopeNamespaceUri);
			namespaces.Add(_wsdlNamespacePrefix, _wsdlNamespaceUri);

			// Soap 1.2 is only exists for IP2007, IP2010, IptURLView2007     - not for IP2003, and IP2003SP1
			if (!isPreInfoPath2007)
			{
				namespaces.Add(_soap12NamespacePrefix, _soap12NamespaceUri);
			}

			return namespaces;
		}

		#endregion

		#region Miscellaneous Static Methods

		public static Version IncrementVersion(Version currentVersion)
		{
			if (currentVersion == (Version)null)
			{
				return new Version(0, 0, 0, 0);
			}
			else
			{
				return new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build, currentVersion.Revision + 1);
			}
		}

		/// <summary>
		/// Serializes the schema into memory. Capacity is cut to Length first, so GetBuffer returns
		/// an array holding exactly the written bytes, with no unused space at the end. The array
		/// stays valid after the stream is disposed.
		/// </summary>
		public static byte[] GetBytes(System.Xml.Schema.XmlSchema schema)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				schema.Write(stream);
				stream.Capacity = (int)stream.Length;

				return stream.GetBuffer();
			}
		}

		/// <summary>
		/// Encoding.GetBytes never adds a byte order mark, so the result is plain UTF-8 bytes of
		/// the string.
		/// </summary>
		public static byte[] GetBytes(string nodeXml)
		{
			return Encoding.UTF8.GetBytes(nodeXml.ToCharArray());
		}

		/// <summary>
		/// Swaps the name part of a form URN, which is the colon-separated segment right after the
		/// exact, case-sensitive segment "infopath". Spaces in newName become hyphens. For example,
		/// "urn:a:infopath:Expense:b" with "Travel Claim" gives "urn:a:infopath:Travel-Claim:b".
		/// Replace changes every occurrence of the old name anywhere in the URN, not just that
		/// segment.
		/// </summary>
		public static string GetNewUrn(string urn, string newName)
		{
			if (string.IsNullOrEmpty(urn))
			{
				throw new ArgumentNullException("urn");
			}
			if (string.IsNullOrEmpty(newName))
			{
				throw new ArgumentNullException("newName");
			}

			string[] urnArray = urn.Split(':');
			string name = string.Empty;

			//find the element which is after "infopath"
			for (int i = 0; i < urnArray.Length; i++)
			{
				if (string.Compare(urnArray.GetValue(i).ToString(), "infopath") == 0)
				{
					// Requires a segment after "infopath"; if "infopath" is the last segment, the
					// i + 1 lookup throws.
					name = urnArray.GetValue(i + 1).ToString();
					break;
				}
			}

			// If no "infopath" segment was found, name is still empty here, and string.Replace
			// throws ArgumentException for an empty old value.
			newName = newName.Replace(' ', '-');
			return urn.Replace(name, newName); ;
		}

		/// <summary>
		/// Reads the InfoPath executable path from the default value of its App Paths key under
		/// HKEY_LOCAL_MACHINE. It tries the native Software key first and then the Wow6432Node key.
		/// The version argument is only checked against -1 and plays no part in the lookup. Throws
		/// when neither key exists.
		/// </summary>
		public static string GetInfoPathExePath(ProductVersions version)
		{
			if (version == (ProductVersions)(-1))
			{
				throw new ArgumentNullException("version");
			}

			string regExePath = @"Microsoft\Windows\CurrentVersion\App Paths\InfoPath.exe";

			string software = @"Software\";
			string wow = @"Wow6432Node\";

			RegistryKey rk = Registry.LocalMachine;
			// search for registry keys
			RegistryKey regSubKey = rk.OpenSubKey(string.Format("{0}{1}", software, regExePath)) ?? rk.OpenSubKey(string.Format("{0}{1}{2}", software, wow, regExePath));

			if (regSubKey == null)
			{
				throw new Exception(Resources.Resource.errorIPNotInstalled);
			}

			return regSubKey.GetValue("").ToString();
		}

		#endregion

		#region Methods

		#region Save Methods

		/// <summary>
		/// Overload for scripts without the CanISubmit data connection. The empty strings it passes
		/// make GetReplaceLineDictionary leave out the CanISubmit and dfs/web service replacements.
		/// </summary>
		public static StringBuilder ChangeScriptLines(StreamReader scriptStream, string xDocumentObjectName, string k2NamespacePrefix, string defaultViewName, XmlNode templateRootNode, XmlNamespaceManager templateNamespaces, K2FieldList k2Fields)
		{
			ValidateChangeScriptLineArguments(scriptStream, xDocumentObjectName, k2NamespacePrefix, defaultViewName, templateRootNode, templateNamespaces, k2Fields);

			return ChangeScriptLines_Private(scriptStream, xDocumentObjectName, k2NamespacePrefix, defaultViewName, string.Empty, string.Empty, string.Empty, templateRootNode, templateNamespaces, k2Fields);
		}

		/// <summary>
		/// Full overload: the second validator also requires the CanISubmit data object name and
		/// the dfs prefix. ipWsNamespacePrefix is not checked, but if it is empty the dfs/web
		/// service line replacements are left out.
		/// </summary>
		public static StringBuilder ChangeScriptLines(StreamReader scriptStream, string xDocumentObjectName, string k2NamespacePrefix, string defaultViewName, string canISubmitDataObjectName, string dfsNamespacePrefix, string ipWsNamespacePrefix, XmlNode templateRootNode, XmlNamespaceManager templateNamespaces, K2FieldList k2Fields)
		{
			ValidateChangeScriptLineArguments(scriptStream, xDocumentObjectName, k2NamespacePrefix, defaultViewName, templateRootNode, templateNamespaces, k2Fields);
			ValidateChangeScriptLineArguments(canISubmitDataObjectName, dfsNamespacePrefix, ipWsNamespacePrefix);

			return ChangeScriptLines_Private(scriptStream, xDocumentObjectName, k2NamespacePrefix, defaultViewName, canISubmitDataObjectName, dfsNamespacePrefix, ipWsNamespacePrefix, templateRootNode, templateNamespaces, k2Fields);
		}

		/// <summary>
		/// Rewrites a script line by line. The replacement table and prefix list are built once and
		/// then applied to each non-empty line; empty lines pass through as they are. Every line is
		/// written back with AppendLine, so line endings become Environment.NewLine and the result
		/// always ends with one. The reader is left open for the caller, for example CloseStreams.
		/// </summary>
		private static StringBuilder ChangeScriptLines_Private(StreamReader scriptStream, string xDocumentObjectName, string k2NamespacePrefix, string defaultViewName, string canISubmitDataObjectName, string dfsNamespacePrefix, string ipWsNamespacePrefix, XmlNode templateRootNode, XmlNamespaceManager templateNamespaces, K2FieldList k2Fields)
		{
			StringBuilder scriptContent = new StringBuilder();
			string lineContent = string.Empty;
			Dictionary<string, string> replaceLines = GetReplaceLineDictionary(xDocumentObjectName, k2NamespacePrefix, defaultViewName, canISubmitDataObjectName, dfsNamespacePrefix, ipWsNamespacePrefix, templateRootNode, templateNamespaces);
			List<string> myPrefixes = GetReplaceMyPrefixList(k2Fields);

			while (!scriptStream.EndOfStream)
			{
				lineContent = scriptStream.ReadLine();

				if (lineContent.Length > 0)
				{
					lineContent = ChangeScriptLine(lineContent, k2NamespacePrefix, replaceLines, myPrefixes);
				}

				scriptContent.AppendLine(lineContent);
			}

			return scriptContent;
		}

		/// <summary>
		/// Checks the arguments shared by both overloads. Empty strings and empty collections are
		/// reported with ArgumentNullException too. The root node needs a namespace URI because
		/// that URI is inserted literally into the rewritten XPath lines.
		/// </summary>
		private static void ValidateChangeScriptLineArguments(StreamReader scriptStream, string xDocumentObjectName, string k2NamespacePrefix, string defaultViewName, XmlNode templateRootNode, XmlNamespaceManager templateNamespaces, K2FieldList k2Fields)
		{
			// verify parameters
			if (scriptStream == null)
			{
				throw new ArgumentNullException("scriptStream");
			}
			if (string.IsNullOrEmpty(xDocumentObjectName))
			{
				throw new ArgumentNullException("xDocumentObjectName");
			}
			if (string.IsNullOrEmpty(k2NamespacePrefix))
			{
				throw new ArgumentNullException("k2NamespacePrefix");
			}
			if (string.IsNullOrEmpty(defaultViewName))
			{
				throw new ArgumentNullException("defaultViewName");
			}
			if (templateRootNode == null)
			{
				throw new ArgumentNullException("templateRootNode");
			}
			if ((templateRootNode != null) && (string.IsNullOrEmpty(templateRootNode.NamespaceURI)))
			{
				throw new ArgumentNullException("templateRootNode.NamespaceUri");
			}
			if (templateNamespaces == null)
			{
				throw new ArgumentNullException("templateNamespaces");
			}
			if ((templateNamespaces != null) && (templateNamespaces.GetNamespacesInScope(XmlNamespaceScope.All).Count < 1))
			{
				throw new ArgumentNullException("templateNamespaces.GetNamespacesInScope(XmlNamespaceScope.All).Count");
			}
			if (k2Fields == null)
			{
				throw new ArgumentNullException("k2Fields");
			}
			if ((k2Fields != null) && (k2Fields.Count < 1))
			{
				throw new ArgumentNullException("k2Fields.Count");
			}
		}

		/// <summary>
		/// Validates the CanISubmit-related names for the full overload.
		/// </summary>
		private static void ValidateChangeScriptLineArguments(string canISubmitDataObjectName, string dfsNamespacePrefix, string ipWsNamespacePrefix)
		{
			if (string.IsNullOrEmpty(canISubmitDataObjectName))
			{
				throw new ArgumentNullException("canISubmitDataObjectName");
			}
			if (string.IsNullOrEmpty(dfsNamespacePrefix))
			{
				throw new ArgumentNullException("dfsNamespacePrefix");
			}
		}

		/// <summary>
		/// First, every line-replacement key found in the line swaps the whole line for its
		/// replacement, keeping the original leading tabs; later keys are tested against the
		/// already replaced text. Then each prefix entry found in the line rewrites the namespace
		/// prefix around it. Replace changes every occurrence of the found text in the line, not
		/// just the first one.
		/// </summary>
		private static string ChangeScriptLine(string lineContent, string k2NamespacePrefix, Dictionary<string, string> replaceLines, List<string> replaceMyPrefix)
		{
			foreach (string key in replaceLines.Keys)
			{
				if (lineContent.Contains(key))
				{
					lineContent = GetPrecedingTabs(lineContent) + replaceLines[key];
				}
			}
			foreach (string prefix in replaceMyPrefix)
			{
				// verify that this value has not already been replaced
				if (lineContent.Contains(prefix))
				{
					string lookForValue = string.Empty;

					if (prefix.IndexOf(':') == 0)
					{
						// if prefix starts with ':', then myPrefix is at the start of the namespace declaration
						// we expect to replace the prefix declaration, so that "k2" is used as the prefix
						int prefixIndex = lineContent.IndexOf(prefix);

						// Walks back to the nearest double quote before the match, so lookForValue
						// runs from just after that quote through the colon. For "my:Amount"
						// matched by ":Amount" it is "my:", which is replaced by the k2 prefix
						// plus ":".
						int startIndex = lineContent.Substring(0, prefixIndex).LastIndexOf('"') + 1;
						lookForValue = lineContent.Substring(startIndex, prefixIndex - (startIndex - 1));

						lineContent = lineContent.Replace(lookForValue, k2NamespacePrefix + ":");
					}
					else
					{
						// if prefix ends with ':', then myPrefix is at the end of the namespace prefix declaration
						// we expect to replace the namespace uri, so that it points to the k2fieldnames location
						int valueIndex = lineContent.IndexOf(prefix) + prefix.Length;

						// Example: in ...=="xmlns:my") the rest after the match is my"), its last
						// quote is at offset 2, so lookForValue is ":my". With prefix abc the line
						// becomes =="xmlns:abc").
						int endIndex = lineContent.Substring(valueIndex).LastIndexOf('"');
						lookForValue = lineContent.Substring(valueIndex - 1, endIndex + 1);

						// the replace value also includes the namespace uri of the k2Fieldnames.xsd location
						lineContent = lineContent.Replace(lookForValue, ":" + k2NamespacePrefix);
					}
				}
			}

			return lineContent;
		}

		/// <summary>
		/// Builds the table that maps a script fragment to the complete replacement line. The
		/// SelectionNamespaces call is rebuilt from the template's namespaces. K2_ROOT becomes "/"
		/// + root prefix:local name + "/" + k2 prefix:K2NodeName. In the two _K2 lookups, the
		/// namespace of the _K2 element is fixed to the root's literal namespace URI. K2_PLAN_VIEW
		/// gets the default view name. Data object names and prefixes are swapped only when those
		/// arguments are given.
		/// </summary>
		private static Dictionary<string, string> GetReplaceLineDictionary(string xDocumentObjectName, string k2NamespacePrefix, string defaultViewName, string canISubmitDataObjectName, string dfsNamespacePrefix, string ipWsNamespacePrefix, XmlNode templateRootNode, XmlNamespaceManager templateNamespaces)
		{
			string key = string.Empty;
			string replacementValue = string.Empty;
			Dictionary<string, string> _replaceLineDictionary = new Dictionary<string, string>();

			key = xDocumentObjectName + ".DOM.setProperty(\"SelectionNamespaces\"";
			string selectionNamespaces = GetSelectionNamespacesList(templateNamespaces);
			replacementValue = xDocumentObjectName + ".DOM.setProperty(\"SelectionNamespaces\", '" + selectionNamespaces + "');";
			_replaceLineDictionary.Add(key, replacementValue);

			// the K2_ROOT variable holds the path from the template root node to the K2 node
			key = "var K2_ROOT";
			replacementValue = "var K2_ROOT = \"" + "/" + templateRootNode.Prefix + ":" + templateRootNode.LocalName + "/" + k2NamespacePrefix + ":" + InfoPathHelper.K2NodeName + "\";";
			_replaceLineDictionary.Add(key, replacementValue);

			key = "oNode = XDocument.DOM.documentElement.selectSingleNode(\"./*[local-name()='_K2' and namespace-uri()=\" + K2NameSpace + \"]/*[local-name()='\" + nodeName + \"' and namespace-uri()=\" + K2NameSpace + \"]\")";
			// The replacement begins with a literal tab, which comes after the leading tabs copied
			// from the original line, so these lines gain one extra level of indent.
			replacementValue = "	oNode = XDocument.DOM.documentElement.selectSingleNode(\"./*[local-name()='_K2' and namespace-uri()='" + templateRootNode.NamespaceURI + "']/*[local-name()='\" + nodeName + \"' and namespace-uri()=\" + K2NameSpace + \"]\");";
			_replaceLineDictionary.Add(key, replacementValue);

			key = "oNodeToUpdate = XDocument.DOM.documentElement.selectSingleNode(\"./*[local-name()='_K2' and namespace-uri()=\" + K2NameSpace + \"]/*[local-name()='\" + nodeName + \"' and namespace-uri()=\" + K2NameSpace + \"]\")";
			replacementValue = "	oNodeToUpdate = XDocument.DOM.documentElement.selectSingleNode(\"./*[local-name()='_K2' and namespace-uri()='" + templateRootNode.NamespaceURI + "']/*[local-name()='\" + nodeName + \"' and namespace-uri()=\" + K2NameSpace + \"]\");";
			_replaceLineDictionary.Add(key, replacementValue);

			key = "var K2_PLAN_VIEW";
			replacementValue = "var K2_PLAN_VIEW = \"" + defaultViewName + "\";";
			_replaceLineDictionary.Add(key, replacementValue);

			if (!string.IsNullOrEmpty(canISubmitDataObjectName))
			{
				key = "var xmlDoc = gobjXDocument.GetDOM(\"CanISubmit\");";
				// The key and its value differ only in the data object name, so "CanISubmit" in
				// the script becomes canISubmitDataObjectName.
				replacementValue = key.Replace("CanISubmit", canISubmitDataObjectName);
				_replaceLineDictionary.Add(key, replacementValue);

				key = "gobjXDocument.DataObjects(\"CanISubmit\").Query();";
				replacementValue = key.Replace("CanISubmit", canISubmitDataObjectName);
				_replaceLineDictionary.Add(key, replacementValue);
			}

			if (!string.IsNullOrEmpty(dfsNamespacePrefix) && !string.IsNullOrEmpty(ipWsNamespacePrefix))
			{
				key = "xmlDoc.setProperty(\"SelectionNamespaces\", 'xmlns:s0=\"http://www.runtime-services.example/webservices/RuntimeServices\" ' + " +
					"'xmlns:dfs=\"http://schemas.microsoft.com/office/infopath/2003/dataFormSolution\"' );";
				// "s0" is replaced before "dfs", so if the web service prefix contains "dfs" that
				// text is changed by the second replace as well.
				replacementValue = key.Replace("s0", ipWsNamespacePrefix);
				replacementValue = replacementValue.Replace(_dataFormSolutionNamespacePrefix, dfsNamespacePrefix);
				_replaceLineDictionary.Add(key, replacementValue);

				key = "myNode = xmlDoc.selectSingleNode(\"/dfs:myFields/dfs:queryFields/s0:CanISubmit/s0:workflowConnectionString\");";
				replacementValue = key.Replace("s0", ipWsNamespacePrefix);
				replacementValue = replacementValue.Replace(_dataFormSolutionNamespacePrefix, dfsNamespacePrefix);
				_replaceLineDictionary.Add(key, replacementValue);

				key = "myNode = xmlDoc.selectSingleNode(\"/dfs:myFields/dfs:queryFields/s0:CanISubmit/s0:worklistItemSerialNumber\");";
				replacementValue = key.Replace("s0", ipWsNamespacePrefix);
				replacementValue = replacementValue.Replace(_dataFormSolutionNamespacePrefix, dfsNamespacePrefix);
				_replaceLineDictionary.Add(key, replacementValue);

				key = "myNode = xmlDoc.selectSingleNode(\"/dfs:myFields/dfs:dataFields/s0:CanISubmitResponse/s0:CanISubmitResult\");";
				replacementValue = key.Replace("s0", ipWsNamespacePrefix);
				replacementValue = replacementValue.Replace(_dataFormSolutionNamespacePrefix, dfsNamespacePrefix);
				_replaceLineDictionary.Add(key, replacementValue);
			}

			return _replaceLineDictionary;
		}

		/// <summary>
		/// One entry per k2Fields key with a ':' in front, which the first branch of
		/// ChangeScriptLine handles. The last entry ends with "xmlns:" and is handled by the second
		/// branch, which rewrites the prefix in the script's namespace comparison line.
		/// </summary>
		private static List<string> GetReplaceMyPrefixList(K2FieldList k2Fields)
		{
			List<string> replacePrefixList = new List<string>();

			foreach (string k2XPath in k2Fields.Keys)
			{
				string prefix = k2XPath.Insert(0, ":");
				replacePrefixList.Add(prefix);
			}

			replacePrefixList.Add("if(NameSpaceCol2[0].toLowerCase()==\"xmlns:");

			return replacePrefixList;
		}

		/// <summary>
		/// Joins the in-scope namespaces into a space-separated list such as xmlns:my="uri1"
		/// xmlns:xsd="uri2", with the trailing space trimmed. The "xml" prefix is left out. The
		/// order follows the dictionary's enumeration. Throws if the manager's result is not a
		/// Dictionary or is empty.
		/// </summary>
		private static string GetSelectionNamespacesList(XmlNamespaceManager templateNamespaces)
		{
			string selectionNamespaces = string.Empty;

			Dictionary<string, string> namespaces = templateNamespaces.GetNamespacesInScope(XmlNamespaceScope.All) as Dictionary<string, string>;
			if (namespaces == null)
			{
				throw new ArgumentNullException("templateNamespaces");
			}
			if ((namespaces != null) && (namespaces.Count < 1))
			{
				throw new Exception("templateNamespaces contains no namespaces.");
			}

			foreach (string key in namespaces.Keys)
			{
				// do not included the XML default namespace
				if (key.CompareTo("xml") != 0)
				{
					selectionNamespaces = selectionNamespaces + "xmlns:" + key + "=\"" + namespaces[key] + "\" ";
				}
			}

			selectionNamespaces = selectionNamespaces.TrimEnd(' ');

			return selectionNamespaces;
		}

		/// <summary>
		/// Returns only the run of tab characters at the start of the line. "\t\tvar x" gives
		/// "\t\t", and a line starting with a space gives "" even if tabs come later.
		/// </summary>
		private static string GetPrecedingTabs(string lineContent)
		{
			string precedingTabs = string.Empty;
			string tempString = lineContent;

			for (int i = 0; i < tempString.Length; i++)
			{
				if (tempString[i].CompareTo('\t') != 0)
				{
					break;
				}
				precedingTabs = precedingTabs + tempString[i];
			}

			return precedingTabs;
		}

		/// <summary>
		/// Closes whichever of the two streams is not null, reader first.
		/// </summary>
		public static void CloseStreams(StreamReader reader, StreamWriter writer)
		{
			if (reader != null)
			{
				reader.Close();
			}
			if (writer != null)
			{
				writer.Close();
			}
		}

		#endregion

		#region WebService Schema Methods

		/// <summary>
		/// Builds a data form solution schema with the dfs namespace as its target. It imports the
		/// web service schema from schemaLocation. Its root element holds queryFields and then
		/// dataFields, each with one reference to a web service element, followed by optional
		/// foreign elements and attributes. All six arguments are required. The references resolve
		/// only when the imported schema defines queryFieldName and dataFieldName, which compiling
		/// the schema, for example with CompileSchema, will check.
		/// </summary>
		public static System.Xml.Schema.XmlSchema CreateDataFormSolutionSchema(string webServiceNamespacePrefix, string webServiceNamespaceUri, string schemaLocation, string rootElementName, string queryFieldName, string dataFieldName)
		{
			if (string.IsNullOrEmpty(webServiceNamespacePrefix))
			{
				throw new ArgumentNullException("webServiceNamespacePrefix");
			}
			if (string.IsNullOrEmpty(webServiceNamespaceUri))
			{
				throw new ArgumentNullException("webServiceNamespaceUri");
			}
			if (string.IsNullOrEmpty(schemaLocation))
			{
				throw new ArgumentNullException("schemaLocation");
			}
			if (string.IsNullOrEmpty(rootElementName))
			{
				throw new ArgumentNullException("rootElementName");
			}
			if (string.IsNullOrEmpty(queryFieldName))
			{
				throw new ArgumentNullException("queryFieldName");
			}
			if (string.IsNullOrEmpty(dataFieldName))
			{
				throw new ArgumentNullException("dataFieldName");
			}

			System.Xml.Schema.XmlSchema schema = new System.Xml.Schema.XmlSchema();

			schema.ElementFormDefault = System.Xml.Schema.XmlSchemaForm.Qualified;
			schema.TargetNamespace = DataFormSolutionNamespaceUri;
			schema.Namespaces.Add(DataFormSolutionNamespacePrefix, DataFormSolutionNamespaceUri);
			// Declaring the web service prefix lets the serialized refs use it, for example
			// tns:CanISubmit.
			schema.Namespaces.Add(webServiceNamespacePrefix, webServiceNamespaceUri);

			System.Xml.Schema.XmlSchemaImport schemaImport = new System.Xml.Schema.XmlSchemaImport();
			schemaImport.Namespace = webServiceNamespaceUri;
			schemaImport.SchemaLocation = schemaLocation;
			schema.Includes.Add(schemaImport);

			System.Xml.Schema.XmlSchemaElement _root = new System.Xml.Schema.XmlSchemaElement();
			_root.Name = rootElementName;

			System.Xml.Schema.XmlSchemaComplexType _root_ct = new System.Xml.Schema.XmlSchemaComplexType();
			_root.SchemaType = _root_ct;

			System.Xml.Schema.XmlSchemaSequence _root_sequence = new System.Xml.Schema.XmlSchemaSequence();
			_root_ct.Particle = _root_sequence;

			schema.Items.Add(_root);

			// queryFields
			System.Xml.Schema.XmlSchemaComplexType queryFields_ct = null;
			System.Xml.Schema.XmlSchemaSequence queryFields_sequence = null;

			queryFields_ct = new System.Xml.Schema.XmlSchemaComplexType();
			queryFields_sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement queryFields = new System.Xml.Schema.XmlSchemaElement();
			queryFields.Name = "queryFields";
			queryFields.SchemaType = queryFields_ct;
			queryFields_ct.Particle = queryFields_sequence;

			_root_sequence.Items.Add(queryFields);

			// queryFields child element(s) passed in
			System.Xml.Schema.XmlSchemaElement queryField = new System.Xml.Schema.XmlSchemaElement();
			// A ref, not a local element, so the query element keeps the web service namespace
			// inside the dfs-qualified queryFields.
			queryField.RefName = new System.Xml.XmlQualifiedName(queryFieldName, webServiceNamespaceUri);

			queryFields_sequence.Items.Add(queryField);

			// dataFields
			System.Xml.Schema.XmlSchemaComplexType dataFields_ct = null;
			System.Xml.Schema.XmlSchemaSequence dataFields_sequence = null;

			dataFields_ct = new System.Xml.Schema.XmlSchemaComplexType();
			dataFields_sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement dataFields = new System.Xml.Schema.XmlSchemaElement();
			dataFields.Name = "dataFields";
			dataFields.SchemaType = dataFields_ct;
			dataFields_ct.Particle = dataFields_sequence;

			_root_sequence.Items.Add(dataFields);

			// dataFields child element(s) passed in
			System.Xml.Schema.XmlSchemaElement dataField = new System.Xml.Schema.XmlSchemaElement();
			dataField.RefName = new System.Xml.XmlQualifiedName(dataFieldName, webServiceNamespaceUri);

			dataFields_sequence.Items.Add(dataField);

			// wildcard element("any", unbounded) to allow access to other namespaces
			System.Xml.Schema.XmlSchemaAny any = new System.Xml.Schema.XmlSchemaAny();
			any.Namespace = "##other";	// the element wildcard namespace attribute default value is "##any"
			any.ProcessContents = System.Xml.Schema.XmlSchemaContentProcessing.Lax;
			any.MinOccurs = 0;
			any.MaxOccursString = "unbounded";

			_root_sequence.Items.Add(any);

			// wildcard attribute("anyAttribute") to allow the xsi:schemaLocation attribute from any namespace
			System.Xml.Schema.XmlSchemaAnyAttribute anyAttribute = new System.Xml.Schema.XmlSchemaAnyAttribute();
			anyAttribute.Namespace = "##other";		// the element wildcard namespace attribute default value is "##any"
			anyAttribute.ProcessContents = System.Xml.Schema.XmlSchemaContentProcessing.Lax;

			_root_ct.AnyAttribute = anyAttribute;

			return schema;
		}

		/// <summary>
		/// Builds the request and response elements of the runtime web service in the tns
		/// namespace. The pairs are SubmitInfoPathData, CanIConnect, WhoAmI, CanISubmit,
		/// GetInfoPathTaskActions and ExecuteSmartObjectMethod. isPreInfoPath2007 only decides
		/// whether the soap12 prefix is declared. Child elements with no type or inline type
		/// default to xs:anyType under XML Schema rules. The mixed types with an any particle hold
		/// arbitrary XML payloads.
		/// </summary>
		public static System.Xml.Schema.XmlSchema CreateInfoPathWebServiceSchema(bool isPreInfoPath2007)
		{
			System.Xml.Schema.XmlSchema schema = new System.Xml.Schema.XmlSchema();

			schema.ElementFormDefault = System.Xml.Schema.XmlSchemaForm.Qualified;
			schema.TargetNamespace = InfoPathWebServiceNamespaceUri;
			schema.Namespaces.Add(InfoPathWebServiceNamespacePrefix, InfoPathWebServiceNamespaceUri);

			Dictionary<string, string> webServicePropertiesNamespaces = SetWebservicePropertiesNamespaces(isPreInfoPath2007);
			foreach (string key in webServicePropertiesNamespaces.Keys)
			{
				schema.Namespaces.Add(key, webServicePropertiesNamespaces[key]);
			}

			System.Xml.Schema.XmlSchemaComplexType complexType = null;
			System.Xml.Schema.XmlSchemaSequence sequence = null;

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			// Each element gets a fresh complex type and sequence; reusing the variables is only
			// safe because new objects are assigned before each use.
			System.Xml.Schema.XmlSchemaElement item = new System.Xml.Schema.XmlSchemaElement();
			item.Name = "SubmitInfoPathData";
			item.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item);

			// add child element(s)
			System.Xml.Schema.XmlSchemaElement childItem = null;

			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "infoPathFormXml";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			// The response element gets a complex type with no particle, so it is declared empty.
			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item2 = new System.Xml.Schema.XmlSchemaElement();
			item2.Name = "SubmitInfoPathDataResponse";
			item2.SchemaType = complexType; ;

			schema.Items.Add(item2);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();

			// CanIConnect and WhoAmI requests also have empty complex types, since they carry no
			// parameters.
			System.Xml.Schema.XmlSchemaElement itemCanIConnect = new System.Xml.Schema.XmlSchemaElement();
			itemCanIConnect.Name = "CanIConnect";
			itemCanIConnect.SchemaType = complexType;

			schema.Items.Add(itemCanIConnect);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item4 = new System.Xml.Schema.XmlSchemaElement();
			item4.Name = "CanIConnectResponse";
			item4.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item4);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "CanIConnectResult";
			// minOccurs 1 makes the boolean result required, unlike the optional string and XML
			// results.
			childItem.MinOccurs = 1;
			childItem.MaxOccurs = 1;
			childItem.SchemaTypeName = new System.Xml.XmlQualifiedName("boolean", XmlSchemaNamespaceUri);

			sequence.Items.Add(childItem);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();

			System.Xml.Schema.XmlSchemaElement itemWhoAmI = new System.Xml.Schema.XmlSchemaElement();
			itemWhoAmI.Name = "WhoAmI";
			itemWhoAmI.SchemaType = complexType;

			schema.Items.Add(itemWhoAmI);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item6 = new System.Xml.Schema.XmlSchemaElement();
			item6.Name = "WhoAmIResponse";
			item6.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item6);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "WhoAmIResult";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;
			childItem.SchemaTypeName = new System.Xml.XmlQualifiedName("string", XmlSchemaNamespaceUri);

			sequence.Items.Add(childItem);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item8 = new System.Xml.Schema.XmlSchemaElement();
			item8.Name = "CanISubmit";
			item8.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item8);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			// Both CanISubmit and GetInfoPathTaskActions take the same two optional, untyped
			// parameters.
			childItem.Name = "workflowConnectionString";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "worklistItemSerialNumber";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item10 = new System.Xml.Schema.XmlSchemaElement();
			item10.Name = "CanISubmitResponse";
			item10.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item10);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "CanISubmitResult";
			childItem.MinOccurs = 1;
			childItem.MaxOccurs = 1;
			childItem.SchemaTypeName = new System.Xml.XmlQualifiedName("boolean", XmlSchemaNamespaceUri);

			sequence.Items.Add(childItem);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement itemGetInfoPathTaskActions = new System.Xml.Schema.XmlSchemaElement();
			itemGetInfoPathTaskActions.Name = "GetInfoPathTaskActions";
			itemGetInfoPathTaskActions.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(itemGetInfoPathTaskActions);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "workflowConnectionString";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "worklistItemSerialNumber";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement itemGetInfoPathTaskActionsResponse = new System.Xml.Schema.XmlSchemaElement();
			itemGetInfoPathTaskActionsResponse.Name = "GetInfoPathTaskActionsResponse";
			itemGetInfoPathTaskActionsResponse.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(itemGetInfoPathTaskActionsResponse);

			// add child element(s)
			childItem = new System.Xml.Schema.XmlSchemaElement();
			childItem.Name = "GetInfoPathTaskActionsResult";
			childItem.MinOccurs = 0;
			childItem.MaxOccurs = 1;

			sequence.Items.Add(childItem);

			// childItem still refers to GetInfoPathTaskActionsResult. Its mixed any-content type
			// is attached after it was added to the sequence, which works because the sequence
			// holds the same object.
			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			complexType.IsMixed = true;
			sequence = new System.Xml.Schema.XmlSchemaSequence();
			sequence.Items.Add(new System.Xml.Schema.XmlSchemaAny());

			childItem.SchemaType = complexType;
			complexType.Particle = sequence;

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement itemExecuteSmartObjectMethod = new System.Xml.Schema.XmlSchemaElement();
			// The element name comes from the same constant that
			// InfoPathSmartObjectWebServiceMethodName exposes, so the schema and callers agree on
			// it.
			itemExecuteSmartObjectMethod.Name = _infoPathSmartObjectWebServiceMethodName;
			itemExecuteSmartObjectMethod.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(itemExecuteSmartObjectMethod);

			// add child element(s)
			System.Xml.Schema.XmlSchemaElement child2Item = new System.Xml.Schema.XmlSchemaElement();
			child2Item.Name = "ExecuteSmartObjectMethodInput";
			child2Item.MinOccurs = 0;
			child2Item.MaxOccurs = 1;

			sequence.Items.Add(child2Item);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			complexType.IsMixed = true;
			sequence = new System.Xml.Schema.XmlSchemaSequence();
			sequence.Items.Add(new System.Xml.Schema.XmlSchemaAny());

			// Gives the input element mixed content with one xs:any using default settings, so the
			// caller can pass any XML fragment.
			child2Item.SchemaType = complexType;
			complexType.Particle = sequence;

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			sequence = new System.Xml.Schema.XmlSchemaSequence();

			System.Xml.Schema.XmlSchemaElement item12 = new System.Xml.Schema.XmlSchemaElement();
			item12.Name = "ExecuteSmartObjectMethodResponse";
			item12.SchemaType = complexType;
			complexType.Particle = sequence;

			schema.Items.Add(item12);

			// add child element(s)
			System.Xml.Schema.XmlSchemaElement child3Item = new System.Xml.Schema.XmlSchemaElement();
			child3Item.Name = "ExecuteSmartObjectMethodResult";
			child3Item.MinOccurs = 0;
			child3Item.MaxOccurs = 1;

			sequence.Items.Add(child3Item);

			complexType = new System.Xml.Schema.XmlSchemaComplexType();
			complexType.IsMixed = true;
			sequence = new System.Xml.Schema.XmlSchemaSequence();
			sequence.Items.Add(new System.Xml.Schema.XmlSchemaAny());

			// The result element gets the same open mixed content, so any XML reply validates.
			child3Item.SchemaType = complexType;
			complexType.Particle = sequence;

			return schema;
		}

		#endregion

		/// <summary>
		/// Requires a non-empty URL that passes the same well-formed absolute URI check as
		/// IsWebPath, otherwise it throws FormatException. A null cache returns false. Otherwise it
		/// is true only when the cache returns a credential for this URI under the "Negotiate"
		/// scheme; entries added under another scheme name are not returned by this call.
		/// </summary>
		public static bool HasCredentials(CredentialCache credentials, string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				throw new ArgumentNullException("url");
			}

			if (!Uri.IsWellFormedUriString(Uri.EscapeUriString(Uri.UnescapeDataString(url)), UriKind.Absolute))
			{
				throw new FormatException(Resources.Resource.errorUrlNotValid);
			}

			if (credentials == null)
			{
				return false;
			}

			return credentials.GetCredential(new Uri(url), "Negotiate") != null;
		}
		#endregion
	}
}
