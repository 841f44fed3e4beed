#if NET40
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.EnvironmentSettings.Client.Properties;

namespace SourceCode.EnvironmentSettings.Client
{
    [Serializable]
    public class EnvironmentTemplateCollection : EnvironmentContainerCollection<EnvironmentSettingsManager, EnvironmentTemplate>
    {
        #region "Private Variables"

        private EnvironmentSettingsManager _environmentSettingsManager;

        #endregion "Private Variables"

        #region "Constructor"

        public EnvironmentTemplateCollection(EnvironmentSettingsManager environmentSettingsManager)
            : base(environmentSettingsManager) { }

        #endregion "Constructor"

        /// <summary>
        /// gets/sets the EnvironmentTemplate object collection item corresponds to that index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public override EnvironmentTemplate this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        internal EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                if (Parent != null)
                {
                    _environmentSettingsManager = Parent;
                }
                return _environmentSettingsManager;
            }
            set { _environmentSettingsManager = value; }
        }

        public EnvironmentTemplate DefaultTemplate
        {
            get
            {
                EnvironmentTemplate retValue = null;
                foreach (EnvironmentTemplate environmentTemplate in this)
                {
                    if (environmentTemplate.IsDefaultTemplate)
                    {
                        retValue = environmentTemplate;
                        break;
                    }
                }
                return retValue;
            }
        }        

        /// <summary>
        /// Adds the specified new template.
        /// </summary>
        /// <param name="newTemplate">The new template.</param>
        /// <returns>The collection of every environment template</returns>
        public override int Add(EnvironmentTemplate newTemplate)
        {
            try
            {                
                if (GetItemByName(newTemplate.TemplateName) != null)
                {
                    throw new Exception(Resources.errorDuplicateTemplate);
                }

                int index = Add(newTemplate, true);
                var environmentSettingsManager = EnvironmentSettingsManager;

                if (environmentSettingsManager != null)
                {
                    // Must set this as the container is not set
                    // and then we can do the server add
                    newTemplate.CreatedBy = environmentSettingsManager.CurrentUserName;
                    newTemplate.OwnerFullName = environmentSettingsManager.CurrentUserName;
                    newTemplate.CreateTime = DateTime.Now;

                    if (environmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        try
                        {
                            environmentSettingsManager.EnvironmentSettingsServer.AddTemplate(newTemplate);
                        }
                        catch
                        {
                            Remove(newTemplate, true);
                            throw;
                        }
                    }
                }
                else
                {
                    Remove(newTemplate, true);
                    throw new Exception(Resources.assertTemplateCollection);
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
        /// An internal version of the add so it only adds to local list.
        /// </summary>
        /// <param name="newTemplate">The new template.</param>
        /// <param name="internalAdd">if set to <c>true</c> [internal add].</param>
        /// <returns>collection of every environment template</returns>
        internal int Add(EnvironmentTemplate newTemplate, bool internalAdd)
        {
            if (internalAdd)
            {
                newTemplate.Container = Parent;
                int newIndex = InnerList.Add(newTemplate);
                InnerList.Sort();
                return newIndex;
            }
            return -1;
        }

        


        /// <summary>
        /// Removes the template.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private bool RemoveTemplate(EnvironmentTemplate item)
        {
            try
            {
                var environmentSettingsManager = EnvironmentSettingsManager;

                if ((environmentSettingsManager != null) &&
                    (!EnvironmentSettingsManager.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify, item.TemplateId)))
                {
                    throw new Exception(Resources.errorNotAuthorised);
                }

                Remove(item, true);

                if (environmentSettingsManager != null)
                {
                    if (environmentSettingsManager.EnvironmentSettingsServer.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                            environmentSettingsManager.EnvironmentSettingsServer.RemoveTemplate(item);
                    }
                }
                else
                {
                    throw new Exception(Resources.assertTemplateCollection);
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
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Remove(EnvironmentTemplate item)
        {
            try
            {
                RemoveTemplate(item);
            }
            catch (System.Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }       
        }

        /// <summary>
        /// Removes the specified template.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="isInternal">if set to <c>true</c> [is internal].</param>
        /// <returns>True if the template was successfully removed,
        /// or false if it was not found in the collection</returns>
        internal bool Remove(EnvironmentTemplate template, bool isInternal)
        {
            if (isInternal)
            {
                template.Container = null;
                InnerList.Remove(template);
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
                    throw new ArgumentOutOfRangeException("index");
                }

                RemoveTemplate(this[index]);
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

        protected override int GetItemIndexByName(string templateName)
        {
            int index = -1;
            foreach (EnvironmentTemplate environmentTemplate in this)
            {
                index++;
                if (environmentTemplate.TemplateName.Equals(templateName,
                                                            StringComparison.InvariantCultureIgnoreCase))
                {
                    return index;
                }
            }
            return -1;
        }        
        

        /// <summary>
        /// Returns the contained template on the template name
        /// </summary>
        /// <param name="templateName">Template name.</param>
        /// <returns>an EnvironmentTemplate object or null on failure</returns>
        public EnvironmentTemplate GetItemByName(string templateName)
        {
            int index = GetItemIndexByName(templateName);
            return (index >= 0)
                       ? this[index]
                       : null;
        }       

        /// <summary>
        /// Returns the contained template on the template id
        /// </summary>
        /// <param name="templateId">Template id.</param>
        /// <returns>an EnvironmentTemplate object or null on failure</returns>
        public EnvironmentTemplate GetItemById(string templateId)
        {
            foreach (EnvironmentTemplate environmentTemplate in this)
            {
                if (environmentTemplate.TemplateId.Equals(templateId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return environmentTemplate;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches for the specified environment and if found returns it
        /// </summary>
        /// <param name="environmentNameId">The environment name id.</param>
        /// <returns>Environment instance object or null if no match is found.</returns>
        public EnvironmentInstance FindEnvironment(string environmentNameId)
        {
            EnvironmentInstance environmentInstance = null;

            foreach (EnvironmentTemplate template in this)
            {
                environmentInstance = template.FindEnvironment(environmentNameId);
                if (environmentInstance != null)
                {
                    break;
                }
            }

            return (environmentInstance);
        }
    }
}
#endif
