/*
 * Describes a plugin by id, friendly name, type name, description and assembly, and builds the
 * plugin object itself on demand. PluginInstance loads the assembly and creates the type through
 * CreatePluginInstance on first read and caches the result, and Dispose disposes that object.
 * SaveUpdate, when the plugin type sits in a settings manager, rejects a friendly name used by a
 * different id and sends the update to the server when the manager is online. The descriptor
 * strings are serialized under fixed keys, and CompareTo orders plugin types by friendly name
 * ignoring case.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client.Properties;
namespace SourceCode.EnvironmentSettings.Client
{
    /// <summary>
    /// 
    /// </summary>
	[Serializable]
	public sealed class EnvironmentPluginType : EnvironmentObject, IComparable
	{
		#region class members
		
		//instance
		private object _instance = null;
		//plugin type id
		private String _pluginTypeId = null;
		//friendly name
		private String _friendlyName = null; 
		//type name
		private String _typeName = null; 
		//description
		private String _pluginDescription = null;
		//assembly location
		private String _pluginAssembly = null;		

		#endregion

		#region costructors

        /// <summary>
        /// 
        /// </summary>
		public EnvironmentPluginType() {}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="pluginTypeId"></param>
        /// <param name="friendlyName"></param>
        /// <param name="typeName"></param>
        /// <param name="pluginDescription"></param>
        /// <param name="pluginAssembly"></param>
		public EnvironmentPluginType(String pluginTypeId, String friendlyName, 
			String typeName, String pluginDescription, String pluginAssembly)
		{
			_pluginTypeId = pluginTypeId;
			_friendlyName = friendlyName;
			_typeName = typeName;
			_pluginDescription = pluginDescription;
			_pluginAssembly = pluginAssembly;
		}
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="si"></param>
        /// <param name="context"></param>
		private EnvironmentPluginType(SerializationInfo si, 
			StreamingContext context) : base(si, context)
		{
			// Keys must match those written by GetObjectData; the cached plugin object is not
			// stored, so a deserialized copy builds its own on first use.
			_pluginTypeId	= si.GetString("PluginTypeId");
			_friendlyName	= si.GetString("FriendlyName");
			_typeName		= si.GetString("TypeName");
			_pluginDescription= si.GetString("PluginDescription");
			_pluginAssembly = si.GetString("PluginAssembly");
		}
		#endregion

		#region Public Properties

        /// <summary>
        /// 
        /// </summary>
		public String PluginTypeId
		{
			get { return _pluginTypeId; }
            set { _pluginTypeId = value; }
		}

        /// <summary>
        /// 
        /// </summary>
		public String FriendlyName
		{
			get { return _friendlyName; }
            set { _friendlyName = value; }
		}

        /// <summary>
        /// 
        /// </summary>
		public String TypeName
		{
			get { return _typeName; }
            set { _typeName = value; }
		}

        /// <summary>
        /// 
        /// </summary>
        public Object PluginInstance
        {
            get
            {
                // Built on first read; a failed load leaves null and is retried on the next read.
                if (_instance == null)
                    _instance = CreatePluginInstance();
                return _instance; 
            }
        }

        /// <summary>
        /// 
        /// </summary>
		public String PluginDescription
		{
            get { return _pluginDescription; }
            set { _pluginDescription = value; }
		}

        /// <summary>
        /// 
        /// </summary>
        public String PluginAssembly
        {
            get { return _pluginAssembly; }
            set { _pluginAssembly = value; }
        }
		#endregion

		#region Overrides of EnvironmentObject
        /// <summary>
        /// 
        /// </summary>
		protected override IEnumerable ContainedList
		{
			// Plugin types hold no child objects.
			get { return null; }
		}

        /// <summary>
        /// 
        /// </summary>
        internal EnvironmentSettingsManager EnvironmentSettingsManager
        {
            get
            {
                // Only a direct settings-manager container counts; the internal Add of
                // EnvironmentPluginTypeCollection sets Container to the collection's parent.
                if (Container is EnvironmentSettingsManager)
                    return Container as EnvironmentSettingsManager;
                else 
                    return null;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool SaveUpdate()
        {
            try
            {
                // Without a manager the method throws Resources.assertPluginTypeCollection.
                if (EnvironmentSettingsManager != null)
                {
                    // Another entry with the same friendly name, ignoring case, is rejected only
                    // when its id differs, so finding this same object passes.
                    EnvironmentPluginType pluginType =
                        EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemByFriendlyName(_friendlyName);
                    if (pluginType != null &&
                        !pluginType._pluginTypeId.Equals(_pluginTypeId, StringComparison.InvariantCultureIgnoreCase))
                        throw new Exception(Resources.errorDuplicatePluginType);
                    
                    // Offline, nothing is sent and the method still returns true.
                    if (EnvironmentSettingsManager.ConnectionState == EnvironmentSettingsHelper.ConnectionState.Online)
                    {
                        EnvironmentSettingsManager.EnvironmentSettingsServer.UpdatePluginType(this);
                    }
                }
                else
                    throw new Exception(Resources.assertPluginTypeCollection);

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
        /// <param name="FriendlyName"></param>
        /// <param name="PluginTypeId"></param>
        /// <returns></returns>
        public bool IsDuplicateEnvironmentPluginType(string FriendlyName, string PluginTypeId)
        {
            // Checks the given name and id, not this object's own, yet still needs this object to
            // sit in a manager in order to reach its collection.
            if (EnvironmentSettingsManager == null)
                throw new Exception(String.Format(Resources.errorNull, "environment settings manager"));

            EnvironmentPluginType pluginType =
                EnvironmentSettingsManager.EnvironmentPluginTypes.GetItemByFriendlyName(FriendlyName);
            if (pluginType != null &&
                !pluginType.PluginTypeId.Equals(PluginTypeId, StringComparison.InvariantCultureIgnoreCase))
                return true;
            
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public Object CreatePluginInstance()
        {
            Assembly assembly = null;
            Object instance = null;

            try
            {
                // A rooted path is loaded from that file with Assembly.LoadFrom; anything else is
                // treated as an assembly name for Assembly.Load.
                if (Path.IsPathRooted(_pluginAssembly))
                    assembly = Assembly.LoadFrom(_pluginAssembly);
                else
                    assembly = Assembly.Load(_pluginAssembly); 
            }
            catch (FileNotFoundException ex)
            {
                // A missing file is only traced and yields null; other load errors propagate to
                // the caller.
                Trace.TraceError("SourceCode.EnvironmentSettings.Client.EnvironmentPluginType.CreatePluginInstance() Exception: {0}" +
                        "\n TypeName: {1}" +
                        "\n PluginTypeId: {2}" +
                        "\n PluginDescription: {3}" +
                        "\n PluginAssembly: {4}",  ex.Message, TypeName, PluginTypeId, PluginDescription, PluginAssembly);        
            }
            if (assembly != null)
            {
                // Assembly.CreateInstance uses the public parameterless constructor and returns
                // null when the assembly has no type of that name.
                instance = assembly.CreateInstance(_typeName);
            }

            return instance;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
		{
			// Copies the descriptor strings but not the cached plugin object, so the clone creates
			// its own on first read.
			EnvironmentPluginType environmentPluginType = base.Clone<EnvironmentPluginType>();
			environmentPluginType._pluginTypeId = _pluginTypeId;
			environmentPluginType._friendlyName = _friendlyName;
			environmentPluginType._pluginDescription = _pluginDescription;
			environmentPluginType._typeName = _typeName;
			environmentPluginType._pluginAssembly = _pluginAssembly;
            return environmentPluginType as T;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(Boolean disposing)
        {
            if (IsDisposed) return;

            // The plugin object is disposed only on explicit disposal, but the reference is
            // dropped in either case, before the strings are blanked and the base class finishes.
            if (disposing && _instance != null && _instance is IDisposable)
            {
                ((IDisposable)_instance).Dispose();
            }
            _instance = null;
            _pluginTypeId = String.Empty;
			_friendlyName = String.Empty;
            _typeName = String.Empty;
			_pluginDescription = String.Empty;
			_pluginAssembly = String.Empty;

            base.Dispose(disposing);
        }
		#endregion

		#region Implementation of ISerializable
		/// <summary>
		/// 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            // Same keys the serialization constructor reads; the plugin object is not written.
            base.GetObjectData(info, context);
			info.AddValue("PluginTypeId", _pluginTypeId);
			info.AddValue("FriendlyName", _friendlyName);
			info.AddValue("PluginDescription", _pluginDescription);
			info.AddValue("TypeName", _typeName);
			info.AddValue("PluginAssembly", _pluginAssembly);
		}
		#endregion    
		#region Implementation of IComparable
		/// <summary>
		/// 
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(Object obj) 
		{
			// Non-plugin types, null included, throw InvalidCastException; friendly names compare
			// with the invariant culture ignoring case.
			if(obj is EnvironmentPluginType == false)
				throw(new InvalidCastException());
			return CaseInsensitiveComparer.DefaultInvariant.Compare(_friendlyName, ((EnvironmentPluginType)obj)._friendlyName);
		}
		#endregion
	}
}
