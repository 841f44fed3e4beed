/*
 * Holds one deployment package resource as three strings: a group, a name and a value. The enum
 * constructor turns the group into its member name with Enum.GetName and passes it to the string
 * constructor, so both paths store plain text; an enum value with no named member gives a null
 * group. Name and Value can be changed after construction, while Group is fixed once set. Dispose
 * only drops the three string references.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace SourceCode.Framework.Deployment
{
	/// <summary>
    /// OBSOLETE
	/// </summary>
    /// <mark>SourceCode.Framework assembly will be OBSOLETE, so will be this Class.</mark>
	public sealed class DeploymentPackageResource : IDisposable
	{
		/// <summary>
		/// Set only by the constructors and read back through Group, which has no setter.
		/// </summary>
		string _group = null; 
		string _name = null;
		string _value = null;

        /// <summary>
        /// Creates a new instance of the deployment package resource class.
        /// Resource instance is used by the DeploymentPackage class to store and retrieve resource values. A DeploymentPackageResource
        /// contains collections of Properties and Attributes. Among other included data, the target and the source are stored in a resource's attribute 
        /// collection. This class has been added to support resource specific data like target and source and any custom data.
        /// </summary>
        /// <param name="group">Group specified as an enumeration.</param>
        /// <param name="name">Resource name</param>
        /// <param name="value">Resource value specified as a string</param>
        public DeploymentPackageResource(ResourceGroups group, string name, string value)
            : this(Enum.GetName(typeof(ResourceGroups), group), name, value)
		{
		}

        /// <summary>
        /// Creates a new instance of the deployment package class.
        /// Resource instance is used by the DeploymentPackage class to store and retrieve resource values. A DeploymentPackageResource
        /// contains collections of Properties and Attributes. Among other included data, the target and the source are stored in a resource's attribute 
        /// collection. This class has been added to support resource specific data like target and source and any custom data.
        /// </summary>
        /// <param name="group">Group specified as a string.</param>
        /// <param name="name">Resource name</param>
        /// <param name="value">Resource value specified as a string</param>
        public DeploymentPackageResource(string group, string name, string value)
        {
            // Values are stored exactly as passed, with no null or empty checks, so any of the
            // three may be null.
            _group = group;
			_name = name;
			_value = value;
		}

		/// <summary>
		/// Gets or sets the name of the resource
		/// </summary>
		public string Name
		{
			get 
			{
                return _name;
			} 
			set 
			{
				_name = value;
			}
		}

        /// <summary>
        /// Gets the resource type.
        /// </summary>
        /// <remarks>Possible values are the ones specified by the DeploymentPackageResource class or a custom value. Eg. Guid</remarks>
        public string Group
		{
			get 
			{
                return _group;
			} 
		}

		/// <summary>
		/// Gets or sets the resource value as a string.
		/// </summary>
		public string Value
		{
			get 
			{
                return _value;
			} 
			set 
			{
                _value = value;
			}
		}

        #region IDisposable Members

        /// <summary>
        /// Performs clean up of the resources used by this class
        /// </summary>
		public void Dispose() 
		{
            // After disposal Name, Group and Value return null rather than throwing, and the
            // setters still work.
            _group = null;
            _name = null;
            _value = null;
            // The class declares no finalizer, so this call follows the usual dispose pattern
            // without skipping any cleanup of its own.
            GC.SuppressFinalize(this);
        }        
        #endregion        
	}
}
