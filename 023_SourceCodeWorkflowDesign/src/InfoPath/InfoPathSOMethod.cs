/*
 * Holds the settings that identify one method of an object on a server, and keeps them in step
 * with a container, a save format and copies. Each property setter passes its backing field by
 * reference to OnNotifyPropertyChanged under the property's name, and that name is also the key
 * used when saving and loading. OnSave writes only values that differ from their empty default,
 * and OnLoad sets back, through the setters, only the keys it finds. Clone copies every field and
 * gives the copy its own clone of the server field. GetSmartObjectServerConnectionString prefers
 * that server field and falls back to the plain Server string.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Authoring;
using SmartObjects = SourceCode.SmartObjects.Client;
using System.ComponentModel;

namespace SourceCode.Workflow.Design.InfoPath
{
    /// <summary>
    /// Its containing list comes from an InfoPathSOMethodCollection that holds it, and its identity
    /// comes from GetKey.
    /// </summary>
    public class InfoPathSOMethod : PersistableContainerObject
    {
        /// <summary>
        /// Used as the connection string only when _smartObjectServer is null.
        /// </summary>
        private string _server;
        private string _serverEnviromentFieldDescription;
        /// <summary>
        /// Starts at 5555 with the parameterless constructor, and is skipped by OnSave when it is
        /// 0.
        /// </summary>
        private int _port;
        /// <summary>
        /// No constructor sets this, so it starts null.
        /// </summary>
        private string _categoryName;
        private string _guid;
        private string _name;
        private string _displayName;
        private string _methodName;
        private string _methodDisplayName;
        private bool _isListMethod;
        private bool _addToMainDataSource;
        /// <summary>
        /// Owned by this object: disposed in Dispose(true) and deep-cloned in Clone, so a copy
        /// never shares it.
        /// </summary>
        private K2Field _smartObjectServer;

        /// <summary>
        /// Chains to the full constructor with empty strings, port 5555 and no list method.
        /// </summary>
        public InfoPathSOMethod() :
            this(string.Empty, 5555, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false)
        {
        }

        /// <summary>
        /// Assigns fields directly rather than through the setters, so building an object raises no
        /// property change; CategoryName and SmartObjectServer stay null.
        /// </summary>
        public InfoPathSOMethod(string server, int port, string guid, string name,
                                         string displayname, string methodname, string methoddisplayname, string serverEnviromentFieldDescription, bool islistmethod)
        {
            _server = server;
            _port = port;
            _guid = guid;
            _name = name;
            _displayName = displayname;
            _methodName = methodname;
            _methodDisplayName = methoddisplayname;
            _serverEnviromentFieldDescription = serverEnviromentFieldDescription;
            _isListMethod = islistmethod;
            _addToMainDataSource = false;
        }

        #region Public Properties

        public string Server
        {
            get { return _server; }
            // Every setter below follows this pattern, and its string matches the key used in
            // OnSave and OnLoad.
            set { OnNotifyPropertyChanged("Server", ref _server, value); }
        }

        public string ServerEnviromentFieldDescription
        {
            get { return _serverEnviromentFieldDescription; }
            set { OnNotifyPropertyChanged("ServerEnviromentFieldDescription", ref _serverEnviromentFieldDescription, value); }
        }

        public int Port
        {
            get { return _port; }
            set { OnNotifyPropertyChanged("Port", ref _port, value); }
        }

        public string CategoryName
        {
            get { return _categoryName; }
            set { OnNotifyPropertyChanged("CategoryName", ref _categoryName, value); }
        }

        public string Guid
        {
            get { return _guid; }
            set { OnNotifyPropertyChanged("Guid", ref _guid, value); }
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { OnNotifyPropertyChanged("DisplayName", ref _displayName, value); }
        }

        public string MethodName
        {
            get { return _methodName; }
            set { OnNotifyPropertyChanged("MethodName", ref _methodName, value); }
        }

        public string MethodDisplayName
        {
            get { return _methodDisplayName; }
            set { OnNotifyPropertyChanged("MethodDisplayName", ref _methodDisplayName, value); }
        }

        public bool IsListMethod
        {
            get { return _isListMethod; }
            set { OnNotifyPropertyChanged("IsListMethod", ref _isListMethod, value); }
        }

        public bool AddToMainDataSource
        {
            get { return _addToMainDataSource; }
            set { OnNotifyPropertyChanged("AddToMainDataSource", ref _addToMainDataSource, value); }
        }

        /// <summary>
        /// Encapsulates a K2Server that is a SmartObject's server (<see cref="SmartObjectClientServer"/>)
        /// </summary>
        /// <value>The K2 SmartObject server.</value>
        public K2Field SmartObjectServer
        {
            get { return _smartObjectServer; }
            set { OnNotifyPropertyChanged("SmartObjectServer", ref _smartObjectServer, value); }
        }

        #endregion Public Properties

        #region Persistence

        /// <summary>
        /// The base state is saved first, then only non-default values. An empty or null string, a
        /// port of 0, a false flag or a null server field writes nothing. So a port of 0 is not
        /// saved, and an object made with the parameterless constructor reads back 5555.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(_server)) content.SetProperty("Server", _server);
            if (!string.IsNullOrEmpty(_serverEnviromentFieldDescription)) content.SetProperty("ServerEnviromentFieldDescription", _serverEnviromentFieldDescription);

            if (_port != 0) content.SetProperty("Port", _port);
            if (!string.IsNullOrEmpty(_categoryName)) content.SetProperty("CategoryName", _categoryName);
            if (!string.IsNullOrEmpty(_guid)) content.SetProperty("Guid", _guid);
            if (!string.IsNullOrEmpty(_name)) content.SetProperty("Name", _name);
            if (!string.IsNullOrEmpty(_displayName)) content.SetProperty("DisplayName", _displayName);
            if (!string.IsNullOrEmpty(_methodName)) content.SetProperty("MethodName", _methodName);
            if (!string.IsNullOrEmpty(_methodDisplayName)) content.SetProperty("MethodDisplayName", _methodDisplayName);
            if (_isListMethod) content.SetProperty("IsListMethod", _isListMethod);
            if (_addToMainDataSource) content.SetProperty("AddToMainDataSource", _addToMainDataSource);
            if (_smartObjectServer != null) content.SetProperty("SmartObjectServer", _smartObjectServer);
        }

        /// <summary>
        /// Missing keys leave the constructor's values in place. Values that are present go through
        /// the setters, so loading raises property changes, unlike construction.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Server")) Server = content.GetPropertyAsString("Server");
            if (content.HasProperty("ServerEnviromentFieldDescription")) ServerEnviromentFieldDescription = content.GetPropertyAsString("ServerEnviromentFieldDescription");

            if (content.HasProperty("Port")) Port = content.GetPropertyAsInteger("Port");
            if (content.HasProperty("CategoryName")) CategoryName = content.GetPropertyAsString("CategoryName");
            if (content.HasProperty("Guid")) Guid = content.GetPropertyAsString("Guid");
            if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("DisplayName")) DisplayName = content.GetPropertyAsString("DisplayName");
            if (content.HasProperty("MethodName")) MethodName = content.GetPropertyAsString("MethodName");
            if (content.HasProperty("MethodDisplayName")) MethodDisplayName = content.GetPropertyAsString("MethodDisplayName");
            if (content.HasProperty("IsListMethod")) IsListMethod = content.GetPropertyAsBoolean("IsListMethod");
            if (content.HasProperty("AddToMainDataSource")) AddToMainDataSource = content.GetPropertyAsBoolean("AddToMainDataSource");
            // The stored object is cast directly, so anything other than a K2Field throws
            // InvalidCastException.
            if (content.HasProperty("SmartObjectServer")) SmartObjectServer = (K2Field)content.GetPropertyAsPersistableObject("SmartObjectServer");
        }

        /// <summary>
        /// Starts from the base class's clone, then copies each field through the setters. Strings
        /// can be shared because they are immutable.
        /// </summary>
        public override T Clone<T>()
        {
            InfoPathSOMethod newObject = base.Clone<InfoPathSOMethod>();

            newObject.Server = _server;
            newObject.ServerEnviromentFieldDescription = _serverEnviromentFieldDescription;
            newObject.Port = _port;
            newObject.CategoryName = _categoryName;
            newObject.Guid = _guid;
            newObject.Name = _name;
            newObject.DisplayName = _displayName;
            newObject.MethodName = _methodName;
            newObject.MethodDisplayName = _methodDisplayName;
            newObject.IsListMethod = _isListMethod;
            newObject.AddToMainDataSource = _addToMainDataSource;
            // When this object has no server field, the copy's field is left as the base clone
            // made it.
            if(_smartObjectServer != null)
            {
                newObject.SmartObjectServer = _smartObjectServer.Clone<K2Field>();
            }

            // The as cast gives null if T cannot hold an InfoPathSOMethod.
            return newObject as T;
        }

        /// <summary>
        /// Yields the collection's Dictionary only when the container is an
        /// InfoPathSOMethodCollection; with no container, or any other kind, it yields null.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                if (Container is InfoPathSOMethodCollection)
                    return ((InfoPathSOMethodCollection)Container).Dictionary;

                return null;
            }
        }

        /// <summary>
        /// Joins Name and MethodName with an underscore, so Name "Order" and MethodName "Load" give
        /// "Order_Load". Null parts format as empty, giving "_Load". Underscores inside the parts
        /// can make two different pairs give one key: "A_B" with "C" and "A" with "B_C" both give
        /// "A_B_C".
        /// </summary>
        public string GetKey()
        {
            return string.Format("{0}_{1}", this.Name, this.MethodName);
        }

        /// <summary>
        /// Gets an appropriate K2 SmartObject connection string that can be used with SmartObjectContext for running this method on the required 
        /// server environment.
        /// </summary>
        /// <remarks>Currently the fall back position is to use the deprecated property Server when no SmartObject server field is set.</remarks>
        /// <returns>An appropriate connection string that can be used with <see cref="SmartObjects.SmartObjectClientServerWithConnection.CreateConnection"/>
        /// for running this method on the required server environment.</returns>
        public string GetSmartObjectServerConnectionString()
        {
            // Without a server field, the older Server string is returned as is, even when it is
            // empty.
            if(this.SmartObjectServer == null)
            {
                return this.Server;
            }
            else
            {
                // Once a server field is set, its DesignTimeValue is returned and Server is
                // ignored.
                return this.SmartObjectServer.DesignTimeValue;
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// The owned server field is disposed only when disposing is true. The references are
        /// cleared in both cases, and the base runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _smartObjectServer != null)
            {
                _smartObjectServer.Dispose();
            }

            // After disposal every string getter and SmartObjectServer return null, while Port and
            // the flags keep their values.
            _server = null;
            _serverEnviromentFieldDescription = null;
            _categoryName = null;
            _guid = null;
            _name = null;
            _displayName = null;
            _methodName = null;
            _methodDisplayName = null;
            _smartObjectServer = null;

            base.Dispose(disposing);
        }

        #endregion
    }
}
