/*
 * Describes a SmartObject call and turns it into runtime data for SmartObjectResolver. Server,
 * object name, GUID, method and property name are plain settings. GetGetRuntimeData copies them
 * into the simple-properties dictionary as ValueResolverData entries, then has RuntimeDataBuilder
 * serialize the whole provider, including its Inputs, Returns and Locals dictionaries of nested
 * providers. IsList and ValueType back both the public properties and the IRuntimeDataInfo
 * members, so a value set through either is seen by both.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework.Data;

namespace SourceCode.Data.Resolvers
{
    public class SmartObjectResolverData : IRuntimeDataProvider2, IRuntimeDataProvider, IComplexPropertiesProvider, ISimplePropertiesProvider, IRuntimeDataInfo
    {
        #region Fields

        private string _server;
        private bool _isList;
        private Type _valueType;
        private string _smartObjectName;
        private Guid _smartObjectGuid;
        private string _methodName;
        private string _propertyName;
        /// <summary>
        /// These are created on first access by their properties. Inputs and Returns carry the same
        /// names as the collections SmartObjectResolver reads.
        /// </summary>
        private Dictionary<string, IRuntimeDataProvider> _locals;
        private Dictionary<string, IRuntimeDataProvider> _inputs;
        private Dictionary<string, IRuntimeDataProvider> _returns;
        private Dictionary<string, IRuntimeDataProvider> _simpleProperties;

        #endregion

        #region Constructor

        public SmartObjectResolverData()
        {
            //This constructor is required in order for serialization to work.
        }

        /// <summary>
        /// Sets only the server; the other settings keep their defaults until assigned.
        /// </summary>
        public SmartObjectResolverData(string server)
        {
            this.Server = server;
        }

        #endregion

        #region Public Properties

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string SmartObjectName
        {
            get { return _smartObjectName; }
            set { _smartObjectName = value; }
        }

        public Guid SmartObjectGuid
        {
            get { return _smartObjectGuid; }
            set { _smartObjectGuid = value; }
        }

        public string MethodName
        {
            get { return _methodName; }
            set { _methodName = value; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        public bool IsList
        {
            get { return _isList; }
            set { _isList = value; }
        }

        public Type ValueType
        {
            get { return _valueType; }
            set { _valueType = value; }
        }

        #endregion

        #region IRuntimeDataProvider Members

        public string GetGetRuntimeData()
        {
            // Going through the interface reaches the explicitly implemented Properties
            // dictionary, which the class's public members do not expose.
            ISimplePropertiesProvider provider = this;

            // Entries are overwritten on each call, so the serialized values reflect the current
            // settings. The key names match those that SmartObjectResolver.OnGetValue looks up.
            provider.Properties["Server"] = new ValueResolverData(this.Server);
            provider.Properties["SmartObjectName"] = new ValueResolverData(this.SmartObjectName);
            provider.Properties["MethodName"] = new ValueResolverData(this.MethodName);
            // The GUID is sent in its string form, and SmartObjectResolver.OnGetValue does not
            // read this key.
            provider.Properties["SmartObjectGuid"] = new ValueResolverData(this.SmartObjectGuid.ToString());
            provider.Properties["PropertyName"] = new ValueResolverData(this.PropertyName);

            // The cast selects the IRuntimeDataProvider2 overload, whose interface carries
            // ResolverId to name the target resolver.
            return RuntimeDataBuilder.GetRuntimeData((IRuntimeDataProvider2)this);
        }

        public string GetSetRuntimeData()
        {
            // Always throws, so only the get path of this provider can be used.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region IComplexPropertiesProvider Members

        public Dictionary<string, IRuntimeDataProvider> Locals
        {
            get
            {
                if (_locals == null)
                    _locals = new Dictionary<string, IRuntimeDataProvider>();

                return _locals;
            }
        }

        public Dictionary<string, IRuntimeDataProvider> Inputs
        {
            get
            {
                if (_inputs == null)
                    _inputs = new Dictionary<string, IRuntimeDataProvider>();

                return _inputs;
            }
        }

        public Dictionary<string, IRuntimeDataProvider> Returns
        {
            get
            {
                if (_returns == null)
                    _returns = new Dictionary<string, IRuntimeDataProvider>();

                return _returns;
            }
        }

        #endregion

        #region IRuntimeDataInfo Members

        Type IRuntimeDataInfo.ValueType
        {
            get
            {
                return _valueType;
            }
            set
            {
                _valueType = value;
            }
        }

        bool IRuntimeDataInfo.IsList
        {
            get
            {
                return _isList;
            }
            set
            {
                _isList = value;
            }
        }

        /// <summary>
        /// CanRead and CanWrite always report true and ignore assignments, as ListType does with
        /// ICollection.
        /// </summary>
        bool IRuntimeDataInfo.CanRead
        {
            get
            {
                return true;
            }
            set
            {
                //nothing
            }
        }

        bool IRuntimeDataInfo.CanWrite
        {
            get
            {
                return true;
            }
            set
            {
                //nothing
            }
        }

        /// <summary>
        /// Returns a fresh empty dictionary on each read, so anything added to it is lost.
        /// </summary>
        Dictionary<string, string> IRuntimeDataInfo.Properties
        {
            get
            {
                return new Dictionary<string, string>();
            }
        }

        ListType IRuntimeDataInfo.ListType
        {
            get
            {
                return ListType.ICollection;
            }
            set
            {
                //nothing
            }
        }

        #endregion

        #region ISimplePropertiesProvider Members

        Dictionary<string, IRuntimeDataProvider> ISimplePropertiesProvider.Properties
        {
            get
            {
                if (_simpleProperties == null)
                    _simpleProperties = new Dictionary<string, IRuntimeDataProvider>();

                return _simpleProperties;
            }
        }

        #endregion

        #region IRuntimeDataProvider2 Members

        /// <summary>
        /// Matches SmartObjectResolver.Id, which pairs this data with that resolver.
        /// </summary>
        public string ResolverId
        {
            get { return SmartObjectResolver.SmartObjectResolverGuid; }
        }

        /// <summary>
        /// Returns the same string as GetGetRuntimeData, which rebuilds the simple properties on
        /// every call.
        /// </summary>
        public string GetRuntimeData()
        {
            return GetGetRuntimeData();
        }

        #endregion
    }
}
