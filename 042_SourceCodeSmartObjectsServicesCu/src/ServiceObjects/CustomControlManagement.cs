/*
 * Exposes custom control types as a service object whose public properties act as both the inputs
 * and the outputs of each method. The host fills properties on an instance, calls one method, and
 * reads the instance or instances it returns. List reads every control type from the repository,
 * takes Description and Icon from each type's property XML, and packs zip and icon bytes as base64
 * inside small XML fragments. Registration takes two calls: UploadDraft decodes a zip, extracts it
 * into a fresh temp folder, validates manifest.json and the icon, and returns that folder's path
 * with the manifest metadata. RegisterControl then reads the zip back from that folder, or from
 * ZipFile, hands a descriptor to the installer and deletes the folder. Delete and
 * GetControlDependencies parse ID as a GUID before calling the installer or repository, and both
 * dependency fields are set only by the constructors.
 */
using System;using System.Collections.Generic;using System.IO;using System.Linq;using System.Xml;using Newtonsoft.Json.Linq;using SourceCode.Forms.Controls.Web.SDK;using SourceCode.Forms.Controls.Web.SDK.CustomControls;using SourceCode.Forms.Controls.Web.SDK.CustomControls.Descriptors;using SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers;using SourceCode.Forms.Controls.Web.SDK.Models;using SourceCode.Forms.Management;using SourceCode.SmartObjects.Services.ServiceSDK;using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;using SourceCode.SmartObjects.Services.ServiceSDK.Types;using FileInfo = SourceCode.Forms.Management.FileInfo;

namespace SourceCode.SmartObjects.Services.CustomControl.ServiceObjects
{
    [ServiceObject("CustomControlManagement", "Custom Control Management", "Custom Control Management Service")]
    public class CustomControlManagement
    {
        /// <summary>
        /// Performs registration and deregistration; assigned only in the constructors and shared
        /// by RegisterControl and Delete.
        /// </summary>
        private IControlTypeInstaller installer;
        /// <summary>
        /// Supplies control types, their stored files and their dependents to List, Delete and
        /// GetControlDependencies.
        /// </summary>
        private ICustomControlRepository customControlRepository;

        /// <summary>
        /// Matched as an exact file name in every folder of the extracted package, so a manifest
        /// inside a subfolder is also found.
        /// </summary>
        private const string manifestFile = "manifest.json";

        #region Properties

        [Property("ID", SoType.Text, "ID", "ID")]
        public string ID { get; set; }

        [Property("Name", SoType.Text, "Name", "Name")]
        public string Name { get; set; }

