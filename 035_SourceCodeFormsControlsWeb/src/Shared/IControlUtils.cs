/*
 * Declares the contract for helpers that web form controls use to register scripts and stylesheets
 * on an ASP.NET page, read assembly file versions, look up controls and property configurations by
 * full name, and apply properties and styles to controls. The bundle maps and the UseBundledFiles
 * flag are exposed as properties for implementations to back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using System.Reflection;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IControlUtils
    {
        bool UseBundledFiles { get; }
        Dictionary<string, string> ControlCssBundles { get; set; }
        Dictionary<string, string> ControlJsBundles { get; set; }

        string GetAssemblyFileVersion(Type assemblyType);
        string GetAssemblyFileVersion(Assembly assembly);
        void EnsureLegacyControlResourcesForDesigner(Page page, List<string> loadedDesignTimeCode, List<string> loadedStyleSheetPath, IControl control);
        void EnsureClientStylesheets(Page page, Type type, Dictionary<string, string> formattingPaths);
        void EnsureClientScripts(Page page, Type type, Dictionary<string, string> codePaths);
        Type GetResourceType(Type controlType, string resourceName);
        /// <summary>
        /// The explorer argument is optional, so a caller may pass only the full name; the
        /// three-argument overload also takes a ControlTypeInfo and requires an explorer.
        /// </summary>
        IControl RetrieveControl(string fullName, ControlTypeExplorer explorer = null);
        IControl RetrieveControl(string fullName, ControlTypeExplorer explorer, ControlTypeInfo controlTypeInfo);
        void EnsureControlAssembliesLoaded(ControlTypeExplorer explorer = null);
        IPropertyConfiguration RetrievePropertyConfigurationControl(string fullName);
        void ApplyProperties(Control control, PropertyCollection propertiesCollection);
        void ApplyStyles(IControl control, string styleXml);
        bool RegisterJavaScript(Page page, string path);
        /// <summary>
        /// When omitted, convertToRootedUrl defaults to true and assemblyType to null.
        /// </summary>
        bool RegisterJavaScript(Page page, string path, bool addFileVersion, bool validateExists, bool convertToRootedUrl = true, Type assemblyType = null);
        bool HasJavaScript(Page page, string path);
        bool IsScriptRegisteredInHeader(HtmlHead header, string path);
        bool RegisterStyleSheet(Page page, string path);
        bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, Type assemblyType = null);
        /// <summary>
        /// Only this overload takes asImport, and here convertToRootedUrl has no default and must
        /// be passed.
        /// </summary>
        bool RegisterStyleSheet(Page page, string path, bool addFileVersion, bool validateExists, bool asImport, bool convertToRootedUrl, Type assemblyType = null);
        bool HasStyleSheet(Page page, string path);

        string GetCustomControlScriptPath(string controlName, string controlVersion, string scriptFileName);
        void ClearControlAssemblies();
        /// <summary>
        /// The loader receives both control type descriptions and a file collection.
        /// </summary>
        void LoadControlAssemblies(IEnumerable<ControlTypeInfo> controlTypes, FileInfoCollection files);
    }
}
