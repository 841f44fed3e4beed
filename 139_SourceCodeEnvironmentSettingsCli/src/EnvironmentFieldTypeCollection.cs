/*
 * Holds the field types of one settings manager and keeps the local list and the server in step.
 * The public Add, Remove and RemoveAt check and change the local list and then call the server,
 * while the internal overloads that take a bool touch only the local list, setting or clearing
 * each item's Container. Lookups walk the list in order and compare strings with the invariant
 * culture ignoring case: by id, by type name (FieldType), by friendly name (FieldName), or by the
 * runtime type of each entry's FieldInstance.
 */
using System;
using SourceCode.EnvironmentSettings.Client.Properties;
namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// 
    /// </summary>
    [Serializable]
    public class EnvironmentFieldTypeCollection : EnvironmentContainerCollection<EnvironmentContainerObject, EnvironmentFieldType>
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
        public EnvironmentFieldTypeCollection(EnvironmentSettingsManager settingsManager) 
            : base(settingsManager)	{}

        #endregion

        #region public methods
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldTypeId"></param>
        /// <returns></returns>
        public override EnvironmentFieldType this[String fieldTypeId]
        {
            // Looks the item up by id rather than by position; an unknown id gives null.
            get { return GetItemById(fieldTypeId); }
            set { GetItemById(fieldTypeId); }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override EnvironmentFieldType this[int index]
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
                // Whenever Parent is a settings manager it replaces the cached value; otherwise
                // whatever the setter stored, or null, is returned.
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
        /// <param name="newFieldType"></param>
        /// <returns></returns>
        public override int Add(EnvironmentFieldType newFieldType)
        {
            try
            {
                // Names are unique by FieldName ignoring case, so adding Text when text exists
                // throws Resources.errorDuplicateFieldType before anything changes. The server is
                // called whatever the connection state.
                if (GetItemByFriendlyName(newFieldType.FieldName) != null)
                    throw new Exception(Resources.errorDuplicateFieldType);
                
                // The item is already in the local list when the server is called. If that call
                // throws, the item is taken out again.
                int index = Add(newFieldType, true);

                try
                {
                    // A missing manager throws inside the inner try, so the item is taken out of
                    // the local list before the exception leaves.
                    if (EnvironmentSettingsManager != null)
                        EnvironmentSettingsManager.EnvironmentSettingsServer.AddFieldType(newFieldType);
                    else
                        throw new Exception(Resources.assertFieldTypeCollection);
                }
                catch
                {
                    Remove(newFieldType, true);
                    throw;
                }
                
                Sort();

                // The index is where InnerList.Add appended the item, taken before sorting: adding
                // to a list of three returns 3 even if the item sorts to the front.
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
        /// <param name="newFieldType"></param>
        /// <param name="internalAdd"></param>
        /// <returns></returns>
        internal int Add(EnvironmentFieldType newFieldType, bool internalAdd)
        {
            if (internalAdd)
            {
                // Setting Container to the parent first lets the item resolve its manager once it
                // is in the list.
                newFieldType.Container = Parent;

                int index = InnerList.Add(newFieldType);
                InnerList.Sort();
                return index;
            }

            return -1;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldType"></param>
        /// <returns></returns>
        private bool RemoveFieldType(EnvironmentFieldType fieldType)
        {
            try
            {
                // The local removal comes first and is not undone if the server call throws. The
                // server is called only when EnvironmentSettingsServer reports Online; a missing
                // manager throws after the item has already left the local list.
                Remove(fieldType, true);
                
                if (EnvironmentSettingsManager != null)
                {
                    if (EnvironmentSettingsManager.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        EnvironmentSettingsManager.EnvironmentSettingsServer.RemoveFieldType(fieldType);
                    }
                }
                else
                    throw new Exception(Resources.assertFieldTypeCollection);
                
                Sort();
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
        public override void Remove(EnvironmentFieldType item)
        {
            try
            {
                RemoveFieldType(item);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldType"></param>
        /// <param name="isInternal"></param>
        internal bool Remove(EnvironmentFieldType fieldType, bool isInternal)
        {
            if (isInternal)
            {
                // The container link is cleared before removal, and true is returned whether or
                // not the item was in the list.
                fieldType.Container = null;
                InnerList.Remove(fieldType);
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

                RemoveFieldType(this[index]);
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
            // Clears the item's container and removes it by position without contacting the
            // server.
            if (isInternal)
            {
                (InnerList[index] as EnvironmentObject).Container = null;
                InnerList.RemoveAt(index);
            }
        }
		/// <summary>
		/// 
		/// </summary>
		/// <param name="fieldTypeName"></param>
		/// <returns></returns>
		protected override int GetItemIndexByName(String fieldTypeName)
		{
			// The counter starts at -1 and is raised before each test, so it equals the 0-based
			// position of the current item: a match on the third item returns 2. Matches
			// FieldType, not FieldName; -1 means no match.
			int count = -1;//index will goes by 0
			foreach (EnvironmentFieldType fieldType in this)
			{
				count++;
				if (fieldType.FieldType.Equals(fieldTypeName, StringComparison.InvariantCultureIgnoreCase))
					return count;
			}
			return -1;
		}
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldTypeName"></param>
        /// <returns></returns>
        public EnvironmentFieldType GetItemByName(String fieldTypeName)
        {
            // A negative index from the search becomes null.
            int index = GetItemIndexByName(fieldTypeName);
            if (index >= 0)
                return this[index];
            else
                return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="fieldTypeId"></param>
        /// <returns></returns>
        public EnvironmentFieldType GetItemById(String fieldTypeId)
        {
			// Returns the first id match in list order, or null.
			EnvironmentFieldType fieldTypeToReturn = null;

			foreach (EnvironmentFieldType fieldType in this)
			{
				if(fieldType.FieldTypeId.Equals(fieldTypeId, StringComparison.InvariantCultureIgnoreCase))
				{
					fieldTypeToReturn = fieldType;
					break;
				}
			}

			return fieldTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="friendlyName"></param>
        /// <returns></returns>
        public EnvironmentFieldType GetItemByFriendlyName(String friendlyName)
        {
			// Matches FieldName; Add uses this for its duplicate check.
			EnvironmentFieldType fieldTypeToReturn = null;

			foreach (EnvironmentFieldType fieldType in this)
			{
				if(fieldType.FieldName.Equals(friendlyName, StringComparison.InvariantCultureIgnoreCase))
				{
					fieldTypeToReturn = fieldType;
					break;
				}
			}

			return fieldTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public EnvironmentFieldType GetItemByType(Type type)
        {
            EnvironmentFieldType fieldTypeToReturn = null;
            foreach (EnvironmentFieldType fieldType in this)
            {
                // Compares the exact runtime type of the field instance, so an instance of a
                // subclass of the requested type does not match; entries without an instance are
                // skipped.
                if (fieldType.FieldInstance != null &&
                    fieldType.FieldInstance.GetType().Equals(type))
                {
                    fieldTypeToReturn = fieldType;
                    break;
                }
            }

            return fieldTypeToReturn;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public EnvironmentField GetFieldByType(Type type)
        {
            // Null when no entry matches or when the matched instance is not an EnvironmentField.
            EnvironmentFieldType fieldType = GetItemByType(type);
            if (fieldType != null && fieldType.FieldInstance != null)
                return fieldType.FieldInstance as EnvironmentField;

            return null;
        }
        #endregion
	}
}