        [Property("DisplayName", SoType.Text, "DisplayName", "DisplayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// List sets this to the text True or False, depending on whether the control type has any
        /// dependents.
        /// </summary>
        [Property("Usage", SoType.Text, "Usage", "Usage")]
        public string Usage { get; set; }

        [Property("Description", SoType.Text, "Description", "Description")]
        public string Description { get; set; }

        /// <summary>
        /// An XML fragment whose name element holds the file name and whose content element holds
        /// base64 bytes; it is read by UploadDraft and RegisterControl and written by List.
        /// </summary>
        [Property("ZipFile", SoType.File, "ZipFile", "ZipFile")]
        public string ZipFile { get; set; }

        /// <summary>
        /// Same shape as ZipFile under an image root; RegisterControl reads only the first name and
        /// content elements, so the root's name is not checked.
        /// </summary>
        [Property("IconFile", SoType.Image, "IconFile", "IconFile")]
        public string IconFile { get; set; }

        [Property("Success", SoType.YesNo, "Success", "Success")]
        public bool Success { get; set; }

        [Property("CreatedDate", SoType.DateTime, "CreatedDate", "CreatedDate")]
        public DateTime CreatedDate { get; set; }

        [Property("ModifiedDate", SoType.DateTime, "ModifiedDate", "ModifiedDate")]
        public DateTime ModifiedDate { get; set; }

        [Property("CreatedBy", SoType.Text, "CreatedBy", "CreatedBy")]
        public string CreatedBy { get; set; }

        [Property("ModifiedBy", SoType.Text, "ModifiedBy", "ModifiedBy")]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// Absolute path of the per-upload folder under the system temp path; UploadDraft sets it,
        /// and RegisterControl reads the zip from it and then deletes it.
        /// </summary>
        [Property("TempLocation", SoType.Text, "TempLocation", "TempLocation")]
        public string TempLocation { get; set; }


        #endregion

        #region Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public CustomControlManagement()
        {
            installer = ControlTypeInstaller.GetInstance(null, null, null);
            customControlRepository = new CustomControlRepository();
        }

        // Add constructor with injected dependencies for testing.
        public CustomControlManagement(IControlTypeInstaller installerInjected, ICustomControlRepository customControlRepoInjected)
        {
            installer = installerInjected;
            customControlRepository = customControlRepoInjected;
        }
        #endregion

        #region Service Object Methods

        #region List

        /// <summary>
        /// Method: List() - Get a list of all custom controls
        /// </summary>
        /// <returns>CustomControlManagement[]</returns>
        [Method("List", MethodType.List, "Get Custom Controls", "Get a list of all custom controls", new string[] { }, new string[] { }, new string[] { "ID", "Name", "DisplayName", "Description", "CreatedDate", "CreatedBy", "ModifiedDate", "ModifiedBy", "ZipFile", "IconFile", "Usage" })]
        public CustomControlManagement[] List()
        {
            // One output instance is built per control type, so an empty repository gives an empty
            // array.
            var result = new List<CustomControlManagement>();
            var allControlTypes = customControlRepository.GetAllCustomControlTypes();

            foreach (ControlTypeInfo controlTypeInfo in allControlTypes)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Malformed property XML throws here and aborts the whole listing rather than
                // skipping that one type.
                xmlDoc.LoadXml(controlTypeInfo.Properties);
                // The XPath takes the Value of the first Prop whose ID is Description anywhere in
                // the document; if there is none, Description stays null.
                string description = xmlDoc.SelectSingleNode("//Prop[@ID='Description']/Value")?.InnerText;
                var customControl = new CustomControlManagement
                {
                    ID = controlTypeInfo.Guid.ToString(),
                    Name = controlTypeInfo.Name,
                    DisplayName = controlTypeInfo.DisplayName,
                    Description = description,
                    CreatedDate = controlTypeInfo.CreatedDate,
                    CreatedBy = controlTypeInfo.CreatedBy,
                    ModifiedDate = controlTypeInfo.ModifiedDate,
                    ModifiedBy = controlTypeInfo.ModifiedBy,
                };

                FileInfoCollection files = customControlRepository.GetControlFiles(controlTypeInfo);
                // Only the first file whose extension is .zip, compared case-insensitively, is
                // exposed; any other zip files are ignored.
                FileInfo zipFile = files.Where(f => f.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                if (zipFile != null)
                {
                    // Name and Extension are joined, so a stored file with Name Widget and
                    // Extension .zip is reported as Widget.zip.
                    customControl.ZipFile = $"<file><name>{zipFile.Name}{zipFile.Extension}</name><content>{Convert.ToBase64String(zipFile.Data)}</content></file>";
                }

                // The Icon property holds a file name with its extension, compared
                // case-insensitively with Name plus Extension; for example, icon.svg matches Name
                // Icon with Extension .SVG.
                var iconName = xmlDoc.SelectSingleNode("//Prop[@ID='Icon']/Value")?.InnerText;
                if (!string.IsNullOrEmpty(iconName))
                {
                    var iconFIle = files.Where(f => iconName.Equals($"{f.Name}{f.Extension}", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                    if (iconFIle != null)
                    {
                        customControl.IconFile = $"<image><name>{iconFIle.Name}{iconFIle.Extension}</name><content>{Convert.ToBase64String(iconFIle.Data)}</content></image>";
                    }
                }

                // Any() stops at the first dependent; bool.ToString gives True or False.
                customControl.Usage = customControlRepository.GetControlTypeDependencies(controlTypeInfo.Guid).Any().ToString();
                result.Add(customControl);
            }

            return result.ToArray();
        }

        #endregion

        #region Upload Draft

        /// <summary>
        /// Method: UploadDraft() - Upload and validate custom control files, extracting metadata from manifest json.
        /// Extracts DisplayName, Description, and Icon information from the manifest.json file.
        /// Only parses properties that are relevant to SmartObject Management (not platform versions or normalization flags). 
        /// </summary>
        /// <returns>CustomControlManagement</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="FileNotFoundException"></exception>
        [Method("UploadDraft", MethodType.Execute, "Upload Custom Control Draft", "Upload and validate custom control files, extracting metadata from manifest", new string[] { }, new string[] { "ZipFile" }, new string[] { "ID", "DisplayName", "TempLocation", "Description", "IconFile" })]
        public CustomControlManagement UploadDraft()
        {
            // Only ZipFile is read as input; every other property of this instance is ignored
            // here.
            if (string.IsNullOrEmpty(ZipFile))
            {
                throw new ArgumentException("ZipFile is a required property.");
            }

            // --- robust name extraction ------------------------------------------------
            string zipName = string.Empty;
            string zipContentStr = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(ZipFile);
                // GetElementsByTagName matches at any depth, and indexing past an empty list
                // yields null, so a missing element falls through to the emptiness check below.
                zipName = xmlDoc.GetElementsByTagName("name")[0]?.InnerText;
                zipContentStr = xmlDoc.GetElementsByTagName("content")[0]?.InnerText;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid ZipFile format. Expected XML with 'name' and 'content' tags.", ex);
            }
            if (string.IsNullOrEmpty(zipName) || string.IsNullOrEmpty(zipContentStr))
            {
                throw new ArgumentException("ZipFile must contain valid 'name' and 'content' tags.");
            }

            // GetFileName drops any directory part, so a name such as pkg\ctl.zip is saved as
            // ctl.zip directly in the temp folder; a bare . or .. is rejected because it names a
            // directory, not a file.
            string zipFileName = Path.GetFileName(zipName);
            if (string.IsNullOrEmpty(zipFileName) || zipFileName == "." || zipFileName == "..")
            {
                throw new ArgumentException("ZipFile must contain a valid file name in the 'name' tag.");
            }

            // --- unique temp path -------------------------------------------------------
            string tempPath = Path.Combine(Path.GetTempPath(), "CustomControlUploads", Guid.NewGuid().ToString());
            // Each call gets its own GUID-named folder, so concurrent uploads never share files.
            Directory.CreateDirectory(tempPath);
            // Becomes true only after every check passes, so the finally block keeps the folder
            // for RegisterControl on success and deletes it on any failure.
            bool keepTempFiles = false;

            try
            {
                // 1. Extract ZIP
                byte[] zipData = Convert.FromBase64String(zipContentStr);
                // The zip is saved inside the folder it is extracted into, so the duplicate check
                // counts it and RegisterControl's top-level *.zip search finds it.
                string tempZipPath = Path.Combine(tempPath, zipFileName);
                File.WriteAllBytes(tempZipPath, zipData);

                // Without the overwrite option, extraction throws IOException if an entry's target
                // path already exists, which includes a top-level entry named like the saved zip.
                System.IO.Compression.ZipFile.ExtractToDirectory(tempZipPath, tempPath);

                // 2. Detect duplicate filenames
                CheckForDuplicates(tempPath);

                // 3. Locate manifest.json
                string manifestPath = Directory.GetFiles(tempPath, manifestFile, SearchOption.AllDirectories).FirstOrDefault();
                if (manifestPath == null)
                {
                    throw new FileNotFoundException("Manifest file not found in the provided zip file.");
                }

                string jsonString = File.ReadAllText(manifestPath);
                // Whitespace-only content is treated as empty and rejected before parsing.
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    throw new InvalidDataException("Manifest file is empty.");
                }

                JObject manifestJson;
                try
                {
                    // Only JsonReaderException is translated here; any other failure reaches the
                    // outer catch unchanged.
                    manifestJson = JObject.Parse(jsonString);
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    throw new InvalidDataException("Failed to parse manifest.json, manifest.json is malformed.");
                }

                // Missing keys give null, so DisplayName and Description can come back null.
                string displayName = manifestJson["displayName"]?.Value<string>();
                string description = manifestJson["description"]?.Value<string>();
                string iconPath = manifestJson["icon"]?.Value<string>();

                // 4. Icon validation
                string iconFile = string.Empty;
                if (!string.IsNullOrEmpty(iconPath))
                {
                    // The manifest value is used as a search pattern over all subfolders, so
                    // icon.png matches a file of that name in any folder, and the first match is
                    // used.
                    string fullIconPath = Directory.GetFiles(tempPath, iconPath, SearchOption.AllDirectories).FirstOrDefault();
                    if (fullIconPath != null && File.Exists(fullIconPath))
                    {
                        string ext = Path.GetExtension(fullIconPath).ToLowerInvariant();
                        // The check uses the extension of the file actually found, lower-cased, so
                        // .PNG passes, while any other type rejects the whole package.
                        if (!new[] { ".svg", ".png", ".jpg", ".jpeg" }.Contains(ext))
                        {
                            throw new InvalidDataException($"Invalid icon file type: {ext}. Allowed types: SVG, PNG, JPG, JPEG.");
                        }

                        string iconData = Convert.ToBase64String(File.ReadAllBytes(fullIconPath));
                        // The name element keeps the manifest's icon value, not the found file's
                        // full path, and RegisterControl later passes that value on as the icon's
                        // name.
                        iconFile = $"<image><name>{iconPath}</name><content>{iconData}</content></image>";
                    }
                    else
                    {
                        throw new FileNotFoundException("Icon file not found in the provided zip file.");
                    }
                }

                keepTempFiles = true;
                // A null ID makes RegisterControl treat the control as new unless the caller
                // supplies one.
                return new CustomControlManagement
                {
                    ID = null, // Will be set during registration
                    DisplayName = displayName,
                    TempLocation = tempPath,
                    Description = description,
                    IconFile = iconFile
                };
            }
            catch (Exception ex)
            {
                // Every inner failure, including FileNotFoundException and InvalidDataException,
                // reaches callers as InvalidOperationException, with the original kept as
                // InnerException.
                throw new InvalidOperationException($"Failed to process custom control package: {ex.Message}", ex);
            }
            finally
            {
                // Always clean up temp directory on error
                if (!keepTempFiles && !string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
                {
                    try { Directory.Delete(tempPath, true); } catch { throw new DirectoryNotFoundException("Could not find the temp directory."); }
                }
            }
        }

        #endregion

        #region Register Control

        /// <summary>
        /// Method: RegisterControl() - Final registration of custom control after draft upload and user modifications.
        /// Uses the provided TempLocation or ZipFile, IconFile, and optional user-modified properties to finalize registration.
        /// </summary>
        /// <returns>CustomControlManagement instance with registration result</returns>
        /// <exception cref="ArgumentException">Thrown when required parameters are missing or invalid</exception>
        /// <exception cref="InvalidOperationException">Thrown when registration fails</exception>
        [Method("RegisterControl", MethodType.Create, "Register/Publish Custom Control", "Final registration of custom control after draft upload and user modifications", new string[] { }, new string[] { "DisplayName", "IconFile", "Description", "TempLocation", "ZipFile", "ID" }, new string[] { "ID", "Name", "DisplayName" })]
        public CustomControlManagement RegisterControl()
        {
            // DisplayName is the only property checked up front; because the caller supplies it
            // here, a user-edited value replaces the one read from the manifest.
            if (string.IsNullOrEmpty(DisplayName))
                throw new ArgumentException("DisplayName is required.");

            byte[] zipBytes;
            string zipFileName;

            // TempLocation wins when both inputs are given and the folder still exists; a path
            // that no longer exists falls through to ZipFile.
            if (!string.IsNullOrEmpty(TempLocation) && Directory.Exists(TempLocation))
            {
                // Only the folder's top level is searched, which is where UploadDraft saved the
                // package, and the first *.zip found is used.
                string zipPath = Directory.GetFiles(TempLocation, "*.zip").FirstOrDefault();
                if (zipPath == null) throw new FileNotFoundException("ZIP file missing in temp location.");
                zipBytes = File.ReadAllBytes(zipPath);
                // The name comes from the saved path, so it is the name UploadDraft already
                // reduced with Path.GetFileName.
                zipFileName = Path.GetFileName(zipPath);
            }
            else if (!string.IsNullOrEmpty(ZipFile))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A missing content element passes null to FromBase64String, which throws, and
                    // that failure is reported as ArgumentException; a missing name element leaves
                    // zipFileName null.
                    xmlDoc.LoadXml(ZipFile);
                    zipFileName = xmlDoc.GetElementsByTagName("name")[0]?.InnerText;
                    zipBytes = Convert.FromBase64String(xmlDoc.GetElementsByTagName("content")[0]?.InnerText);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Invalid ZipFile format.", ex);
                }
            }
            else
            {
                throw new ArgumentException("Either TempLocation or ZipFile must be provided.");
            }

            // When no usable icon is given, an empty FileInfo is passed on, so the descriptor's
            // Icon is never null.
            FileInfo iconFile = new FileInfo();
            if (!string.IsNullOrEmpty(IconFile))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(IconFile);
                    var fileName = xmlDoc.GetElementsByTagName("name")[0]?.InnerText;
                    var iconContent = xmlDoc.GetElementsByTagName("content")[0]?.InnerText;
                    // If either element is missing or empty, the icon is left empty and no error
                    // is raised.
                    if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(iconContent))
                    {
                        iconFile.Name = fileName;
                        iconFile.Data = Convert.FromBase64String(iconContent);
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Invalid IconFile format. Expected XML with 'name' and 'content' tags.", ex);
                }
            }

