#if NET40
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client.Properties;

namespace SourceCode.EnvironmentSettings.Client
{
    [Serializable]
    public class EnvironmentInstance : EnvironmentContainerObject, IComparable
    {
        #region "Private Variables"

        private string _environmentName;
        private string _environmentDescription;
        private string _environmentId;
        private bool _isDefaultEnvironment;
        private bool _readOnly;
        private EnvironmentFieldCollection _environmentFields;

        #endregion "Private Variables"

        #region "Constructor"

        public EnvironmentInstance()
        {
            _readOnly = true;
            _environmentId = Guid.NewGuid().ToString();
        }

        public EnvironmentInstance(string environmentName, string environmentDescription)
            : this()
        {
            _environmentName = environmentName;
            _environmentDescription = environmentDescription;
        }

        public EnvironmentInstance(string environmentId, string environmentName, string environmentDescription)
            : this(environmentName, environmentDescription)
        {
            _environmentId = environmentId;
        }

        /// <summary>
        ///     Serialization constructor allowing object reconstruction from streams.
        /// </summary>
        /// <param name="si">The SerializationInfo stream object.</param>
        /// <param name="context">The StreamingContext object.</param>
        /// <exception cref="System.Runtime.Serialization.SerializationException">
        ///     Thrown if the serialization fails.
        /// </exception>
        protected EnvironmentInstance(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {
            _environmentName = si.GetString("EnvironmentName");
            _environmentDescription = si.GetString("EnvironmentDescription");
            _environmentId = si.GetString("EnvironmentId");
            _readOnly = si.GetBoolean("ReadOnly");
            _isDefaultEnvironment = si.GetBoolean("IsDefaultEnvironment");
            _environmentFields = si.GetValue("EnvironmentFields", typeof (EnvironmentFieldCollection)) as
                EnvironmentFieldCollection;
        }

        #endregion "Constructor"

        public string EnvironmentName
        {
            get { return _environmentName; }
            set { _environmentName = value; }
        }

        public string EnvironmentDescription
        {
            get { return _environmentDescription; }
            set { _environmentDescription = value; }
        }

        public string EnvironmentId
        {
            get { return _environmentId; }
            set { _environmentId = value; }
        }

        public bool IsDefaultEnvironment
        {
            get { return _isDefaultEnvironment; }
            set { _isDefaultEnvironment = value; }
        }

        public EnvironmentFieldCollection EnvironmentFields
        {
            get
            {
                if (_environmentFields == null)
                {
                    _environmentFields = new EnvironmentFieldCollection(this);
                }
                return _environmentFields;
            }
            internal set { _environmentFields = value; }
        }

        public EnvironmentTemplate EnvironmentTemplate
        {
            get
            {
                if (Container is EnvironmentTemplate) return Container as EnvironmentTemplate;
                return null;
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            internal set { _readOnly = value; }
        }

        protected override IEnumerable ContainedList
        {
            get { return (EnvironmentFields); }
        }

        public bool IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes objectAction)
        {
            bool hasAccess = false;

            if (EnvironmentTemplate != null)
            {
                if (EnvironmentTemplate.EnvironmentSettingsManager != null)
                {
                    if (EnvironmentTemplate.EnvironmentSettingsManager.ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        if (objectAction == EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify)
                        {
                            hasAccess = !ReadOnly;
                        }
                        else
                        {
                            // there is no check for delete here, that is handled by
                            // the calling code to check if it can be deleted.
                            hasAccess = true;
                        }
                    }
                    else
                    {
                        hasAccess = EnvironmentTemplate.EnvironmentSettingsManager.IsAuthorised(objectAction, _environmentId);
                    }
                }
            }
            return (hasAccess);
        }

        public List<EnvironmentField> FindMatchingFields(string searchString, Type typeFilter, int topMost)
        {
            try
            {
                var matchingItems = new ArrayList();
                var searchResults = new List<EnvironmentField>();

                if (_environmentFields != null)
                {
                    foreach (EnvironmentField ef in _environmentFields)
                    {
                        if ((typeFilter == null) || ef.GetType().Equals(typeFilter))
                        {
                            if (ef.Value.ToLowerInvariant().Contains(searchString.ToLowerInvariant()))
                            {
                                matchingItems.Add(ef);
                            }
                        }
                    }
                }

                if (matchingItems.Count > 0)
                {
                    EnvironmentSettingsHelper.QuickSort(matchingItems,
                                                        EnvironmentSettingsHelper.StatsSortOrder.
                                                            Descending);
                    while (searchResults.Count < topMost && searchResults.Count < matchingItems.Count)
                    {
                        int idx = matchingItems.Count - searchResults.Count - 1;
                        searchResults.Add(matchingItems[idx] as EnvironmentField);
                    }
                }
                return (searchResults);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the fields of the specified type, or all fields if no type is given.
        /// </summary>
        /// <param name="typeFilter">The type of field to match, or null for all.</param>
        /// <returns>The matching environment fields.</returns>
        public List<EnvironmentField> FindMatchingFields(Type typeFilter)
        {
            try
            {
                var searchResults = new List<EnvironmentField>();

                if (_environmentFields != null)
                {
                    foreach (EnvironmentField ef in _environmentFields)
                    {
                        if ((typeFilter == null) || ef.GetType().Equals(typeFilter))
                        {
                            searchResults.Add(ef);
                        }
                    }
                }
                return (searchResults);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// A method to retrieve the default field if it has been set for the
        /// specified type of field.
        /// </summary>
        /// <param name="fieldType">The type of the EnvironmentField based class</param>
        /// <returns>The EnvironmentField that matches the type and IsDefault values.</returns>
        public EnvironmentField GetDefaultField(Type fieldType)
        {
            try
            {
                EnvironmentField ef = null;
                if (_environmentFields != null)
                {
                    if (_environmentFields.Count <= 0 && EnvironmentTemplate != null)
                    {
                        // ok it is possible at this point, that we have not loaded
                        // the fields for this object yet, so lets at least try to load
                        // them now before we go off trying to do other things.
                        EnvironmentTemplate.EnvironmentSettingsManager.InitializeSettingsManager(true);
                        EnvironmentTemplate.EnvironmentSettingsManager.GetEnvironmentFields(this);
                    }

                    foreach (EnvironmentField iterEf in _environmentFields)
                    {
                        // make sure it is the right type compare
                        // and it is default.
                        if (iterEf.GetType().Equals(fieldType) && iterEf.IsDefaultField)
                        {
                            ef = iterEf;
                            break;
                        }
                    }
                }
                return (ef);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Gets the count of the fields of fieldType.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>The number of environment fields of the required type.</returns>
        public int GetCountFieldType(Type fieldType)
        {
            try
            {
                int count = 0;
                if (_environmentFields != null)
                {
                    foreach (EnvironmentField ef in EnvironmentFields)
                    {
                        if (ef.GetType().Equals(fieldType))
                        {
                            count += 1;
                        }
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Called when a object needs to saved to the DB from an external call.
        /// </summary>
        /// <exception cref="System.Exception">
        /// thrown after performing some checks if the object can be updated.
        /// </exception>
        public bool SaveUpdate()
        {
            try
            {
                EnvironmentTemplate envTemplate = EnvironmentTemplate;
                if (envTemplate == null)
                {
                    throw new Exception(Resources.assertEnvironmentCollection);
                }

                EnvironmentInstance existingEnvironment = envTemplate.Environments.GetItemByName(_environmentName);
                if (existingEnvironment != null)
                {
                    if (!existingEnvironment._environmentId.Equals(_environmentId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new Exception(Resources.errorDuplicateEnvironment);
                    }
                }

                if (!IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify))
                {
                    throw new Exception(Resources.errorNotAuthorised);
                }
                ModifiedBy = envTemplate.EnvironmentSettingsManager.CurrentUserName;
                ModifyTime = DateTime.Now;

                if (envTemplate.EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    // update server
                    envTemplate.EnvironmentSettingsManager.EnvironmentSettingsServer.UpdateEnvironment(envTemplate, this);
                }
                return true;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Check if the environment name is duplicated within this template.
        /// </summary>
        /// <param name="EnvironmentName">Name of the environment to be checked.</param>
        /// <param name="EnvironmentID">ID of the environment to be checked.</param>
        /// <returns>True if the environment name  is duplicated within this template.
        /// Otherwise, returns false.</returns>
        public bool IsDuplicateEnvironmentInstance(string EnvironmentName, string EnvironmentID)
        {

            if ((EnvironmentTemplate == null) || (EnvironmentTemplate.Environments == null))
            {
                throw new Exception(String.Format(Resources.errorNull, "environmanet"));
            }

            EnvironmentInstance existingEnvironment = EnvironmentTemplate.Environments.GetItemByName(EnvironmentName);
            if (existingEnvironment != null)
            {
                if (!existingEnvironment.EnvironmentId.Equals(EnvironmentID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsDuplicateEnvironmentInstance(string EnvironmentName)
        {

            if ((EnvironmentTemplate == null) || (EnvironmentTemplate.Environments == null))
            {
                throw new Exception(String.Format(Resources.errorNull, "environmanet"));
            }

            EnvironmentInstance existingEnvironment = EnvironmentTemplate.Environments.GetItemByName(EnvironmentName);
            return (existingEnvironment != null);
        }

        #region "Overrides"

        /// <summary>
        /// overriding the equals comparer
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is EnvironmentInstance)
            {
                EnvironmentInstance ei = obj as EnvironmentInstance;
                if (_environmentId.Equals(ei._environmentId,
                                          StringComparison.InvariantCultureIgnoreCase))
                {
                    result = true;
                }
            }
            return (result);
        }

        /// <summary>
        /// overriding the get hashcode method
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return (_environmentId == null) ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_environmentId);
        }

        #endregion "Overrides"

        /// <summary>
        /// clone this object using the shallow method.
        /// CAUTION: PARENT OBJECT IS SET TO NULL.
        /// </summary>
        /// <typeparam name="T">
        /// the type
        /// </typeparam>
        /// <returns>
        /// return a cloned T object.
        /// </returns>
        public override T Clone<T>()
        {
            EnvironmentInstance cloneObject = base.Clone<EnvironmentInstance>();
            Debug.Assert(cloneObject != null);
            cloneObject._environmentName = _environmentName;
            cloneObject._environmentDescription = _environmentDescription;
            cloneObject._environmentId = _environmentId;
            cloneObject._isDefaultEnvironment = _isDefaultEnvironment;
            cloneObject._readOnly = _readOnly;

            if (_environmentFields != null)
            {
                foreach (EnvironmentField environmentfield in _environmentFields)
                {
                    cloneObject.DisableEvents();
                    cloneObject.EnvironmentFields.Add(environmentfield.Clone<EnvironmentField>(), true);
                    cloneObject.EnableEvents();
                }
            }
            return cloneObject as T;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the environmentInstance and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;
            if (disposing)
            {
                //
                // clean up all the sub objects, if we have a collection here
                // then it must be cleaned up aswell.
                //
                if (_environmentFields != null)
                {
                    int count = _environmentFields.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _environmentFields[0].Dispose();
                        _environmentFields.RemoveAt(0, true);
                    }
                }
            }
            // clean up unmanaged.
            _environmentId = string.Empty;
            _environmentName = string.Empty;
            _environmentDescription = string.Empty;
            _environmentFields = null;
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Populates a SerializationInfo with the information necessary to recreate this instance.
        /// </summary>
        /// <param name="info">The serialization object into which this object should be populated.</param>
        /// <param name="context">The destination stream context for the serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ReadOnly", _readOnly);
            info.AddValue("EnvironmentId", _environmentId);
            info.AddValue("EnvironmentName", _environmentName);
            info.AddValue("EnvironmentDescription", _environmentDescription);
            info.AddValue("IsDefaultEnvironment", _isDefaultEnvironment);
            info.AddValue("EnvironmentFields", EnvironmentFields);
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (!(obj is EnvironmentInstance))
            {
                throw new InvalidCastException();
            }

            return (CaseInsensitiveComparer.DefaultInvariant.Compare(_environmentName,
                                                                     (obj as EnvironmentInstance)._environmentName));
        }

        #endregion
    }
}
#endif
