#if NET40
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.EnvironmentSettings.Client.Properties;

namespace SourceCode.EnvironmentSettings.Client
{
    [Serializable]
    public class EnvironmentInstanceCollection : EnvironmentContainerCollection<EnvironmentTemplate, EnvironmentInstance>
    {
        #region "Public Properties"

        #region "Constructors"

        /// <summary>
        /// Constructor creating an <code>EnvironmentInstanceCollection</code> object.
        /// </summary>
        /// <param name="environmentTemplate">template for the collection instances.</param>
        public EnvironmentInstanceCollection(EnvironmentTemplate environmentTemplate) : base(environmentTemplate) { }

        #endregion

        /// <summary>
        /// gets/sets the EnvironmentInstance object collection item corresponds to that index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public override EnvironmentInstance this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Returns the EnvironmentTemplate for which this collection of EnvironmentInstances is supposed to provide fields for
        /// </summary>
        public EnvironmentTemplate InstanceCollectionTemplate
        {
            get
            {
                if (Parent != null)
                {
                    return Parent;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the default environment.
        /// </summary>
        /// <value>The default environment.</value>
        public EnvironmentInstance DefaultEnvironment
        {
            get
            {
                EnvironmentInstance retValue = null;
                foreach (EnvironmentInstance environmentInstance in this)
                {
                    if (environmentInstance.IsDefaultEnvironment)
                    {
                        retValue = environmentInstance;
                        break;
                    }
                }
                return retValue;
            }
        }

        #endregion

        /// <summary>
        /// Adds the specified new environment.
        /// </summary>
        /// <param name="newEnvironment">The new environment.</param>
        /// <returns>contents of the container This works only for lists</returns>
        public override int Add(EnvironmentInstance newEnvironment)
        {
            try
            {
                EnvironmentTemplate environmentTemplate = InstanceCollectionTemplate;
                if (environmentTemplate != null)
                {
                    if (!environmentTemplate.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                    {
                        throw new Exception(Resources.errorNotAuthorised);
                    }
                }

                if (GetItemByName(newEnvironment.EnvironmentName) != null)
                {
                    throw new Exception(Resources.errorDuplicateEnvironment);
                }

                int index = Add(newEnvironment, true);

                if (environmentTemplate != null)
                {
                    // Must set this as the container is not set
                    // and then we can do the server add
                    newEnvironment.OwnerFullName = environmentTemplate
                        .EnvironmentSettingsManager.CurrentUserName;
                    newEnvironment.CreatedBy = environmentTemplate
                        .EnvironmentSettingsManager.CurrentUserName;
                    newEnvironment.CreateTime = DateTime.Now;

                    try
                    {
                        environmentTemplate.EnvironmentSettingsManager.EnvironmentSettingsServer.AddEnvironment(
                            environmentTemplate, newEnvironment);
                    }
                    catch
                    {
                        Remove(newEnvironment, true);
                        throw;
                    }
                }
                else
                {
                    Remove(newEnvironment, true);
                    throw new Exception(Resources.assertEnvironmentCollection);
                }
                Sort();
                return index;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Adds the specified new environment.
        /// </summary>
        /// <param name="newEnvironment">The new environment.</param>
        /// <param name="internalAdd">if set to <c>true</c> [internal add].</param>
        /// <returns>index contents of the container This works only for lists</returns>
        internal int Add(EnvironmentInstance newEnvironment, bool internalAdd)
        {
            if (internalAdd)
            {
                newEnvironment.Container = Parent;
                int newIndex = InnerList.Add(newEnvironment);
                InnerList.Sort();
                return newIndex;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Removes the environment.
        /// </summary>
        /// <param name="environmentInstance">The environment instance.</param>
        /// <returns></returns>
        private bool RemoveEnvironment(EnvironmentInstance environmentInstance)
        {
            try
            {
                EnvironmentTemplate environmentTemplate = InstanceCollectionTemplate;
                if (environmentTemplate != null)
                {
                    if (!environmentTemplate.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                    {
                        throw new Exception(Resources.errorNotAuthorised);
                    }
                }

                Remove(environmentInstance, true);

                if (environmentTemplate != null)
                {
                    if (environmentTemplate.EnvironmentSettingsManager.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        environmentTemplate.EnvironmentSettingsManager.EnvironmentSettingsServer.RemoveEnvironment(environmentInstance);
                    }
                }
                else
                {
                    throw new Exception(Resources.assertEnvironmentCollection);
                }
                Sort();
                return true;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }
        

        /// <summary>
        /// Removes the specified environment instance.
        /// </summary>
        /// <param name="environmentInstance">The environment instance.</param>
        /// <returns>True if the environment instance was successfully removed, 
        /// or false if it was not found in the collection</returns>
        public bool Remove(EnvironmentInstance environmentInstance)
        {
            try
            {
                return RemoveEnvironment(environmentInstance);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the specified environment instance.
        /// </summary>
        /// <param name="environmentInstance">The environment instance.</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        /// <returns>True if the environment instance was successfully removed, 
        /// or false if it was not found in the collection</returns>
        internal bool Remove(EnvironmentInstance environmentInstance, bool isInternal)
        {
            // the remove logic is aplied here
            if (isInternal)
            {
                environmentInstance.Container = null;
                InnerList.Remove(environmentInstance);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        public override void RemoveAt(int index)
        {
            try
            {
                if (this[index] == null)
                {
                    throw new ArgumentOutOfRangeException("Index");
                }

                RemoveEnvironment(this[index]);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Removes at.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        internal void RemoveAt(int index, bool isInternal)
        {
            if (isInternal)
            {
                (InnerList[index] as EnvironmentObject).Container = null;
                InnerList.RemoveAt(index);
            }
        }

        /// <summary>
        /// Gets the item index by environment name.
        /// </summary>
        /// <param name="environmentName">The environment name.</param>
        /// <returns></returns>
        protected override int GetItemIndexByName(string environmentName)
        {
            int index = -1;
            foreach (EnvironmentInstance environmentInstance in this)
            {
                index++;
                if (environmentInstance.EnvironmentName.Equals(environmentName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// gets a item from the collection specified by identity.
        /// </summary>
        /// <param name="environmentId">indentity used in search</param>
        /// <returns>EnvironmentInstance if found, otherwise null.</returns>
        public EnvironmentInstance GetItemByIdentity(string environmentId)
        {
            foreach (EnvironmentInstance environmentInstance in this)
            {
                if (environmentInstance.EnvironmentId.Equals(environmentId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return environmentInstance;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the contained environment on the instance name
        /// </summary>
        /// <param name="environmentName">Environment name.</param>
        /// <returns>an EnvironmentInstance object or null on failure</returns>
        public EnvironmentInstance GetItemByName(string environmentName)
        {
            int index = GetItemIndexByName(environmentName);
            return (index >= 0)
                       ? this[index]
                       : null;
        }
    }
}
#endif
