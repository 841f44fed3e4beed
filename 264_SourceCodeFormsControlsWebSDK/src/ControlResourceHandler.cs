/*
 * Finds the resource files that control types declare through an embedded XML definition, deploys
 * them into the web application and tracks what was deployed. Initialize creates the tracker and
 * deployer and walks every control type known to the explorer. For each control's runtime type it
 * deploys resources for the whole base-class chain, base classes first, and it synchronizes the
 * tracker at the end. A set of type names shared across calls keeps any type from being processed
 * twice. One shared instance is reached through Instance, and Initialize runs only once until
 * Reset is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
namespace SourceCode.Forms.Controls.Web.SDK
{
    public class ControlResourceHandler
    {
        private const string DEFAULT_THEME_PATH = "~/Styles/Themes";
        private const string LOGFILE_PREFIX = "ControlResourceHandler";

        /// <summary>
        /// Holds the full names of types already processed, compared ordinally, so that base
        /// classes shared by many controls are deployed once.
        /// </summary>
        private HashSet<string> _resourcesAddedForType;
        private IResourceTracker _tracker;
        private IResourceDeployer _deployer;

        private static ControlResourceHandler _instance;
        private bool _isInitialized;

        /// <summary>
        /// Because this is static and is set only while still null, a value assigned before the
        /// first instance is built is kept.
        /// </summary>
        internal static IConfigurationManager ConfigurationManager { get; set; }

        internal string ThemeInstallationDirectory { get; set; }

        internal ILogging Logger { get; set; }

        /// <summary>
        /// Factory for the tracker, set to a default in the constructor. Initialize calls this
        /// factory and the deployer factory, so both can be replaced before that call.
        /// </summary>
        internal Func<IResourceTracker> GetResourceTracker { get; set; }

        private static IResourceTracker DefaultGetResourceTracker() => new ResourceTracker(HttpRuntime.AppDomainAppPath);

        internal Func<IResourceDeployer> GetResourceDeployer { get; set; }

        private static IResourceDeployer DefaultGetResourceDeployer() => new ResourceDeployer();

        private ControlResourceHandler()
        {
            GetResourceTracker = DefaultGetResourceTracker;
            GetResourceDeployer = DefaultGetResourceDeployer;
            _resourcesAddedForType = new HashSet<string>(StringComparer.Ordinal);
            Logger = new Utilities.Logging(LOGFILE_PREFIX);
            if (ConfigurationManager == null)
            {
                ConfigurationManager = new ConfigurationManagerProvider();
            }

            // A missing app setting falls back to the default themes folder, and the result is
            // mapped to a physical directory that is used to recognise theme resources.
            var themeInstallationFolder = ConfigurationManager.AppSettings["Forms.Less.ThemeInstallationFolder"] ?? DEFAULT_THEME_PATH;
            ThemeInstallationDirectory = DirectoryHelper.MapVirtualPath(themeInstallationFolder);
        }

        public void LoadPreviousState()
        {
        }

        public void Reset()
        {
            // Runs only while initialized, and it drops the shared instance so that the next
            // Instance call builds a fresh handler with an empty type set.
            AttemptMethod(false, () =>
            {
                _instance = null;
            });
        }

        /// <summary>
        /// Runs the action only when the flag differs from the target state and then sets the flag.
        /// If the action throws, the flag is left unchanged, so a later call runs the action again.
        /// </summary>
        private void AttemptMethod(bool finalState, Action functionToExecute)
        {
            if (_isInitialized == finalState)
            {
                return;
            }
            functionToExecute();
            _isInitialized = finalState;
        }

        public void Initialize(ControlTypeExplorer controlExplorer)
        {
            AttemptMethod(true, () =>
            {
                // Both the tracker and the deployer must exist before FindAndDeployResources runs,
                // because it uses both of them.
                _tracker = GetResourceTracker();
                _deployer = GetResourceDeployer();
                foreach (ControlTypeInfo controlType in controlExplorer.ControlTypes)
                {
                    IControl control = ControlUtils.Instance.RetrieveControl(controlType.FullName, controlExplorer, controlType.IsCustomControl ? controlType : null);
                    if (control != null)
                    {
                        Type type = control.GetType();
                        FindAndDeployResources(type);
                    }
                }
                _tracker.Synchronize();
            });
        }

        public void FindAndDeployResources(Type type)
        {
            if (_resourcesAddedForType.Contains(type.FullName))
            {
                return;
            }
            // The recursion reaches the base type first, so resources of the base class are
            // deployed and tracked before those of the derived type. A type with no base type,
            // such as System.Object or an interface, is neither processed nor recorded.
            Type baseType = type.BaseType;
            if (baseType == null)
            {
                return;
            }
            FindAndDeployResources(baseType);
            List<ResourceItem> resourceItems = RetrieveResourcesDefinedFromType(type);
            if (resourceItems != null)
            {
                _tracker.AddRange(_deployer.Deploy(GetAppDomainAppPath(), resourceItems, type));
            }
            _resourcesAddedForType.Add(type.FullName);
        }

        public List<ResourceItem> RetrieveResourcesDefinedFromType(Type type)
        {
            Assembly address = type.Assembly;
            string text = null;
            // With inherit set to false, only attributes declared on this type itself are read;
            // base types get their own pass through the recursion. The first attribute with a
            // non-null DefinitionResource value gives the manifest resource name.
            object[] customAttributes = type.GetCustomAttributes(typeof(ResourceDefinitionAttribute), inherit: false);
            foreach (object obj in customAttributes)
            {
                if (obj is ResourceDefinitionAttribute)
                {
                    PropertyInfo property = obj.GetType().GetProperty("DefinitionResource", BindingFlags.Instance | BindingFlags.Public);
                    if (property != null)
                    {
                        object value = property.GetValue(obj, null);
                        if (value != null)
                        {
                            text = (string)value;
                            break;
                        }
                    }
                }
            }
            List<ResourceItem> result;
            if (!string.IsNullOrEmpty(text))
            {
                // An unknown resource name yields a null stream and therefore an empty list, while
                // a type with no attribute returns null.
                using (Stream resourceDefinitionStream = address.GetManifestResourceStream(text))
                {
                    result = GetResourceItemsFromResourceStream(resourceDefinitionStream, type.FullName);
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        public List<ResourceItem> GetResourceItemsFromResourceStream(Stream resourceDefinitionStream, string typeFullName)
        {
            if (resourceDefinitionStream != null)
            {
                XmlDocument xmlDocument = Management.XmlHelper.CreateXmlDocument(resourceDefinitionStream);
                XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode("Resources");
                if (xmlNode != null)
                {
                    string defaultNameSpace = string.Empty; ;
                    XmlAttribute namedItem = (XmlAttribute)xmlNode.Attributes.GetNamedItem("DefaultNamespace");
                    // Without a DefaultNamespace attribute the whole definition is rejected: a
                    // warning is logged and an empty list is returned.
                    if (namedItem != null)
                    {
                        defaultNameSpace = namedItem.Value;
                    }
                    else
                    {
                        Logger.Log("No 'DefaultNamespace' specified for Type", EventLogEntryType.Warning, typeFullName);
                        return new List<ResourceItem>();
                    }
                    List<ResourceItem> list = ResourceItem.ParseResourceNodes(xmlNode.SelectNodes("Resource"), defaultNameSpace);
                    Logger.Log("Resource definitions loaded for Type", EventLogEntryType.Information, typeFullName);
                    list.ForEach(ResourceItemPostProcessing);
                    Logger.Log("Resource item post-processing completed for Type", EventLogEntryType.Information, typeFullName);
                    return list;
                }
            }
            return new List<ResourceItem>();
        }

        private void ResourceItemPostProcessing(ResourceItem resourceItem)
        {
            // When DirectoryHelper identifies the mapped target directory as a theme directory
            // under ThemeInstallationDirectory, the item is marked as a theme resource, replacing
            // the realm that came from the XML.
            if (DirectoryHelper.IsThemeDirectory(DirectoryHelper.MapVirtualPath(resourceItem.TargetPath), ThemeInstallationDirectory, out string theme))
            {
                resourceItem.StyleRealm = StyleRealm.Theme;
                resourceItem.Theme = theme;
            }
        }

        public static ControlResourceHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ControlResourceHandler();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Physical path of the application root, which is passed to the deployer as the install
        /// path.
        /// </summary>
        private static string GetAppDomainAppPath() => DirectoryHelper.MapVirtualPath("~");
    }
}