            // An empty ID marks a new registration; a non-empty ID is passed through with IsNew
            // false.
            var descriptor = new ControlTypeServiceObject
            {
                DisplayName = DisplayName,
                Description = Description,
                ZipFile = new FileInfo { Name = zipFileName, Data = zipBytes },
                Icon = iconFile,
                ID = ID,
                IsNew = string.IsNullOrEmpty(ID)
            };

            ControlInstallResult result = installer.RegisterControlTypeFromService(descriptor);

            // The temp folder is removed after the installer call whether or not registration
            // succeeded, so a retry needs a new UploadDraft or a ZipFile.
            if (!string.IsNullOrEmpty(TempLocation) && Directory.Exists(TempLocation))
                try { Directory.Delete(TempLocation, true); } catch { throw new DirectoryNotFoundException("Could not find the temp directory."); }
                            

            if (!result.Success)
            {
                // For example, an error X with reasons a and b produces the message X Reasons: a,
                // b.
                string errorMessage = result.Error?.Message ?? "Unknown error occurred during control registration.";
                if (result.Reasons?.Count > 0)
                {
                    errorMessage += $" Reasons: {string.Join(", ", result.Reasons)}";
                }
                throw new InvalidOperationException($"Failed to register custom control: {errorMessage}.");
            }

