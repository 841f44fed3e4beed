/*
 * Holds the plugin types of one settings manager, mirroring EnvironmentFieldTypeCollection. Public
 * Add and Remove check and change the local list and then call the server, while the internal bool
 * overloads only set or clear Container and change the local list. Lookups walk the list in order,
 * comparing strings with the invariant culture ignoring case, by id, friendly name, type name or
 * the runtime type of each plugin's instance. Removal here checks the manager's own connection
 * state and leaves the list order as it is.
 */
using System;
using SourceCode.EnvironmentSettings.Client.Properties;
namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public class EnvironmentPluginTypeCollection : EnvironmentContainerCollection<EnvironmentContainerObject, 
        EnvironmentPluginType>
    {
        #region class members
        //settings manager
        private EnvironmentSettingsManager _environmentSettingsManager = null;
        #endregion

        #region constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="settingsManager"></param>
        public EnvironmentPluginTypeCollection(EnvironmentSettingsManager settingsManager) 
            : base(settingsManager) {}

        #endregion

        #region public methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeId"></param>
        /// <returns></returns>
        public override EnvironmentPluginType this[String pluginTypeId]
        {
            // Looks up by id, not by position; an unknown id gives null.
            get { return GetItemById(pluginTypeId); }
            set { GetItemById(pluginTypeId); }
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override EnvironmentPluginType this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        #endregion

        #region special internal properties

        //settings manager
        internal EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                // Parent, when it is a settings manager, replaces the cached value; otherwise the
                // value from the setter, or null, is returned.
                if (Parent is EnvironmentSettingsManager)
                    _environmentSettingsManager = Parent as EnvironmentSettingsManager;
                return _environmentSettingsManager;
            }
            set { _environmentSettingsManager = value; }
        }
        #endregion

        #region class methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newPluginType"></param>
        /// <returns></returns>
        public override int Add(EnvironmentPluginType newPluginType)
        {
            try
            {
                // Friendly names are unique ignoring case; a clash throws
                // Resources.errorDuplicatePluginType before the list changes.
                if (GetItemByFriendlyName(newPluginType.FriendlyName) != null)
                    throw new Exception(Resources.errorDuplicatePluginType);
                
                // The item is already in the local list when the server is called. If that call
                // throws, the item is taken back out of the local list and the exception propagates.
                int index = Add(newPluginType, true);

                try
                {
                    // The server is called whatever the connection state; a missing manager throws
                    // here and so also triggers the rollback.
                    if (EnvironmentSettingsManager != null)
                        EnvironmentSettingsManager.EnvironmentSettingsServer.AddPluginType(newPluginType);
                    else
                        throw new Exception(Resources.assertPluginTypeCollection);
                }
                catch
                {
                    Remove(newPluginType, true);
                    throw;
                }
                
                Sort();

                // The returned index is the append position before sorting: a fourth plugin type
                // returns 3 even if it sorts first.
                return index;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newPluginType"></param>
        /// <param name="internalAdd"></param>
        /// <returns></returns>
        internal int Add(EnvironmentPluginType newPluginType, bool internalAdd)
        {
            if (internalAdd)
            {
                // Container is set to the collection's parent before insertion, which is what lets
                // the item's EnvironmentSettingsManager property resolve.
                newPluginType.Container = Parent;

                int index = InnerList.Add(newPluginType);
                InnerList.Sort();
                return index;
            }

            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeToRemove"></param>
        /// <returns></returns>
        public bool RemovePluginType(EnvironmentPluginType pluginTypeToRemove)
        {
            try
            {
                // The item leaves the local list first and is not restored if the server call
                // throws; a missing manager throws only after that removal.
                Remove(pluginTypeToRemove, true);
                
                if (EnvironmentSettingsManager != null)
                {
                    // Uses the manager's connection state; offline, only the local list changes.
                    if (EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online) 
                    {
                        EnvironmentSettingsManager.EnvironmentSettingsServer.RemovePluginType(pluginTypeToRemove);
                    }
                }
                else
                    throw new Exception(Resources.assertPluginTypeCollection);
                    
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="item"></param>
        public override void Remove(EnvironmentPluginType item)
        {
            try
            {
                RemovePluginType(item);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginType"></param>
        /// <param name="isInternal"></param>
        internal bool Remove(EnvironmentPluginType pluginType, bool isInternal)
        {
            if (isInternal)
            {
                // Clears the container link and reports true even if the item was not listed.
                pluginType.Container = null;
                InnerList.Remove(pluginType);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        public override void RemoveAt(int index)
        {
            try
            {
                // A null entry at the given index is reported as ArgumentOutOfRangeException.
                if (this[index] == null)
                    throw new ArgumentOutOfRangeException(nameof(index));

                RemovePluginType(this[index]);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <param name="isInternal"></param>
        internal void RemoveAt(int index, bool isInternal)
        {
            // Removes by position and clears the container without contacting the server.
            if (isInternal)
            {
                (InnerList[index] as EnvironmentObject).Container = null;
                InnerList.RemoveAt(index);
            }
        }

        private int GetItemIndexByFriendlyName(String friendlyName)
        {
            // The counter is raised before each test, so it holds the 0-based position: a match on
            // the first item returns 0, and -1 means none.
            int count = -1;//index will goes by 0
            foreach (EnvironmentPluginType pluginType in this)
            {
                count++;
                if (pluginType.FriendlyName.Equals(friendlyName, StringComparison.InvariantCultureIgnoreCase))
                    return count;
            }
            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeName"></param>
        /// <returns></returns>
        protected override int GetItemIndexByName(String pluginTypeName)
        {
            // Matches TypeName, the class name CreatePluginInstance looks up, not the friendly
            // name.
            int count = -1;//index will goes by 0
            foreach (EnvironmentPluginType pluginType in this)
            {
                count++;
                if (pluginType.TypeName.Equals(pluginTypeName, StringComparison.InvariantCultureIgnoreCase))
                    return count;
            }
            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeName"></param>
        /// <returns></returns>
        public EnvironmentPluginType GetItemByName(String pluginTypeName)
        {
            // A negative index from the search becomes null.
            int index = GetItemIndexByName(pluginTypeName);
            if (index >= 0)
                return this[index];
            else
                return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeId"></param>
        /// <returns></returns>
        public EnvironmentPluginType GetItemById(String pluginTypeId)
        {
			// Returns the first id match in list order, or null.
			EnvironmentPluginType pluginTypeToReturn = null;

			foreach (EnvironmentPluginType pluginType in this)
			{
				if(pluginType.PluginTypeId.Equals(pluginTypeId, StringComparison.InvariantCultureIgnoreCase))
				{
					pluginTypeToReturn = pluginType;
					break;
				}
			}

			return pluginTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <returns></returns>
        public EnvironmentPluginType GetItemByFriendlyName(String friendlyName)
        {
			// Add uses this for its friendly-name uniqueness check; the first match in list order
			// wins.
			EnvironmentPluginType pluginTypeToReturn = null;

			foreach (EnvironmentPluginType pluginType in this)
			{
				if(pluginType.FriendlyName.Equals(friendlyName, StringComparison.InvariantCultureIgnoreCase))
				{
					pluginTypeToReturn = pluginType;
					break;
				}
			}

			return pluginTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public EnvironmentPluginType GetItemByType(Type type)
        {
            EnvironmentPluginType pluginTypeToReturn = null;
            foreach (EnvironmentPluginType pluginType in this)
            {
                // Reading PluginInstance builds each plugin as the search passes it, so a search
                // may load assemblies for every entry before the match; entries that fail to load
                // give null and are skipped. Only the exact runtime type matches.
                if (pluginType.PluginInstance != null &&
                    pluginType.PluginInstance.GetType().Equals(type))
                {
                    pluginTypeToReturn = pluginType;
                    break;
                }
            }
            return pluginTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public Object GetPluginByType(Type type)
        {
            // Null when no entry's plugin object has exactly the requested type.
            EnvironmentPluginType pluginType = GetItemByType(type);
            if (pluginType != null && pluginType.PluginInstance != null)
                return pluginType.PluginInstance;
            
            return null;
        }
        #endregion
    }
}
