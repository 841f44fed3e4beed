using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint
{
    /// <summary>
    /// Internal settings
    /// </summary>
    /// <remarks>
    /// This class contains information about internally used settings.
    /// </remarks>
    [Serializable]
    public class InternalSettings : IDisposable
    {
        /// <summary>
        /// The list on the current web. Lookups try it first, and writes only ever go to it.
        /// </summary>
        SettingsList _settingsList;
        /// <summary>
        /// The same list title on the root web of the same site collection. It is read as a
        /// fallback and never written.
        /// </summary>
        SettingsList _rootSettingsList;

        bool _isDisposed;

        K2SPContext context;
        K2SPContext context2;

        /// <summary>
        /// Creates a new InternalSettings object.
        /// </summary>
        public InternalSettings()
        {
            // Both contexts are elevated. The second one is moved to the root web, so both lists
            // come from one site collection.
            context = new K2SPContext();
            context.InitializeElevatedContext();
            _settingsList = new SettingsList(context, InternalNames.K2InternalListTitle);
            
            context2 = new K2SPContext();
            context2.InitializeElevatedContext();
            context2.Web = context2.Site.RootWeb;
            _rootSettingsList = new SettingsList(context2, InternalNames.K2InternalListTitle);
        }

        /// <summary>
        /// Creates a new InternalSettings object.
        /// </summary>
        /// <param name="siteURL">The site URL.</param>
        public InternalSettings(string siteURL)
        {
            context = new K2SPContext();
            context.InitializeElevatedContext(siteURL);
            _settingsList = new SettingsList(context, InternalNames.K2InternalListTitle);
            
            context2 = new K2SPContext();
            context2.InitializeElevatedContext(siteURL);
            context2.Web = context2.Site.RootWeb;
            _rootSettingsList = new SettingsList(context2, InternalNames.K2InternalListTitle);
        }

        /// <summary>
        /// Creates a new InternalSettings object.
        /// </summary>
        /// <param name="context">The context to use.</param>
        public InternalSettings(K2SPContext context)
        {
            // This context belongs to the caller and is not stored, so Dispose leaves it alone.
            // Only context2 is disposed.
            _settingsList = new SettingsList(context, InternalNames.K2InternalListTitle);

            context2 = new K2SPContext();
            // Uses the context's site if it has one, otherwise the site of its web, so a context
            // holding just a web still finds the root.
            if (context.Site != null)
                context2.Site = context.Site;
            else
                context2.Site = context.Web.Site;

            context2.Web = context2.Site.RootWeb;
            _rootSettingsList = new SettingsList(context2, InternalNames.K2InternalListTitle);
        }

        /// <summary>
        /// Initializes the settings list.
        /// </summary>
        public void Initialize()
        {
            _settingsList.InitializeList();
            // Seeds the flag only when it is missing, so running Initialize again never resets a
            // value already set to TRUE.
            CreateSettingLocal("ProcessPortal", "IsProcessPortalWeb", "FALSE");
        }

        /// <summary>
        /// Adds a new setting to the settings list.
        /// </summary>
        /// <param name="group">The group that the setting should be placed in.</param>
        /// <param name="key">The key associated with the setting.</param>
        /// <param name="value">The value to assign to the setting.</param>
        public void AddSetting(string group, string key, string value)
        {
           _settingsList.CreateListItem(group, key, value);
        }

        /// <summary>
        /// Add or updates a setting in the settings list.
        /// </summary>
        /// <param name="key">The key of the setting being updated.</param>
        /// <param name="value">The new value of the setting.</param>
        public void UpdateSetting(string key, string value)
        {
            // Throws only when the key is missing here but present on the root web. A key missing
            // everywhere still goes to UpdateListItem.
            if (ExistsOnCurrent(key))
                _settingsList.UpdateListItem(key, value);
            else
                throw new Exception("CreateSetting(key, value) not supported.");
        }

        /// <summary>
        /// Add or updates a setting in the settings list.
        /// </summary>
        /// <param name="group">The group of the setting being updated.</param>
        /// <param name="key">The key of the setting being updated.</param>
        /// <param name="value">The new value of the setting.</param>
        public void UpdateSetting(string group, string key, string value)
        {
            Setting setting = new Setting(group, key, value);

            // A setting found only on the root web gets a new local item, which then shadows the
            // root value. Root items are never changed.
            if (ExistsOnCurrent(group, key))
                _settingsList.UpdateListItem(setting);
            else
                _settingsList.CreateListItem(setting);
        }

        /// <summary>
        /// Determines if an item exists in the current list only.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ExistsOnCurrent(string key)
        {
            // False only for "inherited from root, absent locally". Absent from both lists counts
            // as true.
            if (_settingsList.GetListItem(key.Trim()) == null && _rootSettingsList.GetListItem(key.Trim()) != null)
                return false;
            return true;
        }

        /// <summary>
        /// Determines if an item exists in the current list only.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ExistsOnCurrent(string group, string key)
        {
            if (_settingsList.GetListItem(group.Trim(), key.Trim()) == null && _rootSettingsList.GetListItem(group.Trim(), key.Trim()) != null)
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether an item exists in any level of the hierarchy with the specified key.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>
        ///   <c>True</c> if the item exists; otherwise <c>False</c>.
        /// </returns>
        public bool ItemExists(string key)
        {
            if ((_settingsList.GetListItem(key.Trim()) == null) && (_rootSettingsList.GetListItem(key.Trim()) == null))
                return false;
            
            return true;
        }

        /// <summary>
        /// Determines whether an item exists in any level of the hierarchy with the specified key.
        /// </summary>
        /// <param name="group">The group holding the key.</param>
        /// <param name="key">The key to check for.</param>
        /// <returns>
        ///   <c>True</c> if the item exists; otherwise <c>False</c>.
        /// </returns>
        public bool ItemExists(string group, string key)
        {
            if ((_settingsList.GetListItem(group.Trim(), key.Trim()) == null) && (_rootSettingsList.GetListItem(group.Trim(), key.Trim()) == null))
                return false;
            
            return true;
        }

        /// <summary>
        /// Gets a setting value from the settings list at the current context level. If not found then it will attempt to 
        /// find the setting at the RooWeb level.
        /// </summary>
        public string GetValue(string key)
        {
            // Local first, then root, so a local item overrides the root one. Keys are trimmed; a
            // null Value comes back as "" rather than throwing.
            SPListItem item = _settingsList.GetListItem(key.Trim());

            if (item == null)
            {
                item = _rootSettingsList.GetListItem(key.Trim());
                
                if (item == null)
                    throw new Exception("The item for the key specified was not found.");
            }

            if (item["Value"] == null)
            {
                return "";
            }

            return item["Value"].ToString();
        }

        /// <summary>
        /// Gets a setting value from the settings list at the current context level. If not found then it will attempt to 
        /// find the setting at the RooWeb level.
        /// </summary>
        public string GetValue(string group, string key)
        {
            SPListItem item = _settingsList.GetListItem(group.Trim(), key.Trim());

            if (item == null)
            {
                item = _rootSettingsList.GetListItem(group.Trim(), key.Trim());

                if (item == null)
                    throw new Exception("The item for the key specified was not found.");
            }

            if (item["Value"] == null)
            {
                return "";
            }

            return item["Value"].ToString();
        }

        /// <summary>
        /// Gets a setting from the settings list.
        /// </summary>
        public Setting GetSetting(string key)
        {
            // Unlike GetValue, this reads the local list only and does not trim the key. A missing
            // item or a null column throws.
            SPListItem item = _settingsList.GetListItem(key);

            return new Setting(item["Title"].ToString(), item["Key"].ToString(), item["Value"].ToString());
        }

        /// <summary>
        /// Gets a collection of settings from the current context level only.
        /// </summary>
        public Setting[] GetSettings(string group)
        {
            // Local list only; settings defined solely on the root web are not returned. Any null
            // Title, Key or Value throws.
            SPListItemCollection items = _settingsList.GetListItems(group);
            List<Setting> settings = new List<Setting>(items.Count);

            foreach (SPListItem item in items)
            {
                settings.Add(new Setting(item["Title"].ToString(), item["Key"].ToString(), item["Value"].ToString()));
            }

            return settings.ToArray();
        }

        /// <summary>
        /// Create a setting only at the current context level.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void CreateSettingLocal(string group, string key, string value)
        {
            Setting setting = new Setting(group, key, value);

            // Never overwrites: an existing local item keeps its value, and the root list is not
            // consulted.
            if (!ItemExistsLocal(group, key))
                _settingsList.CreateListItem(setting);
        }

        /// <summary>
        /// Determines whether an item exists in local context level with the specified key.
        /// </summary>
        /// <param name="key">The setting key.</param>
        /// <returns>
        ///   <c>True</c> if the item exists; otherwise <c>False</c>.
        /// </returns>
        public bool ItemExistsLocal(string key)
        {
            if (_settingsList.GetListItem(key.Trim()) == null)
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether an item exists in the local context list with the specified key.
        /// </summary>
        /// <param name="group">The group holding the key.</param>
        /// <param name="key">The key to check.</param>
        /// <returns>
        ///   <c>True</c> if the item exists; otherwise <c>False</c>.
        /// </returns>
        public bool ItemExistsLocal(string group, string key)
        {
            if (_settingsList.GetListItem(group.Trim(), key.Trim()) == null)
                return false;
            
            return true;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Guarded so that calling Dispose twice does not dispose the contexts again.
            if (!_isDisposed)
            {
                if (context != null)
                    context.Dispose();
                if (context2 != null)
                    context2.Dispose();
                
                _isDisposed = true;
            }
        }
    }
}
