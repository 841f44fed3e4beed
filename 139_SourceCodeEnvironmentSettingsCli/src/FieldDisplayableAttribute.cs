/*
 * Attribute for properties that supplies a localized display name: the label is read from a
 * ResourceManager built from a base name and the assembly of a given type, with the resource key
 * itself as fallback. It also carries the name of a bound property and a flag marking a host
 * server connection string, both only exposed for readers of the attribute.
 */
using System;
using System.ComponentModel;
using System.Resources;
namespace SourceCode.EnvironmentSettings.Client
{
	/// <summary>
	/// 
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class FieldDisplayableAttribute : DisplayNameAttribute, IDisposable
	{
		//display name
		private String _resourceName;

		//display name property name
		private String _propertyName;
        private Boolean _isHostServerConnectionString;

        //class memebers
		private ResourceManager _resourceManager;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="resourceBaseName"></param>
        /// <param name="resourceName"></param>
        /// <param name="type"></param>
		public FieldDisplayableAttribute(String propertyName, String resourceBaseName, String resourceName, Type type)
            :this(propertyName, resourceBaseName, resourceName, type, false)
		{}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="resourceBaseName"></param>
        /// <param name="resourceName"></param>
        /// <param name="type"></param>
        /// <param name="isHostServerConnectionString"></param>
        public FieldDisplayableAttribute(String propertyName, String resourceBaseName, String resourceName, Type type, Boolean isHostServerConnectionString)
        {
            _propertyName = propertyName;
            _resourceName = resourceName;
            // The resource base name is resolved against the assembly of the given type; a null
            // type throws here, while a wrong base name only fails when DisplayName is read.
            _resourceManager = new ResourceManager(resourceBaseName, type.Assembly);
            _isHostServerConnectionString = isHostServerConnectionString;
        }

        /// <summary>
        /// 
        /// </summary>
		public override String DisplayName
		{
			get
			{
			    // Looked up on each read for the current UI culture; a missing entry returns null,
			    // so the key is shown instead: a key lblServer with no resource displays
			    // lblServer.
			    String displayName = _resourceManager.GetString(_resourceName);
			    if (displayName == null)
                {
                    displayName = _resourceName;
                }
                return displayName;
			}
		}

        /// <summary>
        /// 
        /// </summary>
        public String PropertyBindingName
        {
            get { return _propertyName; }
        }

        /// <summary>
        /// 
        /// </summary>
        public Boolean IsHostServerConnectionString
        {
            get { return _isHostServerConnectionString; }
        }
        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // After this, reading DisplayName throws NullReferenceException because the resource
            // manager is gone.
            _resourceName = String.Empty;
            _propertyName = String.Empty;
            _resourceManager = null;
        }
	}
}
