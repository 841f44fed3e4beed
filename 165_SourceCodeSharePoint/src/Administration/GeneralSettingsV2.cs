using SourceCode.SharePoint.Diagnostics;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// Provides a programming interface for K2 General Settings.
    /// </summary>
    public class GeneralSettingsV2
    {
        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettingsV2"/> class.
        /// </summary>
        public GeneralSettingsV2()
        {
            // The constructor reads the settings list and the installed product straight away, so
            // creating an instance needs admin context access.
            Initialize();
        }

        /// <summary>
        /// Destructor for the object.
        /// </summary>
        ~GeneralSettingsV2()
        {
        }

        /// <summary>
        /// Initializes the internal list object off the K2SPContext.
        /// </summary>
        private void Initialize()
        {
            _spObject.InitializeAdminContext();
            // The UI culture is captured once here and reused when product labels are compared
            // below.
            _cultInfo = Thread.CurrentThread.CurrentUICulture;
            // I know this looks like magic, but the settings list is a hidden list
            _settingsList = new SettingsList(_spObject, "_A6430182-74DE-4387-BEDB-2BCD34AE4337");
            // Detection depends on the current culture: the stored value must equal the localized
            // label, for example "K2 belbera" for K2BelbeRa. If nothing matches,
            // InstalledProduct keeps its previous value, which is Unknown on first load.
            GetInstalledProduct();
        }

        private void GetInstalledProduct()
        {
            SPListItem item = _settingsList.GetListItem("InstalledProduct");
            if (item != null)
            {
                foreach (string productType in Enum.GetNames(typeof(ProductType)))
                {
                    // Labels are looked up by name as "label" plus the enum name, so each enum
                    // member needs a matching resource key.
                    if (resources.ResourceManager.GetString("label" + productType, _cultInfo) == Convert.ToString(item["Value"]))
                    {
                        InstalledProduct = (ProductType)Enum.Parse(typeof(ProductType), productType);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Refresh's the settings list.
        /// </summary>
        public void Refresh()
        {
            // To be used after changing settings using the API's.
            Initialize();
        }


        /// <summary>
        /// Adds a setting with the specified key and value.
        /// </summary>
        /// <param name="group">The group for this setting</param>
        /// <param name="key">The key for the item to be updated.</param>
        /// <param name="value">The value that will be assigned to the setting.</param>
        public void AddSetting(string group, string key, string value)
        {
            _settingsList.CreateListItem(group, key, value);
        }

        /// <summary>
        /// Updates an existing setting if the key is found.
        /// </summary>
        /// <param name="key">The key for the item to be updated.</param>
        /// <param name="value">The value that will be assigned to the setting.</param>
        public void UpdateSetting(string key, string value)
        {
            _settingsList.UpdateListItem(key, value);
        }

        /// <summary>
        /// Updates an existing setting if the key is found.
        /// </summary>
        /// <param name="key">The key for the item to be updated.</param>
        /// <param name="value">The value that will be assigned to the setting.</param>
        public void UpdateSetting(string group, string key, string value)
        {
            Setting setting = new Setting(group, key, value);
            _settingsList.UpdateListItem(setting);
        }

        /// <summary>
        /// Deletes a setting from the list based on the key specified.
        /// </summary>
        /// <param name="key">The key for the item.</param>
        [Obsolete]
        public void DeleteSetting(string key)
        {
            _settingsList.DeleteListItem(key);
        }

        /// <summary>
        /// Deletes a setting from the list based on the key specified.
        /// </summary>
        /// <param name="key">The key for the item.</param>
        public void DeleteSetting(string group, string key)
        {
            _settingsList.DeleteListItem(group, key);
        }

        /// <summary>
        /// Checks to see if an existing setting with the specified key exists.
        /// </summary>
        /// <param name="key">The key for the setting.</param>
        /// <returns>If setting exists, returns true.</returns>
        [Obsolete]
        public bool ItemExists(string key)
        {
            // The key is trimmed before the lookup, so keys with leading or trailing spaces match
            // their trimmed form.
            if (_settingsList.GetListItem(key.Trim()) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks to see if an existing setting with the specified key exists.
        /// </summary>
        /// <param name="key">The key for the setting.</param>
        /// <returns>If setting exists, returns true.</returns>
        public bool ItemExists(string group, string key)
        {
            if (_settingsList.GetListItem(group.Trim(), key.Trim()) != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Retrieves a setting based on the key supplied.
        /// </summary>
        /// <param name="key">The key for the setting.</param>
        /// <returns>Returns the value for the setting requested.</returns>
        public string GetValue(string key)
        {
            // Throws when the key is missing rather than returning null. A null Value throws
            // NullReferenceException.
            SPListItem item = _settingsList.GetListItem(key.Trim());
            if (item == null)
                throw new Exception("The item for the key specified was not found.");

            return item["Value"].ToString();
        }

        /// <summary>
        /// Retrieves a setting based on the key supplied.
        /// </summary>
        /// <param name="key">The key for the setting.</param>
        /// <returns>Returns the value for the setting requested.</returns>
        public Setting GetSetting(string key)
        {
            // The key is not trimmed here, unlike GetValue and ItemExists. A missing item throws
            // NullReferenceException while the message is built.
            SPListItem item = _settingsList.GetListItem(key);
            string errMsg = string.Format("The value '{0} - {1}' in the K2 Settings list item must not be empty, check the Dorveren log for errors.", item["Title"].ToString(), item["Key"].ToString());

            if (item["Value"] == null)
            {
                throw new Exception(errMsg);
            }

            // The same variable now holds the setting's value, not an error text.
            errMsg = item["Value"].ToString();

            return new Setting(item["Title"].ToString(), item["Key"].ToString(), errMsg);
        }

        /// <summary>
        /// Retrieves a setting based on the key supplied.
        /// </summary>
        /// <param name="key">The key for the setting.</param>
        /// <returns>Returns the value for the setting requested.</returns>
        public Setting GetSetting(string group, string key)
        {
            // A missing group and key pair throws NullReferenceException when the message is
            // formatted.
            SPListItem item = _settingsList.GetListItem(group, key);
            string errMsg = string.Format("The value '{0} - {1}' in the K2 Settings list item must not be empty, check the Dorveren log for errors.", item["Title"].ToString(), item["Key"].ToString());

            if (item["Value"] == null)
            {
                throw new Exception(errMsg);
            }

            errMsg = item["Value"].ToString();

            return new Setting(item["Title"].ToString(), item["Key"].ToString(), errMsg);
        }

        #region Private Methods

        /// <summary>
        /// Returns a collection of Setting objects.
        /// </summary>
        /// <returns>Returns a SettingCollection.</returns>
        private SettingCollection GetSettings()
        {
            SPListItemCollection items = _settingsList.Items;
            SettingCollection settings = new SettingCollection();

            foreach (SPListItem item in items)
            {
                // Any item with a null Title, Key or Value throws here.
                settings.Add(new Setting(item["Title"].ToString(), item["Key"].ToString(), item["Value"].ToString()));
            }

            return settings;
        }

        /// <summary>
        /// Returns a collection of Setting objects based on a group or category of setting names.
        /// </summary>
        public Setting[] GetSettings(string group)
        {
            SPListItemCollection items = _settingsList.GetListItems(group);
            List<Setting> retVal = null;
            // A null or empty result gives an empty array, never null.
            if (items == null || items.Count.Equals(0))
            {
                retVal = new List<Setting>(0);
            }
            else
            {
                retVal = new List<Setting>(items.Count);

                foreach (SPListItem item in items)
                {
                    retVal.Add(new Setting(item["Title"].ToString(), item["Key"].ToString(), item["Value"].ToString()));
                }
            }

            return retVal.ToArray();
        }

        #endregion Private Methods

        #endregion Methods

        #region Variables

        /// <summary>
        /// Local instance of K2SPContext.
        /// </summary>
        private K2SPContext _spObject = new K2SPContext();

        private SettingsList _settingsList;
        private CultureInfo _cultInfo;
        private SettingCollection _settings;

        #endregion Variables


        #region Properties

        /// <summary>
        /// Returns the K2SPObject for the class.
        /// </summary>
        public K2SPContext Context
        {
            get { return _spObject; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Setting"/> for this instance.
        /// </summary>
        /// <value>The settings.</value>
        public SettingCollection Settings
        {
            get
            {
                // An empty cached collection is treated as unloaded and fetched again on each
                // access.
                if (_settings == null || _settings.Count == 0)
                    _settings = GetSettings();
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        /// <summary>
        /// Stays Unknown when no InstalledProduct item exists or no label matches.
        /// </summary>
        private ProductType _installedProduct = ProductType.Unknown;

        /// <summary>
        /// Gets or sets the installed product.
        /// </summary>
        /// <value>The installed product.</value>
        public ProductType InstalledProduct
        {
            get { return _installedProduct; }
            set { _installedProduct = value; }
        }

        #endregion Properties


        #region Enumeration

        /// <summary>
        /// Enumeration to determine the product installed on this install.  
        /// Use this as a means to determine what ui and functionality will be available.
        /// </summary>
        public enum ProductType
        {
            /// <summary>
            /// Unknown Product
            /// </summary>
            Unknown,
            /// <summary>
            /// K2 belbera product.
            /// </summary>
            K2BelbeRa,
            /// <summary>
            /// K2 BlackPoint Product
            /// </summary>
            K2BlackPoint,
            /// <summary>
            /// K2 blackjax Product
            /// </summary>
            K2BlackJax
        }

        #endregion Enumeration
    }
}
