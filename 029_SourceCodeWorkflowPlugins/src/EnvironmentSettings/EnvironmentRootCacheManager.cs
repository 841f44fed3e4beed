/*
 * Caches the child object-browser plugins and the field containers that the environment plugin
 * shows. Plugin root items are keyed by plugin type name, and field containers by field id.
 * ClearCache drops both dictionaries at once, and lookups evict and rebuild any entry whose item
 * is disposed. A field type id is resolved to a plugin type, whose plugin is either reused or
 * instantiated from its assembly and given the environment plugin's context, window handle and
 * filter. Field values are read from the current environment of the owning plugin's settings
 * manager.
 */
using System;
using System.Collections.Generic;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Configuration;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.EnvironmentSettings
{
    internal sealed class EnvironmentRootCacheManager
    {
        /// <summary>
        /// Field containers keyed by field id; each entry is added by CreateNewRootItem.
        /// </summary>
        private Dictionary<string, ObjectBrowserItem> _fieldRootCache;

        /// <summary>
        /// Root items of child plugins keyed by plugin type name. The plugin itself is reached
        /// through the root's ObjectBrowserPlugin.
        /// </summary>
        private Dictionary<string, ObjectBrowserItem> _pluginRootCache;

        private EnvironmentPlugin _environmentPlugin;

        #region Constructors

        public EnvironmentRootCacheManager()
        {
            _pluginRootCache = new Dictionary<string, ObjectBrowserItem>();
            _fieldRootCache = new Dictionary<string, ObjectBrowserItem>();
        }

        public EnvironmentRootCacheManager(EnvironmentPlugin environmentPlugin) : this()
        {
            _environmentPlugin = environmentPlugin;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Recreated if null. Because ClearCache swaps in a new dictionary, a reference held from
        /// before a clear still shows the old entries.
        /// </summary>
        internal Dictionary<string, ObjectBrowserItem> EnvironmentPluginRoots
        {
            get
            {
                if (_pluginRootCache == null)
                {
                    _pluginRootCache = new Dictionary<string, ObjectBrowserItem>();
                }
                return _pluginRootCache;
            }
        }

        /// <summary>
        /// Creates a standalone EnvironmentPlugin when none was passed in. GetPlugin goes through
        /// this property, while GetField reads the field directly and returns null in that case.
        /// </summary>
        public EnvironmentPlugin EnvironmentPlugin
        {
            get
            {
                if (_environmentPlugin == null)
                {
                    _environmentPlugin = new EnvironmentPlugin();
                }
                return _environmentPlugin;
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns null when there is no owning plugin, no manager or no current environment.
        /// Otherwise it indexes the current environment's fields by id.
        /// </summary>
        private EnvironmentField GetField(string fieldId)
        {
            if (_environmentPlugin != null &&_environmentPlugin.EnvironmentSettingsManager != null && _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment != null)
            {
                return _environmentPlugin.EnvironmentSettingsManager.CurrentEnvironment.EnvironmentFields[fieldId];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Empties the field list and items of each cached EnvironmentPluginRoot but keeps the
        /// roots cached. Other root types are left unchanged.
        /// </summary>
        internal void ClearPluginFields()
        {
            foreach (ObjectBrowserItem bitem in _pluginRootCache.Values)
            {
                if (bitem is EnvironmentPluginRoot)
                {
                    EnvironmentPluginRoot root = bitem as EnvironmentPluginRoot;
                    root.EnvironmentFields.Clear();
                    root.Items.Clear();
                }
            }
        }

        /// <summary>
        /// Replaces both dictionaries instead of clearing them, and does not dispose the cached
        /// items.
        /// </summary>
        internal void ClearCache()
        {
            _pluginRootCache = new Dictionary<string, ObjectBrowserItem>();
            _fieldRootCache = new Dictionary<string, ObjectBrowserItem>();
        }

        /// <summary>
        /// Only an EnvironmentPluginRoot can build a container. For any other root type, nothing is
        /// cached and null is returned. Add throws on an id that is already present, so callers
        /// remove stale entries first.
        /// </summary>
        private ObjectBrowserItem CreateNewRootItem(string fieldId, string fieldTypeId)
        {
            ObjectBrowserItem pluginRoot = null;
            ObjectBrowserPlugin plugin = GetPlugin(fieldTypeId);
            if (plugin.RootItem is EnvironmentPluginRoot)
            {
                pluginRoot = (plugin.RootItem as EnvironmentPluginRoot).CreateNewFieldContainer(GetField(fieldId));
                _fieldRootCache.Add(fieldId, pluginRoot);
            }
            return pluginRoot;
        }

        /// <summary>
        /// Removing an id that is not cached does nothing.
        /// </summary>
        internal void RemoveRootItem(string fieldId)
        {
            if (_fieldRootCache.ContainsKey(fieldId))
            {
                _fieldRootCache.Remove(fieldId);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// A cached container is returned unless it is disposed. A disposed one is removed and
        /// rebuilt, and an uncached id is built directly. For example, an id cached with a disposed
        /// item is removed, then CreateNewRootItem adds a fresh container under the same id.
        /// </summary>
        internal ObjectBrowserItem GetRootItem(string fieldId, string fieldTypeId)
        {
            ObjectBrowserItem root = null;
            if (_fieldRootCache.ContainsKey(fieldId))
            {
                if (_fieldRootCache[fieldId].IsDisposed)
                {
                    _fieldRootCache.Remove(fieldId);
                }
                else
                {
                    root = _fieldRootCache[fieldId];
                }

                if (root == null)
                {
                    root = CreateNewRootItem(fieldId, fieldTypeId);
                }
            }
            else
            {
                root = CreateNewRootItem(fieldId, fieldTypeId);
            }
            // The field instance and caption are reset on every call, so reused containers show
            // the current environment's field. With no current environment the field is not
            // found, and the container keeps its caption.
            if (root is EnvironmentPluginField)
            {
                EnvironmentPluginField epf = root as EnvironmentPluginField;
                epf.EnvironmentFieldInstance = GetField(fieldId);
                if (epf.EnvironmentFieldInstance != null)
                {
                    root.Text = epf.EnvironmentFieldInstance.DisplayName;
                }
            }
            return root;
        }

        /// <summary>
        /// Resolves in two steps: the field type id gives the field type, and its PluginTypeId
        /// gives the registered plugin type.
        /// </summary>
        internal ObjectBrowserPlugin GetPlugin(string fieldTypeId)
        {
            EnvironmentFieldType fieldType = EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentFieldTypes.GetItemById(fieldTypeId);
            EnvironmentPluginType pluginType = EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemById(fieldType.PluginTypeId);
            return GetPlugin(pluginType);
        }
        internal ObjectBrowserPlugin GetPlugin(Type pluginType)
        {
            EnvironmentPluginType environmentPluginType = EnvironmentPlugin.EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemByType(pluginType);
            return GetPlugin(environmentPluginType);
        }

        /// <summary>
        /// A disposed root is evicted first, so a new plugin is created for it. A reused plugin
        /// gets the current context, window handle and filter. A new one also gets the site and, if
        /// its root is an EnvironmentPluginRoot, a link back to the owning plugin. An instance that
        /// is not an ObjectBrowserPlugin yields null and is not cached.
        /// </summary>
        internal ObjectBrowserPlugin GetPlugin(EnvironmentPluginType pluginType)
        {
            ObjectBrowserPlugin plugin = null;

            // Detach plugin
            if ( _pluginRootCache.ContainsKey(pluginType.TypeName) && _pluginRootCache[pluginType.TypeName].IsDisposed)
            {
                _pluginRootCache.Remove(pluginType.TypeName);
            }

            if ( _pluginRootCache.ContainsKey(pluginType.TypeName ))
            {
                plugin = _pluginRootCache[pluginType.TypeName].ObjectBrowserPlugin;
                plugin.Context            = EnvironmentPlugin.Context;
                plugin.WindowHandle       = EnvironmentPlugin.WindowHandle;
                plugin.Filter             = EnvironmentPlugin.Filter;
            }
            else
            {
                // Instantiates the plugin from the type's friendly name, type name and assembly.
                PluginElement pi = new PluginElement(pluginType.FriendlyName,pluginType.TypeName, pluginType.PluginAssembly);
                if ( pi.Instance is ObjectBrowserPlugin )
                {
                    plugin                    = pi.Instance as ObjectBrowserPlugin;
                    plugin.Context            = EnvironmentPlugin.Context;
                    plugin.Site               = EnvironmentPlugin.Site;
                    plugin.WindowHandle       = EnvironmentPlugin.WindowHandle;
                    plugin.Filter             = EnvironmentPlugin.Filter;
                    if (plugin.RootItem is EnvironmentPluginRoot)
                    {
                        (plugin.RootItem as EnvironmentPluginRoot).EnvironmentPlugin = EnvironmentPlugin;
                    }

                    _pluginRootCache.Add(pluginType.TypeName, plugin.RootItem);
                }
            }

            return plugin;
        }
        #endregion
    }

}
