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
    /// <summary>
    /// A collection of individual enivornment instances.
    /// </summary>
    [Serializable]
    public class EnvironmentTemplate : EnvironmentContainerObject, IComparable
    {
        #region "Private Variables"

        private bool _isDefaultTemplate;
        private bool _readOnly;
        private string _templateId;
        private string _templateName;
        private string _templateDescription;
        private EnvironmentSettingsManager _manager;        
        private EnvironmentFieldCollection _templateFields;
        private EnvironmentInstanceCollection _environments;

        #endregion "Private Variables"

        #region "Constructor"

        public EnvironmentTemplate()
        {
            _readOnly = true;
            _templateId = Guid.NewGuid().ToString();
        }

        public EnvironmentTemplate(string templateName, string templateDescription)
            : this()
        {
            _templateName = templateName;
            _templateDescription = templateDescription;
        }

        public EnvironmentTemplate(string templateId, string templateName, string templateDescription)
            : this(templateName, templateDescription)
        {
            _templateId = templateId;
        }

        /// <summary>
        ///     Serialization constructor allowing object reconstruction from streams.
        /// </summary>
        /// <param name="si">The SerializationInfo stream object.</param>
        /// <param name="context">The StreamingContext object.</param>
        /// <exception cref="System.Runtime.Serialization.SerializationException">
        ///     Thrown if the serialization fails.
        /// </exception>
        protected EnvironmentTemplate(SerializationInfo si, StreamingContext context)
            : base(si, context)
        {            
            _readOnly = si.GetBoolean("ReadOnly");
            _templateName = si.GetString("TemplateName");
            _templateDescription = si.GetString("TemplateDescription");
            _templateId = si.GetString("TemplateId");
            _isDefaultTemplate = si.GetBoolean("IsDefaultTemplate");
            _templateFields = si.GetValue("TemplateFields", typeof (EnvironmentFieldCollection)) as
                EnvironmentFieldCollection;
            _environments = si.GetValue("Environments", typeof (EnvironmentInstanceCollection)) as EnvironmentInstanceCollection;
        }

        #endregion "Constructor"

        #region "Properties"


        public bool ReadOnly
        {
            get { return _readOnly; }
            internal set { _readOnly = value; }
        }

        public EnvironmentFieldCollection TemplateFields
        {
            get
            {
                if (_templateFields == null)
                {
                    _templateFields = new EnvironmentFieldCollection(this);
                }
                return _templateFields;
            }
            internal set { _templateFields = value; }
        }


        public EnvironmentInstance DefaultEnvironment
        {
            get
            {
                return (_environments != null ?
                    _environments.DefaultEnvironment :
                    null);

            }
        }

        public bool IsDefaultTemplate
        {
            get { return _isDefaultTemplate; }
            set { _isDefaultTemplate = value; }
        }


        public string TemplateName
        {
            get { return _templateName; }
            set { _templateName = value; }
        }

        public string TemplateDescription
        {
            get { return _templateDescription; }
            set { _templateDescription = value; }
        }
        public string TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }

        public EnvironmentInstanceCollection Environments
        {
            get
            {
                if (_environments == null)
                {
                    _environments = new EnvironmentInstanceCollection(this);
                }

                return _environments;
            }
            internal set { _environments = value; }
        }

        public EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                //
                // FOR THE CLIENT AND SERVER SIDE OBJECTS THERE IS A DIFFERENCE IN IMPLEMENTATION,
                // THE CLIENT SIDE IMPLEMENTATION ACCEPTS A INITIALISED ENVIRONMENTSETTINGS OBJECT
                // AND NOT INSTANTIATE A NEW INSTANCE OF IT WHEREAS SERVER SIDE INSTANTIATES A NEW INSTANCE.
                //
                if (Container is EnvironmentSettingsManager)
                {
                    var parentSettingsManager = Container as EnvironmentSettingsManager;
                    return parentSettingsManager;
                }
                return _manager;
            }
            internal set { _manager = value; }
        }

        #endregion "Properties"

        protected override IEnumerable ContainedList
        {
            get { return _environments; }
        }

        #region "Methods"

        #region "Internal Methods"

        public bool IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes objectAction)
        {
            bool hasAccess = false;

            if (EnvironmentSettingsManager != null)
            {
                if (EnvironmentSettingsManager.ConnectionState != EnvironmentSettingsHelper.ConnectionState.Online)
                {
                    if (objectAction == EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify)
                    {
                        hasAccess = !ReadOnly;
                    }
                    else
                    {
                        //
                        // There is no check for delete here, that is handled by
                        // the calling code to check if it can be deleted.
                        //
                        hasAccess = true;
                    }
                }
                else
                {
                    hasAccess = EnvironmentSettingsManager.IsAuthorised(objectAction, TemplateId);
                }
            }

            return (hasAccess);
        }

        public bool SaveUpdate()
        {
            try
            {
                if (EnvironmentSettingsManager != null)
                {
                    if (!EnvironmentSettingsManager.IsAuthorised(EnvironmentSettingsHelper.ObjectPermissionTypes.ObjectAction_Modify, _templateId))
                    {
                        throw new Exception(Resources.errorNotAuthorised);
                    }

                    EnvironmentTemplate existingTemplate = EnvironmentSettingsManager.EnvironmentTemplates.GetItemByName(_templateName);
                    if (existingTemplate != null)
                    {
                        if (!_templateId.Equals(existingTemplate._templateId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            throw new Exception(Resources.errorDuplicateTemplate);
                        }
                    }

                    ModifiedBy = EnvironmentSettingsManager.CurrentUserName;
                    ModifyTime = DateTime.Now;

                    if (EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        // update server
                        EnvironmentSettingsManager.EnvironmentSettingsServer.UpdateTemplate(this);
                    }
                    return true;
                }
                throw new Exception(Resources.assertTemplateCollection);
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Check if the environment template name is duplicated.
        /// </summary>
        /// <param name="TemplateName">Name of the template to be checked.</param>
        /// <param name="TemplateId">ID of the template to be checked.</param>
        /// <returns>True if the environment template name is duplicated. Otherwise, returns false.</returns>
        public bool IsDuplicateEnvironmentTemplate(string TemplateName, string TemplateId)
        {
            if (EnvironmentSettingsManager == null)
            {
                throw new Exception(String.Format(Resources.errorNull, "environment settings manager"));
            }

            EnvironmentTemplate existingTemplate = EnvironmentSettingsManager.EnvironmentTemplates.GetItemByName(TemplateName);
            if (existingTemplate != null)
            {
                if (!existingTemplate.TemplateId.Equals(TemplateId, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Searches for the specified environment name in this collection.
        /// </summary>
        /// <param name="environmentNameId">The environment name id.</param>
        /// <returns>
        /// If found will return the EnvironmentInstance object otherwise null.
        /// </returns>
        public EnvironmentInstance FindEnvironment(string environmentNameId)
        {
            try
            {
                if (_environments != null)
                {
                    foreach (EnvironmentInstance environmentInstance in _environments)
                    {
                        if (environmentInstance.EnvironmentId.Equals(environmentNameId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (environmentInstance);
                        }
                        if (environmentInstance.EnvironmentName.Equals(environmentNameId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (environmentInstance);
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Debug.Fail(ex.Message, ex.StackTrace);
                throw ex;
            }
        }

        #endregion "Internal Methods"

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
            EnvironmentTemplate cloneObject = base.Clone<EnvironmentTemplate>();
            Debug.Assert(cloneObject != null);
            cloneObject._templateId = _templateId;
            cloneObject._templateName = _templateName;
            cloneObject._templateDescription = _templateDescription;           
            cloneObject._readOnly = _readOnly;

            if (_templateFields != null)
            {
                foreach (EnvironmentField environmentfield in _templateFields)
                {
                    cloneObject.DisableEvents();
                    cloneObject.TemplateFields.Add(environmentfield.Clone<EnvironmentField>(), true);
                    cloneObject.EnableEvents();
                }
            }

            if (_environments != null)
            {
                foreach (EnvironmentInstance environment in _environments)
                {
                    cloneObject.DisableEvents();
                    cloneObject.Environments.Add(environment.Clone<EnvironmentInstance>(), true);
                    cloneObject.EnableEvents();
                }
            }
            return cloneObject as T;
        }


        /// <summary>
        /// Releases the unmanaged resources used by the environmentTemplate and optionally releases the managed resources.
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
                if (_templateFields != null)
                {
                    // clean up all the sub objects
                    int count = _templateFields.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _templateFields[0].Dispose();
                        _templateFields.RemoveAt(0, true);
                    }
                }

                if (_environments != null)
                {
                    // clean up all the environment instances
                    int count = _environments.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _environments[0].Dispose();
                        _environments.RemoveAt(0, true);
                    }
                }
            }
            // clean up unmanaged.
            _templateId = string.Empty;
            _templateName = string.Empty;
            _templateDescription = string.Empty;                  
            _environments = null;
            _templateFields = null;
            _manager = null;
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
            info.AddValue("TemplateName", _templateName);
            info.AddValue("TemplateDescription", _templateDescription);
            info.AddValue("TemplateId", _templateId);            
            info.AddValue("IsDefaultTemplate", _isDefaultTemplate);
            info.AddValue("TemplateFields", TemplateFields);
            info.AddValue("Environments", Environments);
        }

        #endregion "Methods"

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (!(obj is EnvironmentTemplate))
            {
                throw new InvalidCastException();
            }
            
            return (CaseInsensitiveComparer.DefaultInvariant.Compare(_templateName,
                                                                     (obj as EnvironmentTemplate)._templateName));
        }

        #endregion
    }
}
#endif
