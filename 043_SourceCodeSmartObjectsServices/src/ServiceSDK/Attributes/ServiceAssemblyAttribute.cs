/*
 * Marks an assembly as a service with a name, display name and description. No property has a
 * setter, so all three are fixed at construction and kept without checks.
 */
using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ServiceAssemblyAttribute : Attribute
	{
		private string _name;
		private string _displayname;
		private string _description;

        public ServiceAssemblyAttribute(string name, string displayName, string description)
		{
			_name = name;
			_displayname = displayName;
			_description = description;
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

        public string DisplayName
        {
            get
            {
                return _displayname;
            }
        }

		public string Description
		{
			get
			{
				return _description;
			}
		}
	}
}
