/*
 * Describes a data source bound to a named method, made of server and field K2Field references,
 * method name and type, and select, insert, update and delete command strings. It also holds ten
 * property collections: an input and a return collection for each of method, select, update,
 * insert and delete. The constructor fills every member with an empty value and assigns a short
 * random Id. OnSave writes non-empty values and existing collections, and OnLoad reads back
 * whichever keys are present into the members that already exist. Clone copies the whole graph,
 * and Dispose disposes each K2Field and each contained ASPNETProperty before dropping every
 * reference.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Collections;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class ASPNETSmartObjectSource : PersistableContainerObject
    {
        /// <summary>
        /// Short identifier, by default the first hyphen-separated group of a new GUID; replaced by
        /// the saved value when OnLoad finds an Id key.
        /// </summary>
        private string _id;
        private K2Field _smartObjectServer;
        /// <summary>
        /// Backs the SmartObjectField property; the serialization key and change-notification name
        /// are SmartObjectField, not the field name.
        /// </summary>
        private K2Field _sSmartObjectField;
        private string _smartObjectName;
        private string _methodName;
        private string _methodType;
        private string _selectCommand;
        private string _insertCommand;
        private string _updateCommand;
        private string _deleteCommand;
        /// <summary>
        /// Each of these ten collections is created with this instance as its parent, both in the
        /// constructor and in the lazy getters.
        /// </summary>
        private ASPNETPropertyCollection _methodInputProperties;
        private ASPNETPropertyCollection _selectInputProperties;
        private ASPNETPropertyCollection _updateInputProperties;
        private ASPNETPropertyCollection _insertInputProperties;
        private ASPNETPropertyCollection _deleteInputProperties;
        private ASPNETPropertyCollection _methodReturnProperties;
        private ASPNETPropertyCollection _selectReturnProperties;
        private ASPNETPropertyCollection _updateReturnProperties;
        private ASPNETPropertyCollection _insertReturnProperties;
        private ASPNETPropertyCollection _deleteReturnProperties;
        /// <summary>
        /// Persisted and cloned only when true.
        /// </summary>
        private bool _isFieldsReadOnly;
        
        /// <summary>
        /// Chains to the parameterless constructor first, so all defaults and the generated Id
        /// exist before the container is assigned.
        /// </summary>
        public ASPNETSmartObjectSource(PersistableContainerObject parent)
            : this()
        {
            Container = parent;
        }

        /// <summary>
        /// Constructor for this class
        /// </summary>
        public ASPNETSmartObjectSource()
        {
                // Scalar defaults are set through the setters, so each initial value goes through
                // OnNotifyPropertyChanged like a later edit would.
                SmartObjectServer = new K2Field();
                SmartObjectField = new K2Field();
                SmartObjectName = "";
                MethodName = "";
                MethodType = "";
                SelectCommand = "";
                InsertCommand = "";
                UpdateCommand = "";
                DeleteCommand = "";
                IsFieldsReadOnly = false;
            // The collections are created up front with this instance as parent, so OnLoad and
            // Clone find them in place from the start.
            MethodInputProperties = new ASPNETPropertyCollection(this);
            SelectInputProperties = new ASPNETPropertyCollection(this);
            UpdateInputProperties = new ASPNETPropertyCollection(this);
            InsertInputProperties = new ASPNETPropertyCollection(this);
            DeleteInputProperties = new ASPNETPropertyCollection(this);
            MethodReturnProperties = new ASPNETPropertyCollection(this);
            SelectReturnProperties = new ASPNETPropertyCollection(this);
            UpdateReturnProperties = new ASPNETPropertyCollection(this);
            InsertReturnProperties = new ASPNETPropertyCollection(this);
            DeleteReturnProperties = new ASPNETPropertyCollection(this);
            if (Id == null)
            {
                Id = string.Empty;
            }
            // On a new object the Id getter has already turned the null field into an empty
            // string, so this branch runs. The GUID text is split on hyphens and the first group
            // of eight hex digits is kept; for example, 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives
            // 3f2504e0.
            if (Id == string.Empty)
            {
                Id = Guid.NewGuid().ToString().Split('-')[0];
            }
        }

        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get
            {
                // A null backing field is replaced through the setter with an empty value before
                // it is returned. The string, K2Field and collection getters in this class follow
                // the same pattern.
                if (_id == null)
                {
                    Id = string.Empty;
                }
                return _id;
            }
            set
            {
                OnNotifyPropertyChanged("Id", ref _id, value);
            }
        }
        public K2Field SmartObjectServer
        {
            get
            {
                if (_smartObjectServer == null)
                {
                    SmartObjectServer = new K2Field();
                }
                return _smartObjectServer;
            }
            set
            {
                OnNotifyPropertyChanged("SmartObjectServer", ref _smartObjectServer, value);
            }
        }
        public K2Field SmartObjectField
        {
            get
            {
                // Tests _sSmartObjectField, the backing field for this property, and fills it
                // through the SmartObjectField setter.
                if (_sSmartObjectField == null)
                {
                    SmartObjectField = new K2Field();
                }
                return _sSmartObjectField;
            }
            set
            {
                OnNotifyPropertyChanged("SmartObjectField", ref _sSmartObjectField, value);
            }
        }
        public string SmartObjectName
        {
            get
            {
                if (_smartObjectName == null)
                {
                    SmartObjectName = string.Empty;
                }
                return _smartObjectName;
            }
            set
            {
                OnNotifyPropertyChanged("SmartObjectName", ref _smartObjectName, value);
            }
        }
        public string MethodName
        {
            get
            {
                if (_methodName == null)
                {
                    MethodName = string.Empty;
                }
                return _methodName;
            }
            set
            {
                OnNotifyPropertyChanged("MethodName", ref _methodName, value);
            }
        }

        public string MethodType
        {
            get
            {
                if (_methodType == null)
                {
                    MethodType = string.Empty;
                }
                return _methodType;
            }
            set
            {
                OnNotifyPropertyChanged("MethodType", ref _methodType, value);
            }
        }

        /// <summary>
        /// The four command strings stand apart from the property collections; each one is saved,
        /// loaded and cloned under its own key.
        /// </summary>
        public string SelectCommand
        {
            get
            {
                if (_selectCommand == null)
                {
                    SelectCommand = string.Empty;
                }
                return _selectCommand;
            }
            set
            {
                OnNotifyPropertyChanged("SelectCommand", ref _selectCommand, value);
            }
        }
        public string InsertCommand
        {
            get
            {
                if (_insertCommand == null)
                {
                    InsertCommand = string.Empty;
                }
                return _insertCommand;
            }
            set
            {
                OnNotifyPropertyChanged("InsertCommand", ref _insertCommand, value);
            }
        }
        public string UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    UpdateCommand = string.Empty;
                }
                return _updateCommand;
            }
            set
            {
                OnNotifyPropertyChanged("UpdateCommand", ref _updateCommand, value);
            }
        }
        public string DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    DeleteCommand = string.Empty;
                }
                return _deleteCommand;
            }
            set
            {
                OnNotifyPropertyChanged("DeleteCommand", ref _deleteCommand, value);
            }
        }
        public ASPNETPropertyCollection MethodInputProperties
        {
            get
            {
                // A collection created here also gets this instance as parent, matching the
                // constructor. This path is taken when a read follows Dispose, which sets every
                // collection field to null.
                if (_methodInputProperties == null)
                {
                    MethodInputProperties = new ASPNETPropertyCollection(this);
                }
                return _methodInputProperties;
            }
            set
            {
                OnNotifyPropertyChanged("MethodInputProperties", ref _methodInputProperties, value);
            }
        }
        public ASPNETPropertyCollection SelectInputProperties
        {
            get
            {
                if (_selectInputProperties == null)
                {
                    SelectInputProperties = new ASPNETPropertyCollection(this);
                }
                return _selectInputProperties;
            }
            set
            {
                OnNotifyPropertyChanged("SelectInputProperties", ref _selectInputProperties, value);
            }
        }
        public ASPNETPropertyCollection UpdateInputProperties
        {
            get
            {
                if (_updateInputProperties == null)
                {
                    UpdateInputProperties = new ASPNETPropertyCollection(this);
                }
                return _updateInputProperties;
            }
            set
            {
                OnNotifyPropertyChanged("UpdateInputProperties", ref _updateInputProperties, value);
            }
        }
        public ASPNETPropertyCollection InsertInputProperties
        {
            get
            {
                if (_insertInputProperties == null)
                {
                    InsertInputProperties = new ASPNETPropertyCollection(this);
                }
                return _insertInputProperties;
            }
            set
            {
                OnNotifyPropertyChanged("InsertInputProperties", ref _insertInputProperties, value);
            }
        }
        public ASPNETPropertyCollection DeleteInputProperties
        {
            get
            {
                if (_deleteInputProperties == null)
                {
                    DeleteInputProperties = new ASPNETPropertyCollection(this);
                }
                return _deleteInputProperties;
            }
            set
            {
                OnNotifyPropertyChanged("DeleteInputProperties", ref _deleteInputProperties, value);
            }
        }
        public ASPNETPropertyCollection MethodReturnProperties
        {
            get
            {
                if (_methodReturnProperties == null)
                {
                    MethodReturnProperties = new ASPNETPropertyCollection(this);
                }
                return _methodReturnProperties;
            }
            set
            {
                OnNotifyPropertyChanged("MethodReturnProperties", ref _methodReturnProperties, value);
            }
        }
        public ASPNETPropertyCollection SelectReturnProperties
        {
            get
            {
                if (_selectReturnProperties == null)
                {
                    SelectReturnProperties = new ASPNETPropertyCollection(this);
                }
                return _selectReturnProperties;
            }
            set
            {
                OnNotifyPropertyChanged("SelectReturnProperties", ref _selectReturnProperties, value);
            }
        }
        public ASPNETPropertyCollection UpdateReturnProperties
        {
            get
            {
                if (_updateReturnProperties == null)
                {
                    UpdateReturnProperties = new ASPNETPropertyCollection(this);
                }
                return _updateReturnProperties;
            }
            set
            {
                OnNotifyPropertyChanged("UpdateReturnProperties", ref _updateReturnProperties, value);
            }
        }
        public ASPNETPropertyCollection InsertReturnProperties
        {
            get
            {
                if (_insertReturnProperties == null)
                {
                    InsertReturnProperties = new ASPNETPropertyCollection(this);
                }
                return _insertReturnProperties;
            }
            set
            {
                OnNotifyPropertyChanged("InsertReturnProperties", ref _insertReturnProperties, value);
            }
        }
        public ASPNETPropertyCollection DeleteReturnProperties
        {
            get
            {
                if (_deleteReturnProperties == null)
                {
                    DeleteReturnProperties = new ASPNETPropertyCollection(this);
                }
                return _deleteReturnProperties;
            }
            set
            {
                OnNotifyPropertyChanged("DeleteReturnProperties", ref _deleteReturnProperties, value);
            }
        }

        public bool IsFieldsReadOnly
        {
            get
            {
                return _isFieldsReadOnly;
            }
            set
            {
                OnNotifyPropertyChanged("IsFieldsReadOnly", ref _isFieldsReadOnly, value);
            }
        }

        /// <summary>
        /// base.OnLoad runs first, then the scalar values, then the ten collections.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // When there is no Id key, the random Id generated by the constructor stays, so
            // content saved without an Id gets a new one on each load.
            if (content.HasProperty("Id")) Id = content.GetPropertyAsString("Id");
            // The stored object is cast to K2Field, so a value of any other type under this key
            // throws InvalidCastException.
            if (content.HasProperty("SmartObjectField")) SmartObjectField = (K2Field)content.GetPropertyAsPersistableObject("SmartObjectField");
            if (content.HasProperty("SmartObjectServer")) SmartObjectServer = (K2Field)content.GetPropertyAsPersistableObject("SmartObjectServer");
            if (content.HasProperty("MethodName")) MethodName = content.GetPropertyAsString("MethodName");
            if (content.HasProperty("MethodType")) MethodType = content.GetPropertyAsString("MethodType");
            if (content.HasProperty("SmartObjectName")) SmartObjectName = content.GetPropertyAsString("SmartObjectName");
            if (content.HasProperty("SelectCommand")) SelectCommand = content.GetPropertyAsString("SelectCommand");
            if (content.HasProperty("InsertCommand")) InsertCommand = content.GetPropertyAsString("InsertCommand");
            if (content.HasProperty("UpdateCommand")) UpdateCommand = content.GetPropertyAsString("UpdateCommand");
            if (content.HasProperty("DeleteCommand")) DeleteCommand = content.GetPropertyAsString("DeleteCommand");
            if (content.HasProperty("IsFieldsReadOnly")) IsFieldsReadOnly = content.GetPropertyAsBoolean("IsFieldsReadOnly");

            // Existing collections are not replaced; the getter supplies the current collection,
            // creating it if null, and GetListProperty fills it from the list saved under the same
            // key OnSave uses.
            if (content.HasProperty("MethodInputProperties")) content.GetListProperty("MethodInputProperties", MethodInputProperties);
            if (content.HasProperty("SelectInputProperties")) content.GetListProperty("SelectInputProperties", SelectInputProperties);
            if (content.HasProperty("UpdateInputProperties")) content.GetListProperty("UpdateInputProperties", UpdateInputProperties);
            if (content.HasProperty("InsertInputProperties")) content.GetListProperty("InsertInputProperties", InsertInputProperties);
            if (content.HasProperty("DeleteInputProperties")) content.GetListProperty("DeleteInputProperties", DeleteInputProperties);

            if (content.HasProperty("MethodReturnProperties")) content.GetListProperty("MethodReturnProperties", MethodReturnProperties);
            if (content.HasProperty("SelectReturnProperties")) content.GetListProperty("SelectReturnProperties", SelectReturnProperties);
            if (content.HasProperty("UpdateReturnProperties")) content.GetListProperty("UpdateReturnProperties", UpdateReturnProperties);
            if (content.HasProperty("InsertReturnProperties")) content.GetListProperty("InsertReturnProperties", InsertReturnProperties);
            if (content.HasProperty("DeleteReturnProperties")) content.GetListProperty("DeleteReturnProperties", DeleteReturnProperties);
        }

        /// <summary>
        /// Uses the same keys as OnLoad, so content written here can be read back. Each value is
        /// guarded, so an absent key on load means the empty or false default.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Works on backing fields, so saving causes no lazy creation. Empty strings, and
            // K2Fields that K2Field.IsNullOrEmpty reports as empty, are left out and keep their
            // defaults on reload. Example: a source whose only command is SelectCommand writes no
            // InsertCommand, UpdateCommand or DeleteCommand key.
            if (!string.IsNullOrEmpty(_id)) content.SetProperty("Id", _id);
            if (!K2Field.IsNullOrEmpty(_sSmartObjectField)) content.SetProperty("SmartObjectField", _sSmartObjectField);
            if (!K2Field.IsNullOrEmpty(_smartObjectServer)) content.SetProperty("SmartObjectServer", _smartObjectServer);
            if (!string.IsNullOrEmpty(_smartObjectName)) content.SetProperty("SmartObjectName", _smartObjectName);
            if (!string.IsNullOrEmpty(_methodName)) content.SetProperty("MethodName", _methodName);
            if (!string.IsNullOrEmpty(_methodType)) content.SetProperty("MethodType", _methodType);
            if (!string.IsNullOrEmpty(_selectCommand)) content.SetProperty("SelectCommand", _selectCommand);
            if (!string.IsNullOrEmpty(_selectCommand)) content.SetProperty("SelectCommand", _selectCommand);
            if (!string.IsNullOrEmpty(_insertCommand)) content.SetProperty("InsertCommand", _insertCommand);
            if (!string.IsNullOrEmpty(_updateCommand)) content.SetProperty("UpdateCommand", _updateCommand);
            if (!string.IsNullOrEmpty(_deleteCommand)) content.SetProperty("DeleteCommand", _deleteCommand);

            // A collection is written whenever the field is non-null, even with no items; only one
            // set to null by Dispose is skipped.
            if (_methodInputProperties != null) content.SetListProperty("MethodInputProperties", _methodInputProperties);
            if (_selectInputProperties != null) content.SetListProperty("SelectInputProperties", _selectInputProperties);
            if (_updateInputProperties != null) content.SetListProperty("UpdateInputProperties", _updateInputProperties);
            if (_insertInputProperties != null) content.SetListProperty("InsertInputProperties", _insertInputProperties);
            if (_deleteInputProperties != null) content.SetListProperty("DeleteInputProperties", _deleteInputProperties);

            if (_methodReturnProperties != null) content.SetListProperty("MethodReturnProperties", _methodReturnProperties);
            if (_selectReturnProperties != null) content.SetListProperty("SelectReturnProperties", _selectReturnProperties);
            if (_updateReturnProperties != null) content.SetListProperty("UpdateReturnProperties", _updateReturnProperties);
            if (_insertReturnProperties != null) content.SetListProperty("InsertReturnProperties", _insertReturnProperties);
            if (_deleteReturnProperties != null) content.SetListProperty("DeleteReturnProperties", _deleteReturnProperties);

            // Written only when true; without the key, OnLoad leaves the flag false.
            if (_isFieldsReadOnly) content.SetProperty("IsFieldsReadOnly", _isFieldsReadOnly);
        }
        /// <summary>
        /// Takes a new instance from base.Clone, copies the scalars, clones the K2Fields, and
        /// clones each ASPNETProperty into the matching collection of the copy.
        /// </summary>
        public override T Clone<T>()
        {
            var item = base.Clone<ASPNETSmartObjectSource>();
            // Copied unconditionally, so the clone ends with the source's Id whatever Id the new
            // instance held before.
            item.Id = Id;
            // K2Fields are cloned rather than shared, so edits to the copy do not reach the
            // source's objects. Empty values are skipped, leaving the clone's own values for those
            // members.
            if (!K2Field.IsNullOrEmpty(_smartObjectServer)) item.SmartObjectServer = _smartObjectServer.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_sSmartObjectField)) item.SmartObjectField = _sSmartObjectField.Clone<K2Field>();
            if (!string.IsNullOrEmpty(_smartObjectName)) item.SmartObjectName = _smartObjectName;
            if (!string.IsNullOrEmpty(_methodName)) item.MethodName = _methodName;
            if (!string.IsNullOrEmpty(_methodType)) item.MethodType = _methodType;
            if (!string.IsNullOrEmpty(_selectCommand)) item.SelectCommand = _selectCommand;
            if (!string.IsNullOrEmpty(_insertCommand)) item.InsertCommand = _insertCommand;
            if (!string.IsNullOrEmpty(_updateCommand)) item.UpdateCommand = _updateCommand;
            if (!string.IsNullOrEmpty(_deleteCommand)) item.DeleteCommand = _deleteCommand;
            // Copied only when true.
            if (_isFieldsReadOnly) item.IsFieldsReadOnly = _isFieldsReadOnly;

            // Each item is cloned and appended through the clone's getter, which creates the
            // target collection if it is null. Items are appended in source order, and no item is
            // added by reference.
            if (_methodInputProperties != null)
                foreach (ASPNETProperty param in _methodInputProperties)
                    item.MethodInputProperties.Add(param.Clone<ASPNETProperty>());

            if (_selectInputProperties != null)
                foreach (ASPNETProperty param in _selectInputProperties)
                    item.SelectInputProperties.Add(param.Clone<ASPNETProperty>());

            if (_updateInputProperties != null)
                foreach (ASPNETProperty param in _updateInputProperties)
                    item.UpdateInputProperties.Add(param.Clone<ASPNETProperty>());

            if (_insertInputProperties != null)
                foreach (ASPNETProperty param in _insertInputProperties)
                    item.InsertInputProperties.Add(param.Clone<ASPNETProperty>());

            if (_deleteInputProperties != null)
                foreach (ASPNETProperty param in _deleteInputProperties)
                    item.DeleteInputProperties.Add(param.Clone<ASPNETProperty>());

            if (_methodReturnProperties != null)
                foreach (ASPNETProperty param in _methodReturnProperties)
                    item.MethodReturnProperties.Add(param.Clone<ASPNETProperty>());

            if (_selectReturnProperties != null)
                foreach (ASPNETProperty param in _selectReturnProperties)
                    item.SelectReturnProperties.Add(param.Clone<ASPNETProperty>());

            if (_updateReturnProperties != null)
                foreach (ASPNETProperty param in _updateReturnProperties)
                    item.UpdateReturnProperties.Add(param.Clone<ASPNETProperty>());

            if (_insertReturnProperties != null)
                foreach (ASPNETProperty param in _insertReturnProperties)
                    item.InsertReturnProperties.Add(param.Clone<ASPNETProperty>());

            if (_deleteReturnProperties != null)
                foreach (ASPNETProperty param in _deleteReturnProperties)
                    item.DeleteReturnProperties.Add(param.Clone<ASPNETProperty>());

            return item as T;
        }

        protected override void Dispose(bool disposing)
        {
            // Contained objects are disposed only on an explicit dispose. For each collection,
            // every item is disposed first and the collection is then emptied, so it holds no
            // disposed items afterwards.
            if (disposing)
            {
                if (_smartObjectServer != null)
                    _smartObjectServer.Dispose();

                if (_sSmartObjectField != null)
                    _sSmartObjectField.Dispose();

                if (_methodInputProperties != null)
                {
                    foreach (ASPNETProperty param in _methodInputProperties)
                        param.Dispose();
                    _methodInputProperties.Clear();
                }

                if (_selectInputProperties != null)
                {
                    foreach (ASPNETProperty param in _selectInputProperties)
                        param.Dispose();
                    _selectInputProperties.Clear();
                }

                if (_updateInputProperties != null)
                {
                    foreach (ASPNETProperty param in _updateInputProperties)
                        param.Dispose();
                    _updateInputProperties.Clear();
                }

                if (_insertInputProperties != null)
                {
                    foreach (ASPNETProperty param in _insertInputProperties)
                        param.Dispose();
                    _insertInputProperties.Clear();
                }

                if (_deleteInputProperties != null)
                {
                    foreach (ASPNETProperty param in _deleteInputProperties)
                        param.Dispose();
                    _deleteInputProperties.Clear();
                }

                if (_methodReturnProperties != null)
                {
                    foreach (ASPNETProperty param in _methodReturnProperties)
                        param.Dispose();
                    _methodReturnProperties.Clear();
                }

                if (_selectReturnProperties != null)
                {
                    foreach (ASPNETProperty param in _selectReturnProperties)
                        param.Dispose();
                    _selectReturnProperties.Clear();
                }

                if (_updateReturnProperties != null)
                {
                    foreach (ASPNETProperty param in _updateReturnProperties)
                        param.Dispose();
                    _updateReturnProperties.Clear();
                }

                if (_insertReturnProperties != null)
                {
                    foreach (ASPNETProperty param in _insertReturnProperties)
                        param.Dispose();
                    _insertReturnProperties.Clear();
                }

                if (_deleteReturnProperties != null)
                {
                    foreach (ASPNETProperty param in _deleteReturnProperties)
                        param.Dispose();
                    _deleteReturnProperties.Clear();
                }
            }
            // References are dropped on both paths before base.Dispose runs. A later read goes
            // through the lazy getters and gets new empty members.
            _smartObjectServer = null;            
            _sSmartObjectField = null;
            _methodInputProperties = null;
            _selectInputProperties = null;
            _updateInputProperties = null;
            _deleteInputProperties = null;
            _methodReturnProperties = null;
            _selectReturnProperties = null;
            _updateReturnProperties = null;
            _insertReturnProperties = null;
            _deleteReturnProperties = null;
            _insertInputProperties = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null; the property collections are instead walked one by one in OnSave, OnLoad,
        /// Clone and Dispose.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get 
            {
                return null;
            }
        }
    }
}
