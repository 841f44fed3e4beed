using System;
using System.Text;
using System.IO;
using System.Globalization;

using SourceCode.Framework.Data;
using SourceCode.Framework.Shared;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Authoring;


namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// ServiceMethodFieldPart.
    /// </summary>
    [Serializable]
    public class ServiceMethodFieldPart : K2FieldPart 
    {
        /// <summary>
        /// Identifier returned by ResolverId; this is the same string as the serial-number part
        /// uses.
        /// </summary>
        private const string _resolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";
        private string _objectMethodName;
        private string _objectName;
        /// <summary>
        /// The service instance is kept only in serialized text form and is rebuilt each time it is
        /// read.
        /// </summary>
        private string _stringInstance;

      

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceMethodFieldPart"/> class.
        /// </summary>
        public ServiceMethodFieldPart()
        {
            this.Value = string.Empty;
        }


        #region #Public Properties

        /// <summary>
        /// Gets or sets the name of the object method.
        /// </summary>
        /// <value>The name of the object method.</value>
        public string ObjectMethodName
        {
            get
            {
                return _objectMethodName;
            }
            set
            {
                this.OnNotifyPropertyChanged <string>("ObjectMethodName", ref _objectMethodName, value);
            }
        }
        

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>The name of the object.</value>
        public string ObjectName
        {
            get
            {
                return _objectName;
            }
            set
            {
                this.OnNotifyPropertyChanged<string>("ObjectName", ref _objectName, value);
            }
        }

        /// <summary>
        /// Gets or sets the serialized service instance.
        /// </summary>
        public string StringInstance
        {
            get
            {
                return _stringInstance;
            }
            set
            {
                this.OnNotifyPropertyChanged<string>("StringInstance", ref _stringInstance, value);
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="ServiceInstance"/> held by this part in serialized form.
        /// Returns <c>null</c> if no service instance is stored.
        /// </summary>
        public ServiceInstance PartServiceInstance
        {
            get
            {
                // Every read deserializes a new instance, so changes made to the returned object
                // are not kept until it is assigned back.
                return this.GetServiceInstance();
            }
            set
            {
                this.SetServiceInstance(value);
            }
        }

        #endregion
        #region #Private Methods

        /// <summary>
        /// Sets the service instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        private void SetServiceInstance(ServiceInstance instance)
        {
            MemoryStream memoryStream = null;
            SerializationInfoProvider infoProvider = null;
            StreamReader reader = null;

            try
            {
                // Assigning null leaves the stored text unchanged instead of clearing it.
                if (instance != null)
                {
                    using (memoryStream = new MemoryStream())
                    {
                        infoProvider = new SerializationInfoProvider();
                        infoProvider.Save(instance, memoryStream);
                        // The stream is rewound after saving so the reader starts from the first
                        // byte written.
                        memoryStream.Seek(0, SeekOrigin.Begin);

                        using(reader = new StreamReader(memoryStream))
                        {
                            // Assigns the field directly, so no property change notification is
                            // raised when the instance changes.
                            _stringInstance = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (infoProvider != null)
                {
                    infoProvider.Dispose();
                    infoProvider = null;
                }
            }
        }

        /// <summary>
        /// Gets the service instance.
        /// </summary>
        /// <returns></returns>
        private ServiceInstance GetServiceInstance()
        {
            ServiceInstance returnValue = null;
            MemoryStream memoryStream = null;
            byte[] buffer;

            try
            {
                if (!string.IsNullOrEmpty(_stringInstance))
                {
                    // The text is turned back into UTF-8 bytes to match the reader used in
                    // SetServiceInstance, which defaults to UTF-8.
                    buffer = Encoding.UTF8.GetBytes(_stringInstance);

                    using (memoryStream = new MemoryStream())
                    {
                        memoryStream.Write(buffer, 0, buffer.Length);
                        // The stream is passed on without rewinding, so its position is at the end
                        // after Write; ServiceInstance.Create gets it as it stands.
                        returnValue = ServiceInstance.Create(memoryStream);
                    }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region #Public Methods

        /// <summary>
        /// Gets the design time value.
        /// </summary>
        /// <returns></returns>
        public string GetDesignTimeValue()
        {
            // The method name serves as both the design-time value and the runtime value.
            return _objectMethodName;
        }

        /// <summary>
        /// Called when a valid runtime value should be retrieved.
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            return GetDesignTimeValue();
        }

        /// <summary>
        /// Called when runtime data should be stored.
        /// </summary>
        /// <returns></returns>
        public override string OnGetSetRuntimeData()
        {
            return string.Empty;
        }
        
        #endregion
        #region K2FieldPart Overrides
        /// <summary>
        /// Gets the field part resolver ID.
        /// </summary>
        /// <value></value>
        /// <returns>The resolver id.</returns>
        protected override string ResolverId
        {
            get
            {
                return _resolverId;
            }
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ObjectMethodName"))
            {
                // Fields are set directly on load, so loading raises no change notifications.
                _objectMethodName = content.GetPropertyAsString("ObjectMethodName");
            }
            if (content.HasProperty("ObjectName"))
            {
                _objectName = content.GetPropertyAsString("ObjectName");
            }
            if (content.HasProperty("StringInstance"))
            {
                _stringInstance = content.GetPropertyAsString("StringInstance");
            }
        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty values are not saved, and OnLoad leaves the field unset when a property is
            // missing.
            if (!string.IsNullOrEmpty(_objectMethodName))
            {
                content.SetProperty("ObjectMethodName", _objectMethodName);
            }
            if (!string.IsNullOrEmpty(_objectName))
            {
                content.SetProperty("ObjectName", _objectName);
            }
            if (!string.IsNullOrEmpty(_stringInstance))
            {
                content.SetProperty("StringInstance", _stringInstance);
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override T Clone<T>()
        {
            ServiceMethodFieldPart clonedPart = base.Clone<ServiceMethodFieldPart>();

            if (!string.IsNullOrEmpty(_objectMethodName))
            {
                clonedPart._objectMethodName = _objectMethodName;
            }
            if (!string.IsNullOrEmpty(_objectName))
            {
                clonedPart._objectName = _objectName;
            }
            if (!string.IsNullOrEmpty(_stringInstance))
            {
                clonedPart._stringInstance = _stringInstance;
            }

            return clonedPart as T;
        }

        /// <summary>
        /// Retrieves the text that describes or represents the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Text property is presented as an item inside the insert token drop-down list for the field part.</returns>
        public override string Text
        {
            get
            {
                string returnValue = string.Empty;
                string objectName = string.Empty;
                string methodName = string.Empty;

                ServiceInstance serviceInstance = GetServiceInstance();

                if (null != serviceInstance)
                {
                    // Both lookups are by the stored names; a missing object or method leaves its
                    // display name empty while the dotted form stays. Example: with no matching
                    // object, the result is "ServiceName..".
                    ServiceObject serviceObject = serviceInstance.ServiceObjects[this._objectName];

                    if (null != serviceObject)
                    {
                        objectName = serviceObject.Metadata.DisplayName;


                        ServiceObjectMethod method = serviceObject.Methods[this._objectMethodName];

                        if (null != method)
                        {
                            methodName = method.Metadata.DisplayName;
                        }
                    }

                    returnValue = serviceInstance.Metadata.DisplayName + ".";
                    returnValue += objectName + "." ;
                    returnValue += methodName;
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Gets the description for the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Description property is presented in the Description tab of the property box.</returns>
        public override string Description
        { 
            get 
            {
                // An empty method name is shown as the resource placeholder text.
                string techName = string.IsNullOrEmpty(DesignTimeValue) ? Resources.DesignTimeValueEmpty : this.DesignTimeValue;

                // The resource keeps line breaks as the two characters backslash and n; they
                // become real newlines before formatting.
                string text = (Resources.ServiceMethodPartDescription).Replace("\\n", "\n");

                return string.Format(CultureInfo.CurrentUICulture, text, techName);
            }
        }

        /// <summary>
        /// Returns the message of the field part as it will appear in a workflow message. Used in combination with the <see cref="IMessageFieldResolver"/> interface.
        /// </summary>
        /// <value></value>
        public override string DesignTimeValue
        {
            get
            {
                return GetDesignTimeValue();
            }
        }

        #endregion 
        #region Dispose

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return; //Do not re-run dispose for this class.
            }

            // Fields become empty strings, not null, so the properties still return strings after
            // disposal.
            _objectMethodName = string.Empty;
            _objectName = string.Empty;
            _stringInstance = string.Empty;
            
            base.Dispose(disposing);
        }
        #endregion
    }
}
