using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.EnvironmentSettings.Client;
using System;
using System.Globalization;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Represents a field part that points to a field within the Environment Library.
    /// </summary>
    public class ArtifactLibraryFieldPart : K2FieldPart
    {
        #region Constants

        /// <summary>
        /// The resolver identifier for the <see cref="ArtifactLibraryFieldPart"/> class.
        /// </summary>
        private const string _resolverId = "08DF2548-ADC5-4b80-80EF-3C52EE1D520E";

        /// <summary>
        /// Chooses which validation message GetErrorMessageForField builds.
        /// </summary>
        private enum ErrorMessageType
        {
            NotConnected,
            EmptyField,
            FieldNotExists
        }

        #endregion

        #region Member Variables

        private string _fieldName;
        private string _fieldTypeId;

        private IEnvironmentLibraryService _environmentLibraryService;
        private EnvironmentSettingsManager _environmentLibraryManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArtifactLibraryFieldPart"/> class.
        /// </summary>
        public ArtifactLibraryFieldPart() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCode.Workflow.Design.ArtifactLibraryFieldPart"/> class.
        /// </summary>
        /// <param name="field">The <see cref="EnvironmentField"/></param>
        public ArtifactLibraryFieldPart(EnvironmentField field)
        {
            // The part stores only the field name and type id, never the value, which is looked up
            // again each time.
            if (field == null)
                throw new ArgumentNullException("field");

            _fieldName = field.FieldName;
            _fieldTypeId = field.FieldTypeId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Environment field name that will be retrieved from the current connection.
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            internal set { this.OnNotifyPropertyChanged("FieldName", ref _fieldName, value); }
        }

        /// <summary>
        /// Gets the Field Type Id of the Environment Field that this field part references.
        /// </summary>
        public string FieldTypeId
        {
            get { return _fieldTypeId; }
        }

        private IEnvironmentLibraryService EnvironmentService
        {
            get
            {
                // Looked up once from the nearest container that provides services; stays null
                // outside such a container and the lookup is tried again.
                if (_environmentLibraryService == null)
                {
                    IServiceProvider provider = this.FindContainerOfType<IServiceProvider>();
                    if (provider != null)
                    {
                        _environmentLibraryService = provider.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;
                    }
                }

                return _environmentLibraryService;
            }
        }

        private EnvironmentSettingsManager EnvironmentLibrary
        {
            get
            {
                try
                {
                    // The manager is created only once; later calls reuse it even if setup failed
                    // halfway.
                    if (_environmentLibraryManager == null)
                    {
                        _environmentLibraryManager =
                            new EnvironmentSettingsManager(false);
                        string connection =
                            SourceCode.Configuration.ConfigurationManager.HostServer;
                        _environmentLibraryManager.ConnectionString = connection;

                        // Without a host server only locally held settings are used and no
                        // connection is tried.
                        bool useDesignTimeData = String.IsNullOrEmpty(connection);

                        _environmentLibraryManager.InitializeSettingsManager(false);

                        // The server is contacted only if the local manager has no templates, and
                        // it is disconnected right after loading.
                        if (!useDesignTimeData &&
                            _environmentLibraryManager.EnvironmentTemplates.Count <= 0)
                        {
                            _environmentLibraryManager.ConnectToServer();
                            _environmentLibraryManager.InitializeSettingsManager(true);
                            _environmentLibraryManager.Disconnect();
                        }
                    }
                }
                catch { }

                return _environmentLibraryManager;
            }
        }

        /// <summary>
        /// Gets the Field Value of the Environment Field that this field part references.
        /// </summary>
        public string FieldValue
        {
            get
            {
                string value = String.Empty;
                // Looks the field up again on every read, so the value follows the current
                // environment.
                EnvironmentField @field = RetrieveField();
                if (@field != null)
                {
                    value = @field.Value;
                }
                @field = null;
                return value;
            }
        }

        /// <summary>
        /// Gets the Field Type of the Environment Field that this field part references.
        /// </summary>
        public string FieldType
        {
            get
            {
                string type = String.Empty;
                EnvironmentField @field = RetrieveField();
                if (@field != null)
                {
                    // Gives the runtime class name of the field, not its FieldTypeId.
                    type = @field.GetType().ToString();
                }
                @field = null;
                return type;
            }
        }

        /// <summary>
        /// Gets the Environment Field that this field part references.
        /// </summary>
        public EnvironmentField Field
        {
            get
            {
                return RetrieveField();
            }
        }

        /// <summary>
        /// Gets the field part description.
        /// </summary>
        public override string Description
        {
            get
            {
                // An empty value is shown with a placeholder text instead of a blank.
                string value = (String.IsNullOrEmpty(DesignTimeValue)) ? Resources.DesignTimeValueEmpty : DesignTimeValue;
                // The resource holds a literal backslash-n, turned here into a real line break.
                string description = Resources.EnvironmentLibraryFieldPartDescription.Replace("\\n", "\n");
                return String.Format(CultureInfo.CurrentUICulture, description, value);
            }
        }

        /// <summary>
        /// Gets the design-time value to be used when displaying the object's value in the workflow designer.
        /// </summary>
        public override string DesignTimeValue
        {
            get
            {
                return this.FieldValue;
            }
        }

        /// <summary>
        /// Gets the text to be displayed.
        /// </summary>
        public override string Text
        {
            get
            {
                return _fieldName;
            }
        }

        /// <summary>
        /// Gets the resolver id.
        /// </summary>
        protected override string ResolverId
        {
            get { return _resolverId; }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// A method that returns the runtime data value for the item that is returned.
        /// This method should be overridden by the inheriting object so that it provides the correct value to the runtime.
        /// </summary>
        public override string OnGetGetRuntimeData()
        {
            // At runtime only the field name is passed; the resolver finds the value in the
            // environment then.
            return _fieldName;
        }

        /// <summary>
        /// A method that returns the runtime default data value for the item that is returned.
        /// This method should be overridden by the inheriting object so that it provides the correct value to the runtime.
        /// </summary>
        public override string OnGetSetRuntimeData()
        {
            return String.Empty;
        }

        /// <summary>
        /// Method to execute when the object is loaded.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Older data saved the reference as a PartField object; it is read first so newer
            // FieldName and FieldTypeId properties win when present.
            if (content.HasProperty("PartField"))
            {
                EnvironmentSettings.RedundantField partField = new EnvironmentSettings.RedundantField();
                content.GetPropertyAsPersistableObject("PartField", partField);
                if (partField != null)
                {
                    _fieldName = partField.FieldName;
                    _fieldTypeId = partField.FieldTypeId;
                }
            }

            if (content.HasProperty("FieldName"))
            {
                _fieldName = content.GetPropertyAsString("FieldName");
            }

            if (content.HasProperty("FieldTypeId"))
            {
                _fieldTypeId = content.GetPropertyAsString("FieldTypeId");
            }
        }

        /// <summary>
        /// Override to implement custom functionality that occurs after the object has been serialized for build-time.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty names and type ids are not written, so loading leaves them as they are.
            if (!String.IsNullOrEmpty(_fieldName))
            {
                content.SetProperty("FieldName", _fieldName);
            }
            if (!String.IsNullOrEmpty(_fieldTypeId))
            {
                content.SetProperty("FieldTypeId", _fieldTypeId);
            }
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T">The Type.</typeparam>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override T Clone<T>()
        {
            // Only the field name is copied here.
            ArtifactLibraryFieldPart copy = base.Clone<ArtifactLibraryFieldPart>();
            copy._fieldName = _fieldName;
            return copy as T;
        }

        /// <summary>
        /// Determines whether the object is in a correct state.
        /// </summary>
        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            // Validation uses only the designer's service; without it the part is reported as not
            // connected with the warning flag set.
            if (EnvironmentService != null)
            {
                //Check to see if a connection has been made
                if (EnvironmentService.EnvironmentSettingsManager != null && EnvironmentService.EnvironmentSettingsManager.CurrentEnvironment == null)
                {
                    errors.Add(new ValidationError(GetErrorMessageForField(ErrorMessageType.NotConnected), this));
                    return errors;
                }

                EnvironmentField field = RetrieveField();
                if (field == null)
                {
                    errors.Add(new ValidationError(GetErrorMessageForField(ErrorMessageType.FieldNotExists), this));
                }
                else
                {
                    if (String.IsNullOrEmpty(field.Value))
                    {
                        // An empty value is reported with the warning flag set, while a missing
                        // field is not flagged so.
                        errors.Add(new ValidationError(GetErrorMessageForField(ErrorMessageType.EmptyField), true, this));
                    }
                }

                field = null;
            }

            else
            {
                errors.Add(new ValidationError(GetErrorMessageForField(ErrorMessageType.NotConnected), true, this));
            }
            return errors;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PersistableObject"/> object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Guard so repeated Dispose calls do nothing.
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                //Dispose the Environment manager, if it has been created
                if (_environmentLibraryManager != null&& _environmentLibraryManager != null)
                {
                    _environmentLibraryManager.Dispose();
                }

                if (_environmentLibraryService != null && _environmentLibraryService != null)
                {
                    _environmentLibraryService.Dispose();
                }
            }

            // The name is cleared even without explicit disposal, so Text is empty afterwards.
            _fieldName = String.Empty;
            _environmentLibraryManager = null;
            _environmentLibraryService = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        private EnvironmentField RetrieveField()
        {
            EnvironmentField field = null;
            EnvironmentInstance env = null;
            EnvironmentFieldType fieldType = null;

            if (EnvironmentService != null)
            {
                EnvironmentSettingsManager sManager = EnvironmentService.EnvironmentSettingsManager;
                if (sManager != null)
                {
                    env = sManager.CurrentEnvironment;
                    // The type id is used only to find an environment default when no field has
                    // the stored name.
                    fieldType = sManager.EnvironmentFieldTypes.GetItemById(_fieldTypeId);
                }
            }
            else
            {
                // Falls back to a manager of its own when no designer service is found.
                if (EnvironmentLibrary != null)
                {
                    env = EnvironmentLibrary.CurrentEnvironment;
                    fieldType = EnvironmentLibrary.EnvironmentFieldTypes.GetItemById(_fieldTypeId);
                }
            }
            if (env != null)
            {
                // Looked up by name first; a field found by name wins over the type default.
                field = env.EnvironmentFields.GetItemByName(this.FieldName);

                if (field == null && fieldType != null)
                {
                    field = env.GetDefaultField(fieldType.FieldInstance?.GetType());
                }
            }

            return field;
        }

        private string GetErrorMessageForField(ErrorMessageType messageType)
        {
            //prompt that designer is not connected
            if (messageType == ErrorMessageType.NotConnected)
            {
                return String.Format(Resources.EnvironmentLibrary_NotConnectedError, FieldName);
            }
            else
            {
                //find the containing executable item
                ExecutableItem executableObj = this.FindContainerOfType<ExecutableItem>();
                if (executableObj != null)
                {
                    string objectTypeName = GetContainerFriendlyName(executableObj);
                    if (executableObj.Parent != null)
                    {
                        string parentObjectTypeName = GetParentFriendlyName(executableObj.Parent);
                        if (messageType == ErrorMessageType.EmptyField)
                        {
                            return String.Format(Resources.EnvironmentLibrary_FieldValueEmptyError, FieldName, objectTypeName, executableObj.Parent.Name, parentObjectTypeName);
                        }
                        else
                        {
                            return String.Format(Resources.EnvironmentLibrary_FieldNotExistsError, FieldName, objectTypeName, executableObj.Parent.Name, parentObjectTypeName);

                        }
                    }
                    else
                    {
                        if (messageType == ErrorMessageType.EmptyField)
                        {
                            return String.Format(Resources.EnvironmentLibrary_FieldValueEmptyError_WithoutParent, FieldName, objectTypeName);

                        }
                        else
                        {
                            return String.Format(Resources.EnvironmentLibrary_FieldNotExistsError_WithoutParent, FieldName, objectTypeName);

                        }
                    }

                }
                else
                {
                    if (messageType == ErrorMessageType.EmptyField)
                    {
                        return String.Format(Resources.EnvironmentLibrary_FieldValueEmptyError_WithoutContainer, FieldName);

                    }
                    else
                    {
                        return String.Format(Resources.EnvironmentLibrary_FieldNotExistsError_WithoutContainer, FieldName);
                    }

                }
            }
        }

        private string GetParentFriendlyName(K2Object parent)
        {
            // Types are compared by their direct base type, so a deeper subclass falls through to
            // the base type name.
            if (parent.GetType().BaseType.Equals(typeof(Process)))
            {
                return "Process";
            }
            else if (parent.GetType().BaseType.Equals(typeof(Line)))
            {
                return "Line";
            }
            else if (parent.GetType().BaseType.Equals(typeof(Event)))
            {
                return "Event";
            }
            else if (parent.GetType().BaseType.Equals(typeof(ServerEvent)))
            {
                return "Server Event";
            }
            else if (parent.GetType().BaseType.Equals(typeof(ClientEvent)))
            {
                return "Client Event";
            }
            else if (parent.GetType().BaseType.Equals(typeof(Activity)))
            {
                return "Activity";
            }
            else
            {
                return parent.GetType().BaseType.Name;
            }
        }

        private string GetContainerFriendlyName(ExecutableItem container)
        {
            //get specialized type
            if (container.GetType().Equals(typeof(ActionItem)))
            {
                return "Action Item";
            }
            else if (container.GetType().BaseType.Equals(typeof(DestinationRule)))
            {
                return "Destination Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(EscalationAction)))
            {
                return "Escalation Action";
            }
            else if (container.GetType().BaseType.Equals(typeof(EscalationRule)))
            {
                return "Escalation Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(EventItem)))
            {
                return "Event Item";
            }
            else if (container.GetType().BaseType.Equals(typeof(EventSucceedingRule)))
            {
                return "Event Succeeding Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(ExceptionRule)))
            {
                return "Exception Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(LineRule)))
            {
                return "Line Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(PrecedingRule)))
            {
                return "Preceding Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(Authoring.ProcessFinishRule)))
            {
                return "Process Finish Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(Authoring.ProcessStartRule)))
            {
                return "Process Start Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(StartRule)))
            {
                return "Start Rule";
            }
            else if (container.GetType().BaseType.Equals(typeof(SucceedingRule)))
            {
                return "Succeeding Rule";
            }
            else
            {
                return container.GetType().BaseType.Name;
            }
        }

        #endregion
    }
}