            // Only ID, Name and DisplayName are filled in, matching the outputs declared in the
            // method attribute.
            return new CustomControlManagement
            {
                ID = result.ControlDescription.ID,
                Name = result.ControlDescription.Name,
                DisplayName = DisplayName
            };
        }

        #endregion

        #region Delete CustomControl

        /// <summary>
        /// Method: Delete(guid ID) - Delete a custom control
        /// </summary>
        /// <returns></returns>
        [Method("Delete", MethodType.Delete, "Delete Custom Control", "Delete a custom control", new string[] { "ID" }, new string[] { "ID" }, new string[] { "Success" })]
        public ControlInstallResult Delete()
        {
            // A null, empty or non-GUID ID fails here, before any repository or installer call.
            if (!Guid.TryParse(ID, out Guid guidTypeId))
            {
                throw new ArgumentException("Invalid GUID format.");
            }

            // The type is looked up by GUID, but deregistration below identifies it by its Name.
            ControlTypeInfo controlTypeInfo = customControlRepository.GetControlTypeById(guidTypeId);
            if (controlTypeInfo == null)
            {
                throw new ArgumentException("Control not found.");
            }

            try
            {
                ControlInstallResult result = installer.DeregisterControlType(controlTypeInfo.Name, null);
                if (!result.Success)
                {
                    string errorMessage = result.Error?.Message ?? "Unknown error occurred during control deregistration.";
                    if (result.Reasons?.Count > 0)
                    {
                        errorMessage += $" Reasons: {string.Join(", ", result.Reasons)}";
                    }
                    throw new InvalidOperationException(errorMessage);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Any failure, including the InvalidOperationException above, reaches callers as
                // ArgumentException whose message holds the full text of the caught exception.
                throw new ArgumentException($"Failed to deregister custom control: {ex}");
            }
        }


        #endregion

        #region Load Custom Control

        /// <summary>
        /// Method: Load() - Load Custom Control by ID
        /// </summary>
        /// <returns>CustomControlManagement</returns>
        [Method("Load", MethodType.Read, "Get Custom Control", "Load Custom Control by ID", new string[] { "ID" }, new string[] { "ID" }, new string[] { "ID", "Name", "DisplayName" })]
        public CustomControlManagement Load()
        {
            throw new NotImplementedException("Load Custom Control Not implemented.");
        }

        #endregion

        #region CustomControlDependency

        /// <summary>
        /// Method: GetControlDependencies() - Get a list of all views/forms dependent on the custom control
        /// </summary>
        /// <returns>ControlTypeDependency[]</returns>
        [Method("Dependencies", MethodType.List, "Get Custom Control Dependencies", "Get a list of all views/forms dependent on the custom control",
            new string[] { "ID" }, new string[] { "ID" }, new string[] { "ID", "Usage", "Name", "DisplayName" })]
        public ControlTypeDependency[] GetControlDependencies()
        {
            // Uses the same GUID validation as Delete; no repository call happens on bad input.
            if (!Guid.TryParse(ID, out Guid guidTypeId))
            {
                throw new ArgumentException("Invalid GUID format.");
            }

            // A control with no dependents gives an empty array; List uses the same call to fill
            // Usage.
            return customControlRepository.GetControlTypeDependencies(guidTypeId).ToArray();
        }
        # endregion

        #endregion Service Object Methods
        #region Helper Method

        /// <summary>
        /// Helper Method: CheckForDuplicates() 
        /// Ensures that extracted files don't overwrite each other due to name collisions.
        /// </summary>
        /// <param name="destinationPath"></param>
        /// <exception cref="IOException">Thrown if duplicate file names are found after extraction.</exception>
        private static void CheckForDuplicates(string destinationPath)
        {
            // Bare file names are compared case-insensitively across all subfolders, so a/Icon.png
            // and b/icon.PNG collide even though their paths differ. This keeps the later
            // name-based searches for manifest.json and the icon from matching more than one file.
            // The saved zip is counted too, so an entry with the same name in a subfolder also
            // throws.
            var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.GetFiles(destinationPath, "*", SearchOption.AllDirectories))
            {
                var fileName = Path.GetFileName(file);
                if (!files.Add(fileName))
                {
                    throw new IOException($"Duplicate file name found after extraction: '{fileName}'");
                }
            }
        }


        #endregion

    }
}
