/*
 * Turns the raw bytes of a control assembly and its support assemblies into ControlTypeInfo
 * descriptions of the controls it defines. LoadControlTypes first records every assembly as a
 * FileInfo with its name, extension, MD5 hash and bytes, support assemblies first and the control
 * assembly last. It then gathers ControlTypeDefinitionAttribute instances from the control
 * assembly and its types, reads the embedded XML definition resource each one names, and maps that
 * XML onto a ControlTypeInfo through the XPath helpers. The same files collection is attached to
 * every control type's single ASP.NET implementation, where each file's position becomes its
 * Order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using FileInfo = SourceCode.Forms.Management.FileInfo;
using GuidHelper = SourceCode.Forms.Management.Utilities.GuidHelper;


namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
    /// <summary>
    /// Utility class for the Control Assembly information.
    /// </summary>
    internal class ControlAssemblyUtility
    {
        /// <summary>
        /// The platform.
        /// </summary>
        private const string PLATFORM = "ASP.NET";

        /// <summary>
        /// Public token for the system strong name.
        /// </summary>
        private const string PUBLIC_TOKEN = "16a2c5aaaa1b130d";


        /// <summary>
        /// Loads the assembly data into a list of ControlTypeInfo objects that describe the
        /// UI elements (controls) int the assembly with the specifed control assembly data.
        /// </summary>
        /// <param name="controlAssemblyData">The control assembly data.</param>
        /// <param name="supportAssemblyDatas">An optional list of dependent assembly data (only files that the control being loaded has a dependency on).</param>
        /// <param name="files">Returns a <see cref="FileInfoCollection"/> that contains information about all the files that were loaded.</param>
        /// <returns></returns>
        internal ControlTypeInfoCollection LoadControlTypes(byte[] controlAssemblyData, List<byte[]> supportAssemblyData, out FileInfoCollection files)
        {
            // A null or zero-length control assembly is rejected before any files are recorded,
            // and it is reported as ArgumentOutOfRangeException rather than ArgumentNullException.
            if (controlAssemblyData == null || controlAssemblyData.Length == 0)
            {
                throw new ArgumentOutOfRangeException("controlAssemblyData");
            }

            // The out collection is assigned here, so later steps can add to it. Its order
            // matters: GetControlTypeFiles turns each position into a one-based Order.
            files = new FileInfoCollection();
            ControlTypeInfoCollection controlTypes = new ControlTypeInfoCollection();

            //Get all control definition attributed types in the object's assembly.
            if (supportAssemblyData != null)
            {
                //Add support assemblies first, so that any type loading for control types will be loaded from them.
                foreach (byte[] assemblyData in supportAssemblyData)
                {
                    // A single null or empty entry aborts the whole call, even if earlier support
                    // assemblies were already added to files.
                    if (assemblyData == null || assemblyData.Length == 0)
                    {
                        throw new ArgumentOutOfRangeException("supportAssemblyData");
                    }
                    // GetFileInfo loads each support assembly as a side effect, which happens
                    // before the control assembly is loaded below.
                    files.Add(GetFileInfo(assemblyData));
                }
            }

            // The control assembly is loaded after every support assembly, and its FileInfo is
            // appended last. With two support assemblies, the control assembly ends up third in
            // files.
            Assembly controlAssembly = LoadAssembly(controlAssemblyData);
            //Add control assembly.
            files.Add(GetFileInfo(controlAssemblyData));

            // Assembly-level attributes are collected before type-level ones, so their control
            // types come first in the result.
            List<ControlTypeDefinitionAttribute> attributes = new List<ControlTypeDefinitionAttribute>();
            foreach (ControlTypeDefinitionAttribute attribute in controlAssembly.GetCustomAttributes(typeof(ControlTypeDefinitionAttribute), false))
            {
                if (attribute.ImplemenationType != null)
                {
                    attributes.Add(attribute);
                }
            }
            foreach (Type controlType in controlAssembly.GetTypes())
            {
                foreach (ControlTypeDefinitionAttribute attribute in controlType.GetCustomAttributes(typeof(ControlTypeDefinitionAttribute), false))
                {
                    // A type-level attribute is bound to the type it decorates, overwriting any
                    // ImplemenationType it may carry, so one attribute per decoration yields one
                    // entry.
                    attribute.ImplemenationType = controlType;
                    attributes.Add(attribute);
                }
            }

            //Load control xml for each ControlTypeDefinitionAttribute found.
            foreach (ControlTypeDefinitionAttribute attribute in attributes)
            {
                XmlDocument controlDefinition = null;
                // The attribute's DefinitionResource must match an embedded resource name in the
                // control assembly. If no resource matches, the stream is null and the attribute
                // is skipped without error.
                using (Stream resourceStream = controlAssembly.GetManifestResourceStream(attribute.DefinitionResource))
                {
                    if (resourceStream != null)
                    {
                        using (StreamReader resourceStreamReader = new StreamReader(resourceStream))
                        {
                            controlDefinition = XmlHelper.CreateXmlDocument(resourceStreamReader.ReadToEnd());
                        }
                    }
                }

                // Attributes whose resource was missing produce no control type.
                if (controlDefinition != null)
                {
                    XmlElement element = controlDefinition.DocumentElement;

                    //Get control information.
                    string displayName = GetInnerXml(element, "Name");
                    // The value read from the Name element gates the whole entry. A definition
                    // without Name, or with an empty one, is silently skipped.
                    if (!String.IsNullOrEmpty(displayName))
                    {
                        string name = GetInnerXml(element, "DisplayName");
                        // A FullName element in the XML takes precedence, and the attribute's
                        // implementation type is used only when that element is absent.
                        string implementation = GetInnerXml(element, "FullName") ?? attribute.ImplemenationType.FullName;
                        string category = GetInnerXml(element, "Category");
                        string group = GetInnerXml(element, "Group");
                        // Properties keeps its own enclosing element because it uses outer XML,
                        // while Styles and the other values are taken as inner XML only.
                        string properties = GetOuterXml(element, "Properties");
                        string styles = GetInnerXml(element, "Styles");
                        // Each DataType and Event element becomes its own list entry, whereas the
                        // single-value reads above concatenate multiple matches.
                        List<string> dataTypes = GetInnerXmlList(element, "DataTypes/DataType");
                        List<string> events = GetInnerXmlList(element, "Events/Event");
                        string defaultEvent = GetInnerXml(element, "DefaultEventName");
                        string flags = GetInnerXml(element, "Flags");
                        string executeMethod = GetInnerXml(element, "ExecuteMethod");
                        string getValueMethod = GetInnerXml(element, "GetValueMethod");
                        string getDefaultValueMethod = GetInnerXml(element, "GetDefaultValueMethod");
                        string setValueMethod = GetInnerXml(element, "SetValueMethod");
                        string setItemsMethod = GetInnerXml(element, "SetItemsMethod");
                        string settingItemsMethod = GetInnerXml(element, "SettingItemsMethod");
                        string getItemsMethod = GetInnerXml(element, "GetItemsMethod");
                        string getPropertyMethod = GetInnerXml(element, "GetPropertyMethod");
                        string setPropertyMethod = GetInnerXml(element, "SetPropertyMethod");
                        string setRulesMethod = GetInnerXml(element, "SetRulesMethod");
                        string validationMethod = GetInnerXml(element, "ValidationMethod");
                        string saveStateMethod = GetInnerXml(element, "SaveStateMethod");
                        string loadStateMethod = GetInnerXml(element, "LoadStateMethod");

                        bool isSystem = false;
                        // FullName has the form "Name, Version=..., Culture=...,
                        // PublicKeyToken=...". It is split on commas, and the part holding
                        // PublicKeyToken is compared with the constant. The result depends only on
                        // the assembly, so it is the same for every attribute.
                        foreach (string assemblyName in controlAssembly.FullName.Split(','))
                        {
                            if (assemblyName.ToUpper().Contains("PUBLICKEYTOKEN"))
                            {
                                string[] nameParts = assemblyName.Split('=');
                                // The comparison is exact and case-sensitive against the constant.
                                // An unsigned assembly carries the token "null", so it never
                                // matches.
                                if (nameParts.Length == 2 && nameParts[1] == PUBLIC_TOKEN)
                                {
                                    isSystem = true;
                                    break;
                                }
                            }
                        }

                        //Get control methods.
                        XmlNodeList methodsNodeList = element.SelectNodes("Methods/Method");

                        //Get control implementation.
                        ControlTypeInfo controlType = new ControlTypeInfo();

                        // When the ID element is missing or not a valid GUID, Guid is left as the
                        // new instance holds it.
                        XmlNode idNode = element.SelectSingleNode("ID");
                        if (idNode != null)
                        {
                            Guid id;
                            if (GuidHelper.TryParse(idNode.InnerText, out id))
                            {
                                controlType.Guid = id;
                            }
                        }
                        controlType.Name = displayName;
                        controlType.DisplayName = name;
                        // Category is parsed case-insensitively. A missing Category element passes
                        // null and makes Enum.Parse throw, and an unknown name throws as well, so
                        // every definition that passes the Name check needs a valid Category.
                        controlType.Category = (ControlTypeCategory)Enum.Parse(typeof(ControlTypeCategory), category, true);
                        controlType.Group = group;
                        // Enum.IsDefined with a string is case-sensitive and accepts only one
                        // exact member name. A combined value such as "A, B", or different casing,
                        // leaves Flags untouched instead of failing.
                        if (!String.IsNullOrEmpty(flags) && Enum.IsDefined(typeof(ControlTypeFlags), flags))
                        {
                            controlType.Flags = (ControlTypeFlags)Enum.Parse(typeof(ControlTypeFlags), flags, true);
                        }
                        // Each list is cleared before filling, so it holds only entries from the
                        // XML and not whatever the new instance started with.
                        controlType.DataTypes.Clear();
                        foreach (string dataType in dataTypes)
                        {
                            // Data type names are matched ignoring case, but a name with no
                            // matching member throws and aborts the whole load.
                            controlType.DataTypes.Add((ControlDataType)Enum.Parse(typeof(ControlDataType), dataType, true));
                        }
                        controlType.Methods.Clear();
                        foreach (XmlElement method in methodsNodeList)
                        {
                            ControlTypeMethod controlMethod = new ControlTypeMethod();
                            controlMethod.Name = GetInnerXml(method, "Name");
                            controlMethod.DisplayName = GetInnerXml(method, "DisplayName");
                            controlMethod.Description = GetInnerXml(method, "Description");
                            // The ResultType attribute defaults to "None" when it is absent. This
                            // Enum.Parse call is case-sensitive, unlike the Category and DataType
                            // parses.
                            controlMethod.ReturnType = (MethodReturnType)Enum.Parse(typeof(MethodReturnType), GetInnerXml(method, "@ResultType") ?? "None");
                            XmlNodeList parameterList = method.SelectNodes("Parameters/Parameter");
                            foreach (XmlElement parameter in parameterList)
                            {
                                ControlTypeMethodParameter controlParameter = new ControlTypeMethodParameter();
                                controlParameter.Name = GetInnerXml(parameter, "Name");
                                controlParameter.DisplayName = GetInnerXml(parameter, "DisplayName");
                                controlParameter.Description = GetInnerXml(parameter, "Description");
                                // A missing IsRequired element gives null, which Convert.ToBoolean
                                // turns into false. "true" or "False" in any casing parse, and any
                                // other text throws FormatException.
                                controlParameter.IsRequired = Convert.ToBoolean(GetInnerXml(parameter, "IsRequired"));
                                // The DataType attribute defaults to "Text" when it is absent, and
                                // it is parsed case-sensitively.
                                controlParameter.DataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), (string)(GetInnerXml(parameter, "@DataType") ?? "Text"));
                                controlMethod.Parameters.Add(controlParameter);
                            }
                            controlType.Methods.Add(controlMethod);
                        }
                        controlType.Events.Clear();
                        foreach (string eventItem in events)
                        {
                            controlType.Events.Add(eventItem);
                        }
                        // An empty or missing DefaultEventName leaves DefaultEvent as the instance
                        // already has it, whereas the method names below are assigned even when
                        // null.
                        if (!String.IsNullOrEmpty(defaultEvent))
                        {
                            controlType.DefaultEvent = defaultEvent;
                        }
                        controlType.GetValueMethod = getValueMethod;
                        controlType.GetDefaultValueMethod = getDefaultValueMethod;
                        controlType.SetValueMethod = setValueMethod;
                        controlType.SetItemsMethod = setItemsMethod;
                        controlType.SettingItemsMethod = settingItemsMethod;
                        controlType.GetItemsMethod = getItemsMethod;
                        controlType.ExecuteMethod = executeMethod;
                        controlType.SetRulesMethod = setRulesMethod;
                        controlType.GetPropertyMethod = getPropertyMethod;
                        controlType.SetPropertyMethod = setPropertyMethod;
                        controlType.ValidationMethod = validationMethod;
                        controlType.SaveStateMethod = saveStateMethod;
                        controlType.LoadStateMethod = loadStateMethod;
                        controlType.Properties = properties;
                        controlType.Styles = styles;

                        ControlTypeImplementation implementation_ = GetNewImplemenation(implementation);
                        implementation_.IsSystem = isSystem;
                        // Each control type receives the complete file list built earlier, with
                        // support assemblies and the control assembly together, not just the files
                        // its own type needs.
                        implementation_.Files = GetControlTypeFiles(files);
                        controlType.Implementations.Add(implementation_);

                        controlTypes.Add(controlType);
                    }
                }
            }

            // The result can be empty when no attribute leads to a definition resource that has a
            // Name.
            return controlTypes;
        }

        /// <summary>
        /// Loads the specified assembly data into an Assembly.
        /// </summary>
        /// <param name="assemblyData">The assembly data.</param>
        /// <returns>A fully loaded Assembly object that can subsequent be used to get management information.</returns>
        private static Assembly LoadAssembly(byte[] assemblyData)
        {
            if (assemblyData == null || assemblyData.Length == 0)
            {
                throw new ArgumentOutOfRangeException("assemblyData");
            }
            // This is called on the same bytes several times: once per file in GetFileInfo, once
            // for the control assembly, and once per file for each control type in
            // GetControlTypeFiles.
            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Gets the inner XML of an element.
        /// </summary>
        /// <param name="element">The parent element.</param>
        /// <param name="path">The child element path.</param>
        /// <returns>The inner XML.</returns>
        private string GetInnerXml(XmlElement element, string path)
        {
            // Every node matched by the XPath contributes its inner XML in document order. For an
            // attribute path such as "@ResultType", the result is the attribute's text.
            XmlNodeList selectedNodes = element.SelectNodes(path);
            if (selectedNodes != null && selectedNodes.Count > 0)
            {
                StringBuilder innerXml = new StringBuilder();
                foreach (XmlNode selectedNode in selectedNodes)
                {
                    innerXml.Append(selectedNode.InnerXml);
                }
                return innerXml.ToString();
            }
            // Null means nothing matched, while an empty element gives "". Callers rely on this
            // difference to apply their ?? defaults.
            return null;
        }

        /// <summary>
        /// Gets the outer XML of an element.
        /// </summary>
        /// <param name="element">The parent element.</param>
        /// <param name="path">The child element path.</param>
        /// <returns>The outer XML.</returns>
        private string GetOuterXml(XmlElement element, string path)
        {
            XmlNodeList selectedNodes = element.SelectNodes(path);
            if (selectedNodes != null && selectedNodes.Count > 0)
            {
                StringBuilder outerXml = new StringBuilder();
                foreach (XmlNode selectedNode in selectedNodes)
                {
                    // Outer XML keeps each matched element's own tags, so "Properties" returns
                    // "<Properties>...</Properties>".
                    outerXml.Append(selectedNode.OuterXml);
                }
                return outerXml.ToString();
            }
            return null;
        }

        /// <summary>
        /// Gets the inner XML of an element as a list of strings.
        /// </summary>
        /// <param name="element">The parent element.</param>
        /// <param name="path">The child element path.</param>
        /// <returns>The inner XML list.</returns>
        private List<string> GetInnerXmlList(XmlElement element, string path)
        {
            // The list is never null. A path with no matches gives an empty list, and each match
            // adds one entry even if its text is empty.
            List<string> innerXmlList = new List<string>();
            XmlNodeList selectedNodes = element.SelectNodes(path);
            if (selectedNodes != null)
            {
                foreach (XmlNode selectedNode in selectedNodes)
                {
                    innerXmlList.Add(selectedNode.InnerXml);
                }
            }
            return innerXmlList;
        }

        /// <summary>
        /// Gets a control type implementation.
        /// </summary>
        /// <param name="controlFullName">The control full name.</param>
        /// <returns>A ControlTypeImplementation.</returns>
        private ControlTypeImplementation GetNewImplemenation(string controlFullName)
        {
            // Platform is always the ASP.NET constant, and IsSystem and Files are set afterwards
            // by the caller.
            return new ControlTypeImplementation
            {
                FullName = controlFullName,
                Platform = PLATFORM
            };
        }

        /// <summary>
        /// Gets information about a file (assembly) associated with a control type.
        /// </summary>
        /// <param name="assemblyData">The assembly data.</param>
        /// <returns>A ControlTypeFile.</returns>
        private FileInfo GetFileInfo(byte[] assemblyData)
        {
            if (assemblyData == null || assemblyData.Length == 0)
            {
                throw new ArgumentOutOfRangeException("assemblyData");
            }

            // The assembly is loaded only to find its manifest module's scope name, which supplies
            // the file name and extension.
            Assembly file = LoadAssembly(assemblyData);
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(file.ManifestModule.ScopeName);
            // For a scope name such as "Controls.dll", Name becomes "Controls" and the trimmed
            // Extension becomes "dll".
            string name = Path.GetFileNameWithoutExtension(fileInfo.Name);
            string extension = fileInfo.Extension.TrimStart(new char[] { '.' });

            return new FileInfo
            {
                Data = assemblyData,
                Extension = extension,
                Hash = GetFileHash(assemblyData),
                Name = name
            };
        }

        /// <summary>
        /// Gets file information for control files.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        private ControlTypeFileCollection GetControlTypeFiles(FileInfoCollection files)
        {
            ControlTypeFileCollection controlFiles = new ControlTypeFileCollection();
            // Order is the file's one-based position in files. Support assemblies are added in
            // input order and the control assembly last, so with two support assemblies the orders
            // are 1, 2 and 3.
            for (int key = 0; key < files.Count; key++)
            {
                FileInfo file = files[key];
                ControlTypeFile controlFile = new ControlTypeFile
                {
                    Hash = file.Hash,
                    Order = key + 1
                };

                Assembly assembly = LoadAssembly(file.Data);
                if (assembly != null)
                {
                    // The returned types are discarded. The call requires every exported type of
                    // the file to resolve, or an exception propagates out of LoadControlTypes.
                    assembly.GetExportedTypes();
                }

                controlFiles.Add(controlFile);
            }
            return controlFiles;
        }

        /// <summary>
        /// Gets the file hash.
        /// </summary>
        /// <param name="data">The file data.</param>
        /// <remarks>Defaults to MD5</remarks>
        /// <returns></returns>
        private string GetFileHash(byte[] data)
        {
            // MD5 yields 16 bytes, and each byte becomes two uppercase hex digits, so the hash is
            // always 32 characters. For example, byte 10 becomes "0A".
            using (MD5 md5 = MD5.Create())
            {
                var bytes = md5.ComputeHash(data);
                var sb = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    sb.Append(b.ToString("X2"));
                }
               return sb.ToString();
            }
        }

    }
}
